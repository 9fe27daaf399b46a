/*
 * Shows a scrollable tree whose top-level items are tracked in ChildItems, separately from the
 * generic child control list. RebuildItemHeights stacks the items in order and sets the scroll
 * range. The view keeps a selection list, and it lends one shared edit box to a single selected
 * item for renaming. Changes are reported through the rename, toggle and selection events.
 * Painting goes into a cached render target, which is refreshed when RedrawNeeded is set and on
 * every frame while editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI.Controls
{
	public class GUI_TreeView : UIControl
	{
		#region GUI Controls

		private RenderTarget2D RenderTarget;
		private Vector2 RT_Position;
		private Rectangle RT_ClipArea;

		public bool RedrawNeeded;
		/// <summary>
		/// Total height of all items after layout, used to size the scroll range.
		/// </summary>
		private int WindowFullHeight;
		private GUI_ScrollBar conScroll;
		private GUI_TextBox conEditBox;

		#endregion GUI Controls

		#region TreeView Settings

		public const int DefaultLineHeight = 25;
		public int LineHeight { get; }
		public Vector2 EmptyLabelOffset;

		public List<GUI_TreeViewItem> SelectedItems;
		public bool AllowMultiSelect;
		public bool EditMode;
		/// <summary>
		/// Item currently holding the edit box. It is set by StartEdit and read by EndEdit.
		/// </summary>
		private GUI_TreeViewItem EditTarget;

		public Delegate_TreeViewItemToggle Event_TreeViewItemToggle;
		public Delegate_TreeViewItemRename Event_ItemRenamed;
		public Delegate_ControlEvent Event_SelectionUserChange;
		#endregion TreeView Settings

	    #region GUI_TreeView: Constructors ->
	    public List<GUI_TreeViewItem> ChildItems;

	    public GUI_TreeView(bool multiSelect) : base(string.Empty)
		{
			LineHeight = DefaultLineHeight;
			EmptyLabelOffset = new Vector2(10, LineHeight);
			cRTContainer = true;
			RenderTarget = null;

			SelectedItems = new List<GUI_TreeViewItem>();
			ChildItems = new List<GUI_TreeViewItem>();

			AllowMultiSelect = multiSelect;
		}

		public override void AddedToParent()
		{
			conScroll = new GUI_ScrollBar(Event_VScroll, DefaultLineHeight);

			conEditBox = new GUI_TextBox();
			// Pressing Enter in the edit box ends the edit.
			conEditBox.Event_OnReturn = Event_EditBoxReturn;

			Controls_AddChild(conScroll);
		}

		public override void Controls_AddChild(IUIControl control)
		{
			base.Controls_AddChild(control);

			if (control is GUI_TreeViewItem Item)
				ChildItems.Add(Item);

			// Every child, including the scroll bar, repaints the tree when its hover state
			// changes.
			control.Event_OnHoverChanged = Event_HoverChanged;
		}

		#endregion GUI_TreeView: Constructors ->

		#region GUI_TreeView: Tiles/Sizing ->

		public override void CalculateRenderArea(bool IncChildren = true)
		{
			int OldWidth = cWidth;
			int OldHeight = cHeight;

			base.CalculateRenderArea(IncChildren);
			// The cached image is drawn 3 px inside the control and clipped 6 px smaller on each
			// axis.
			RT_Position = new Vector2(cAbsLeft + 3, cAbsTop + 3);
			RT_ClipArea = new Rectangle(0, 0, cWidth - 6, cHeight - 6);

			if (RenderTarget == null || OldWidth != cWidth || OldHeight != cHeight)
			{
				// After a resize the full height falls back to the control height until the next
				// RebuildItemHeights.
				WindowFullHeight = cHeight;
				RenderTarget?.Dispose();
				RenderTarget = new RenderTarget2D(UIGlobals.GFXDivice, cWidth, cHeight);
			}

			RedrawNeeded = true;
		}

		public void ClearTree()
		{
			SelectedItems.Clear();
			// All children are removed, so the scroll bar is added back straight afterwards.
			cChildControls.Clear();
			ChildItems.Clear();
			Controls_AddChild(conScroll);
			RedrawNeeded = true;
		}

		public void RebuildItemHeights()
		{
			var I = 0;
			// Items are sorted by their own ordering, and each one's top is the sum of the heights
			// returned for the items before it.
			foreach (var Item in ChildItems.OrderBy(o => o))
			{
				Item.cTop = I;
				I += Item.RebuildItemHeights();
			}

			CalculateRenderArea();
			// Assigned after CalculateRenderArea, because a resize there would overwrite the total
			// with cHeight.
			WindowFullHeight = I;
			RenderTiles_Update();

			// Leaves 50 px of room below the last item, e.g. 400 + 50 - 300 = 150.
			conScroll.ScrMax = (WindowFullHeight + 50) - cHeight;

			RedrawNeeded = true;
		}
		
		#endregion GUI_TreeView: Tiles/Sizing ->

		#region GUI_TreeView: ->

		public bool GetNode(Guid ItemID, out IUIControl obItem)
		{
			// An empty id refers to the tree itself, which acts as the root.
			if (ItemID == Guid.Empty)
			{
				obItem = this;
				return true;
			}

			foreach (var Item in ChildItems)
			{
				if (Item.GetItemRef == ItemID)
				{
					obItem = Item;
					return true;
				}

				// Searches depth-first through each item's own GetNode before moving on to the
				// next top-level item.
				if (Item.GetNode(ItemID, out obItem))
					return true;
			}

			obItem = null;
			return false;
		}

		public void ExpandAllNodes()
		{
			foreach (var Item in ChildItems)
			{
				Item.ItemOpen = true;
				Item.ExpandAllNodes(false);
			}

			RebuildItemHeights();
		}

		#endregion GUI_TreeView: ->

		#region GUI_TreeView: Draw/Input ->

		public override void Draw()
		{
			if (cVisible)
			{
				UIGlobals.SpriteBatchText.Draw(RenderTarget, RT_Position, RT_ClipArea, Color.White);
				conScroll.Draw();
			}
		}

		public override void DrawRenderTargets()
		{
			// While editing, the image is repainted every frame even if nothing flagged a redraw.
			if (cVisible && (RedrawNeeded || EditMode))
			{
				RedrawNeeded = false;
				UIGlobals.SpriteBatch_End();

				UIGlobals.GFXDivice.SetRenderTarget(RenderTarget);
				UIGlobals.GFXDivice.Clear(Color.Transparent);
				UIGlobals.SpriteBatch_Begin();

				foreach (var obControl in ChildItems){ if (obControl.cAbsBottom > 0 && obControl.cAbsTop < cHeight) obControl.Draw(); }
				UIGlobals.SpriteBatch_End();
				UIGlobals.GFXDivice.SetRenderTarget(null);
				UIGlobals.SpriteBatch_Begin();
			}
			// The base implementation runs whatever the visibility or redraw state.
			base.DrawRenderTargets();
		}

		#endregion GUI_TreeView: Draw/Input ->

		#region GUI_TreeView: Events ->

		private void Event_VScroll(IUIControl source)
		{
			foreach (var Control in ChildItems)
				Control.cOffsetScrollY = conScroll.ScrollOffset;

			RedrawNeeded = true;
		}

		public void Event_HoverChanged(IUIControl source)
		{
			RedrawNeeded = true;
		}

		internal void SelectClear(bool triggerEvents)
		{
			foreach (var Item in SelectedItems)
			{
				// Events are raised only for items that were really selected. The list is cleared
				// after the loop, not inside it.
				if (!Item.cSelected)
					continue;
				
				Item.cSelected = false;
				if (triggerEvents)
					Event_SelectionUserChange?.Invoke(Item);
				RedrawNeeded = true;
			}

			SelectedItems.Clear();
		}

		public void SelectItem(GUI_TreeViewItem selection, bool isSelected, bool triggerEvents)
		{
			if (selection.cSelected == isSelected)
				return;

			// Selecting a different item while one is being edited ends that edit first.
			if (EditMode && selection.GetItemRef != EditTarget.GetItemRef)
				EndEdit();

			// Earlier selections are kept only for a Ctrl-click with multi-select allowed. Any
			// other case clears them, raising events if requested.
			if (!UIGlobals.KeyCtrl || !AllowMultiSelect)
				SelectClear(triggerEvents);

			if (isSelected)
				SelectedItems.Add(selection);
			else
				SelectedItems.Remove(selection);

			selection.cSelected = isSelected;
			RedrawNeeded = true;
			if (triggerEvents)
				Event_SelectionUserChange?.Invoke(selection);
		}

		public bool StartEdit()
		{
			// Editing starts only when exactly one item is selected.
			if (SelectedItems.Count == 1)
			{
				EditTarget = SelectedItems[0];
				EditTarget.EditBoxRef = conEditBox;

				conEditBox.cVisible = true;
				EditMode = true;
				return true;
			}

			return false;
		}

		private void Event_EditBoxReturn(IUIControl source)
		{
			EndEdit();
		}

		public void EndEdit()
		{
			ForceChildHoverOff();

			// Expects StartEdit to have set EditTarget.
			EditTarget.EditBoxRef = null;

			conEditBox.cVisible = false;
			EditMode = false;
			var NewTitle = conEditBox.cText.Trim();

			// The trimmed text is only reported when it differs; the item's title is not changed
			// here.
			if (NewTitle != EditTarget.cText)
				Event_ItemRenamed?.Invoke(EditTarget.GetItemRef, NewTitle);
		}

		public void TriggerEvent_ItemToggle(Guid ItemID, bool IsOpen)
		{
			// Collapsing closes editboxes
			if (EditMode)
				EndEdit();

			Event_TreeViewItemToggle?.Invoke(ItemID, IsOpen);
		}

		#endregion GUI_TreeView: Events ->
	}
}
