/*
 * Shows list items in a scrolling grid that is drawn off-screen into its own render target and
 * then copied into the window. CalculateRenderArea lays the items out row by row and sizes the
 * scroll bar. Scrolling, clicks, double clicks and hover changes set RedrawNeeded, and
 * DrawRenderTargets repaints the target only while that flag is set. ListItems is keyed by each
 * item's ListItemRef, and every item is also added as a child control, so adding and removing must
 * touch both collections. AddedToParent creates the scroll bar and the empty-list label, which
 * later members use.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_ListView : UIControl
    {
        /// <summary>
        /// Lookup of the listed items by ListItemRef; entries are also stored in cChildControls
        /// under their cIndex.
        /// </summary>
        public Dictionary<Guid, IUIListViewItem> ListItems;

        /// <summary>
        /// Off-screen surface holding the drawn items, sized 6 pixels smaller than the control in
        /// each direction.
        /// </summary>
        private RenderTarget2D RenderTarget;
        private Vector2 RT_Position;
        private Rectangle RT_ClipArea;
        private bool RedrawNeeded;
        /// <summary>
        /// Height of the laid-out content, at least the control's own height; it sets the scroll
        /// range.
        /// </summary>
        private int WindowFullHeight;

        private GUI_ScrollBar conScroll;

        public IUIListViewItem SelectedItem;

        public Color ItemColor_Default;
        public Color ItemColor_Selected;
        public Color ItemColor_Hover;

        private readonly bool ShowBackground;

        private GUI_Label Label_EmptyList;

        /// <summary>
        /// Needs AddedToParent to have run first, because that creates the label; the label shows
        /// only when the caption is not empty and the list has no items.
        /// </summary>
        public string SetEmptyListCaption
        {
            set
            {
                Label_EmptyList.cText = value;
                Label_EmptyList.cVisible = value != string.Empty && ListItems.Count == 0;
            }
        }

        public GUI_ListView(bool showBackground) : base(string.Empty)
        {
            ListItems = new Dictionary<Guid, IUIListViewItem>();
            SelectedItem = null;
            cRTContainer = true;
            ShowBackground = showBackground;

            ItemColor_Default = UIGlobals.UITheme.ListItemColour_Enabled;
            ItemColor_Selected = UIGlobals.UITheme.ListItemColour_Selected;
            ItemColor_Hover = UIGlobals.UITheme.ListItemColour_Hover;

            cDragType = Enum_DDType.Target;
        }

        /// <summary>
        /// Child creation happens here rather than in the constructor; the scroll bar is 20 wide,
        /// and the empty label sits 100 pixels from the top with 10-pixel side margins.
        /// </summary>
        public override void AddedToParent()
        {
            conScroll = new GUI_ScrollBar(Event_VScroll, 20);
            Controls_AddChild(conScroll);

            Label_EmptyList = new GUI_Label(string.Empty);
            Label_EmptyList.SetAnchorTop(100, 20);
            Label_EmptyList.SetAnchorLeftRight(10, 10);
            Label_EmptyList.cTextHAlign = UICHorizontalAlign.Centre;
            Label_EmptyList.cVisible = false;
            // The label is drawn in Draw, after the render target is copied, rather than inside
            // the target.
            Label_EmptyList.BlockInsideRenderTarget = true;
            Controls_AddChild(Label_EmptyList);
        }

        /// <summary>
        /// Pushes the scroll offset into every item, then flags a repaint so the target shows the
        /// shifted rows.
        /// </summary>
        private void Event_VScroll(IUIControl source)
        {
            foreach (var item in ListItems.Values)
            {
                (item as IUIControl).cOffsetScrollY = conScroll.ScrollOffset;
            }

            RedrawNeeded = true;
        }

        /// <summary>
        /// Clears the old selection flag before setting the new one, so at most one item is marked
        /// selected through this path.
        /// </summary>
        private void Event_ItemClick(IUIControl source)
        {
            if (SelectedItem != null)
            {
                SelectedItem.cSelected = false;
            }

            SelectedItem = source as IUIListViewItem;
            SelectedItem.cSelected = true;

            Event_OnClick?.Invoke(source);
            RedrawNeeded = true;
        }

        /// <summary>
        /// A double click counts only on the item that is already selected; the first click of the
        /// pair selects it through Event_ItemClick.
        /// </summary>
        private void Event_ItemDoubleClicked(IUIControl source)
        {
            if (SelectedItem == source)
            {
                Event_OnDoubleClick?.Invoke(source);
                RedrawNeeded = true;
            }
        }

        private void Event_ItemHoverChanged(IUIControl source)
        {
            RedrawNeeded = true;
        }

        /// <summary>
        /// The size is read before the base call so that a change in size can be detected and the
        /// render target rebuilt.
        /// </summary>
        public override void CalculateRenderArea(bool IncChildren = true)
        {
            int old_Width = cWidth;
            int old_Height = cHeight;

            base.CalculateRenderArea(false);

            // Adds a 3-pixel inset so the target sits inside the border drawn by the background
            // tiles.
            RT_Position = new Vector2(cAbsLeft + 3, cAbsTop + 3);
            RT_ClipArea = new Rectangle(0, 0, cWidth - 6, cHeight - 6);

            // The old target is disposed before a new one is allocated, and only when there is
            // none yet or the width or height has changed.
            if (RenderTarget == null || old_Width != cWidth || old_Height != cHeight)
            {
                RenderTarget?.Dispose();
                RenderTarget = new RenderTarget2D(UIGlobals.SpriteBatchAlpha.GraphicsDevice, cWidth - 6, cHeight - 6);
            }

            WindowFullHeight = cHeight;
            RedrawNeeded = true;

            if (cChildControls.Count > 0)
            {
                // MaxPerLine is -1 until the first item is reached, so the items per row are
                // worked out from the first item's width alone.
                int MaxPerLine = -1;
                int rowCount = 0;
                int left = 0;
                int top = 0;

                // Items are placed in sorted order. Example: with a width of 200, a scroll bar of
                // 20 and items 20 pixels wide, 9 fit per row; the tenth item goes to left 0, top
                // 20.
                foreach (var item in ListItems.Values.OrderBy(o => o))
                {
                    if (MaxPerLine == -1)
                    {
                        MaxPerLine = (cWidth - conScroll.cWidth) / item.cWidth;
                    }

                    rowCount += 1;
                    item.cLeft = left;
                    item.cTop = top;
                    item.CalculateRenderArea(true);

                    // Grows the content height when an item's bottom edge passes it. Example: 30
                    // items of height 20 give a last row at top 60, bottom 80.
                    if (top + item.ListItemHeight > WindowFullHeight)
                    {
                        WindowFullHeight = top + item.ListItemHeight;
                    }

                    if (rowCount == MaxPerLine)
                    {
                        left = 0;
                        top += item.ListItemHeight;
                        rowCount = 0;
                    }
                    else
                    {
                        left += item.cWidth;
                    }
                }

                conScroll.CalculateRenderArea(false);
                Label_EmptyList.CalculateRenderArea(false);

                // The extra 50 leaves space below the last row. Example: content height 200 and
                // control height 200 give ScrMax 50.
                conScroll.ScrMax = (WindowFullHeight + 50) - cHeight;
            }
        }

        public override void RenderTiles_Generate()
        {
            if (ShowBackground)
            {
                RenderTiles_Default(false);
            }

            base.RenderTiles_Generate();
        }

        /// <summary>
        /// While the scroll thumb is being dragged, item hover is forced off and only the scroll
        /// bar is tested, so items do not highlight under the moving cursor.
        /// </summary>
        public override bool InputTest_Hover(Point MousePos)
        {
            if (conScroll.IsDragging)
            {
                ForceChildHoverOff();
                cHover = conScroll.InputTest_Hover(MousePos);
                return cHover || cHoverChildCount > 0;
            }
            else
            {
                return base.InputTest_Hover(MousePos);
            }
        }

        /// <summary>
        /// A click that the list accepts while no child is hovered means empty space was clicked,
        /// so the selection is dropped.
        /// </summary>
        public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            if (base.InputTest_Click(MousePos, ButtonLeft, ButtonUp) == true)
            {
                if (cHoverChildCount == 0 && SelectedItem != null)
                {
                    SelectedItem.cSelected = false;
                    SelectedItem = null;
                    RedrawNeeded = true;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The target is drawn with the text sprite batch and a white tint, so it appears with its
        /// own colours; the scroll bar and label are drawn directly afterwards.
        /// </summary>
        public override void Draw()
        {
            if (cVisible == true)
            {
                Draw_Background();

                //Draw Render Target
                UIGlobals.SpriteBatchText.Draw(RenderTarget, RT_Position, RT_ClipArea, Color.White);

                conScroll.Draw();

                if (Label_EmptyList.cVisible == true)
                {
                    Label_EmptyList.Draw();
                }
            }
        }

        /// <summary>
        /// The sprite batch is ended before the device switches targets and is begun again
        /// afterwards, so batched sprites are flushed to the correct surface.
        /// </summary>
        public override void DrawRenderTargets()
        {
            if (cVisible == true && RedrawNeeded == true)
            {
                RedrawNeeded = false;

                //Setup the RenderTarget for drawing
                UIGlobals.SpriteBatch_End(false);
                UIGlobals.GFXDivice.SetRenderTarget(RenderTarget);
                UIGlobals.GFXDivice.Clear(Color.Transparent);

                //Draw Control
                UIGlobals.SpriteBatch_Begin(false);

                foreach (IUIControl o in cChildControls.Values)
                {
                    // Only list items with their absolute top and bottom in this range are drawn;
                    // the scroll bar and label are skipped here.
                    if (o is IUIListViewItem && o.cAbsBottom > 0 && o.cAbsTop < cHeight)
                    {
                        o.Draw();
                    }
                }

                //Restore to render to game window.
                UIGlobals.SpriteBatch_End(false);
                UIGlobals.GFXDivice.SetRenderTarget(null);
                UIGlobals.SpriteBatch_Begin(false);
            }

            // Runs on every call, whether or not the list itself was repainted.
            base.DrawRenderTargets();
        }

        /// <summary>
        /// Each item's hover is cleared before it is detached from cChildControls, then the
        /// dictionary, the selection and the scroll position are reset.
        /// </summary>
        public void List_Clear()
        {
            foreach (IUIControl o in ListItems.Values)
            {
                if (o.cHover == true)
                {
                    o.cHover = false;
                }
                cChildControls.Remove(o.cIndex);
            }

            ListItems.Clear();
            SelectedItem = null;

            conScroll.Scroll_Reset();
        }

        /// <summary>
        /// Items without a reference get a new Guid. Dictionary.Add throws if another item already
        /// uses the same reference.
        /// </summary>
        public void List_AddItem(IUIListViewItem listItem, bool autoUpdate = false)
        {
            if (listItem.ListItemRef == Guid.Empty)
            {
                listItem.ListItemRef = Guid.NewGuid();
            }

            ListItems.Add(listItem.ListItemRef, listItem);
            listItem.Event_OnClick += Event_ItemClick;
            listItem.Event_OnDoubleClick += Event_ItemDoubleClicked;
            listItem.Event_OnHoverChanged += Event_ItemHoverChanged;

            // Disabled items use the default colour, so they look the same as enabled ones.
            listItem.SetColour(UITileType.Default, ItemColor_Default);
            listItem.SetColour(UITileType.Hover, ItemColor_Hover);
            listItem.SetColour(UITileType.Disabled, ItemColor_Default);
            listItem.SetColour(UITileType.Selected, ItemColor_Selected);

            Controls_AddChild(listItem as IUIControl);

            // Without autoUpdate, the caller must call List_Update to lay out the new item.
            if (autoUpdate == true)
            {
                List_Update();
            }
        }

        public void List_RemoveItem(Guid listItemID)
        {
            if (ListItems.ContainsKey(listItemID))
            {
                List_RemoveItem(ListItems[listItemID]);
            }
        }

        /// <summary>
        /// Nothing happens if the reference is not in ListItems. No relayout is done here, so the
        /// gap remains until List_Update runs.
        /// </summary>
        public void List_RemoveItem(IUIListViewItem listItem)
        {
            if (ListItems.Remove(listItem.ListItemRef) == true)
            {
                cChildControls.Remove(listItem.cIndex);

                if (SelectedItem == listItem)
                {
                    SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Guid.Empty is never a stored key, because List_AddItem replaces it with a new Guid.
        /// </summary>
        public bool List_ContainsRef(Guid itemRef)
        {
            if (itemRef == Guid.Empty)
            {
                return false;
            }

            return ListItems.ContainsKey(itemRef);
        }

        public bool List_GetItem(Guid itemRef, out IUIListViewItem item)
        {
            if (List_ContainsRef(itemRef) == true)
            {
                item = ListItems[itemRef];
                return true;
            }
            else
            {
                item = null;
                return false;
            }
        }

        /// <summary>
        /// Lays out again, refreshes the empty-list label, then rebuilds this control's own tiles
        /// through the base implementation, skipping the background override.
        /// </summary>
        public void List_Update()
        {
            CalculateRenderArea(true);
            Label_EmptyList.cVisible = ListItems.Count == 0 && Label_EmptyList.cText != string.Empty;

            base.RenderTiles_Generate();
        }
    }
}
