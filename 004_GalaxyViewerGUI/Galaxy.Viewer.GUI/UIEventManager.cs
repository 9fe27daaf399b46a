/*
 * Holds the controls that UIControl.InputTest_Click picked during an input pass and fires their
 * handlers afterwards in a set order: drop, click, double click, then context menu. Each slot is
 * cleared once it has fired. It also forwards window focus and bring-to-front requests to whatever
 * handlers are attached.
 */
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.GUI
{
	public class UIEventManager
	{
		public Delegate_WindowEvent Event_SetInputFocus;
		public Delegate_WindowEvent Event_FormBringToFront;

		public IUIControl StoreLast_OnClick { get; set; }
		public IUIControl StoreLast_OnDoubleClick { get; set; }
		public IUIControl StoreLast_OnDrop { get; set; }
		public IUIControl StoreLast_OpenContextMnu { get; set; }



		public void InvokeSetInputFocus(UIWindow cWin)
		{
			if (this.Event_SetInputFocus != null)
			{
				this.Event_SetInputFocus(cWin);
			}
		}
		public void InvokeFormBringToFront(UIWindow cWin)
		{
			if (this.Event_FormBringToFront != null)
			{
				this.Event_FormBringToFront(cWin);
			}
		}

		/// <summary>
		/// Runs after hit testing, so only the last control stored in each slot fires, and only
		/// once.
		/// </summary>
		public void TriggerFinalClickEvents(Microsoft.Xna.Framework.Point MousePos)
		{
			if (this.StoreLast_OnDrop != null)
			{
				StoreLast_OnDrop.cParentWindow.DragDrop_DropAction(UIGlobals.DDSource, StoreLast_OnDrop);
				StoreLast_OnDrop = null;
			}

			if (this.StoreLast_OnClick != null)
			{
				this.StoreLast_OnClick.Event_OnClick.Invoke(StoreLast_OnClick.ClickSource);
				StoreLast_OnClick = null;
			}

			if (this.StoreLast_OnDoubleClick != null)
			{
				this.StoreLast_OnDoubleClick.Event_OnDoubleClick.Invoke(StoreLast_OnDoubleClick.ClickSource);
				this.StoreLast_OnDoubleClick = null;
			}

			if (this.StoreLast_OpenContextMnu != null)
			{
				GUI_ContextMenu cntxMnu = this.StoreLast_OpenContextMnu.ContextMenu;
				
				// A tree view item with more than one item selected swaps in its multi-selection
				// menu when it has one.
				if (this.StoreLast_OpenContextMnu is GUI_TreeViewItem)
				{
					GUI_TreeViewItem stoViewItem = this.StoreLast_OpenContextMnu as GUI_TreeViewItem;
					if (stoViewItem.GetTreeView.SelectedItems.Count > 1 && stoViewItem.ContextMenuMulti != null)
					{
						cntxMnu = stoViewItem.ContextMenuMulti;
					}
				}

				cntxMnu.OpenMenu(this.StoreLast_OpenContextMnu, MousePos);
				this.StoreLast_OpenContextMnu = null;
			}
		}
	}
}
