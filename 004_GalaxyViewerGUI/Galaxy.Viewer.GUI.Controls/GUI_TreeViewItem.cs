/*
 * Represents one node of a tree view: it holds its child nodes, an open or closed state and an
 * optional icon, and computes its height as its own line plus its sorted, visible children. Clicks
 * on the header row either toggle the node (in the left 33 px of a node with children) or toggle
 * its selection through the owning tree. An optional edit box can replace the text for inline
 * renaming. Sorting compares TreeSortBias, then TreeSortDate, then TreeSortTag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls {
    public class GUI_TreeViewItem : UIControl, IComparable<GUI_TreeViewItem> {
        #region Properties

        /// <summary>
        /// The owning tree. It supplies LineHeight, the hover handler given to every child, toggle
        /// events, height rebuilding, selection and the offset for the Empty label.
        /// </summary>
        public GUI_TreeView GetTreeView {
            get;
        }

        /// <summary>
        /// The key that GetNode and CheckForUpstreamItem match on.
        /// </summary>
        public Guid GetItemRef;

        /// <summary>
        /// Holds only the GUI_TreeViewItem children. It is kept in step with the control children
        /// by Controls_AddChild and Controls_RemoveChild, so other child controls, such as the edit
        /// box, never appear here.
        /// </summary>
        public List<GUI_TreeViewItem> ChildItems;

        public int LineHeight {
            get;
        }

        private bool _IsOpen;

        /// <summary>
        /// Leaf nodes ignore the setter. When an icon tile exists (four tiles), the icon switches
        /// between the open and closed clips. Heights are not recomputed here; the caller must run
        /// RebuildItemHeights.
        /// </summary>
        public bool ItemOpen {
            get {
                return _IsOpen;
            }
            set {
                if (!_IsLeafNode && _IsOpen != value) {
                    _IsOpen = value;
                    if (cTileCount == 4) {
                        RenderTiles[3].TileClipArea[0] = _IsOpen ? IconOpen : IconClosed;
                    }
                }
            }
        }

        public object OptionalTag;

        private bool _IsLeafNode;

        /// <summary>
        /// Leaves get the small font with the text 11 px down; nodes with children get the bold
        /// font 9 px down.
        /// </summary>
        public bool IsLeafNode {
            get {
                return _IsLeafNode;
            }
            set {
                _IsLeafNode = value;
                TextStyle(!_IsLeafNode);
            }
        }

        /// <summary>
        /// Recorded by InputTest_Click and read by TreeItemClick in the same click.
        /// </summary>
        private Point MouseClickPos;
        private Rectangle IconOpen;
        private Rectangle IconClosed;

        public GUI_ContextMenu ContextMenuMulti;

        private bool DrawEditBox;
        private GUI_TextBox editBox;
        /// <summary>
        /// A non-null value attaches the edit box over the text, starting 32 px in, past the icon.
        /// Null detaches it and restores normal text drawing.
        /// </summary>
        internal GUI_TextBox EditBoxRef {
            set {
                if (value != null) {
                    editBox = value;
                    editBox.cWidth = cWidth - 32;
                    editBox.cLeft = 32;

                    // Removes the 7-character " (Worn)" suffix, so "Shirt (Worn)" is pre-filled as
                    // "Shirt".
                    if (cText.EndsWith(" (Worn)")) {
                        editBox.cText = cText.Substring(0, cText.Length - 7);
                    } else {
                        editBox.cText = cText;
                    }

                    Controls_AddChild(editBox);

                    // The box is attached after layout, so its render area and tiles are built
                    // here explicitly.
                    editBox.CalculateRenderArea(true);
                    editBox.RenderTiles_Generate();
                    DrawEditBox = true;
                } else {
                    DrawEditBox = false;

                    if (editBox != null) {
                        Controls_RemoveChild(editBox);
                        editBox = null;
                    }
                }
            }
        }

        /// <summary>
        /// Lowest default value to make sorting appear on top.
        /// </summary>
        public int TreeSortBias { get; set; }

        /// <summary>
        /// The second sort key: when biases are equal, smaller values come first.
        /// </summary>
        public uint TreeSortDate { get; set; }

        /// <summary>
        /// The last sort key. It starts as the display text.
        /// </summary>
        public string TreeSortTag { get; set; }

        #endregion Properties

        #region Con/destructors

        public GUI_TreeViewItem(GUI_TreeView treeView, Guid ItemRef, string strText) :
            base(strText) {

            GetTreeView = treeView;
            // Copied once from the tree, so later changes to the tree's LineHeight don't reach
            // existing items.
            LineHeight = treeView.LineHeight;

            GetItemRef = ItemRef;

            TreeSortTag = strText;

            ChildItems = new List<GUI_TreeViewItem>();

            cDragType = Enum_DDType.Both;

            // Sets the small leaf font. The first child added later switches the node to non-leaf.
            IsLeafNode = true;

            cAnchorTop = cAnchorLeft = cAnchorRight = true;

            // No icon by default, so RenderTiles_Generate makes three tiles unless SetIcon is
            // called first.
            SetIcon(Rectangle.Empty);

            Event_OnClick = TreeItemClick;
        }

        #endregion Con/destructors

        #region Methods

        public override void AddedToParent() {

            // Top-level items sit flush left with a 20 px right margin. Nested items are indented
            // 25 px relative to their parent node.
            if (cParent is GUI_TreeView) {
                cLeft = 0;
                cRight = 20;
            } else {
                cLeft = 25;
                cRight = 0;
            }

            base.AddedToParent();
        }

        public void SetIcon(Rectangle icon) {
            SetIcon(icon, icon);
        }

        /// <summary>
        /// Must be called before RenderTiles_Generate, since the tile count depends only on whether
        /// IconClosed is empty.
        /// </summary>
        public void SetIcon(Rectangle iconOpen, Rectangle iconClosed) {
            IconOpen = iconOpen;
            IconClosed = iconClosed;
        }

        public void TextStyle(bool large) {
            if (large) {
                cFont = UIGlobals.UITheme.Font_Bold;
                cTextOffset = new Vector2(33, 9);
            } else {
                cFont = UIGlobals.UITheme.Font_Small;
                cTextOffset = new Vector2(33, 11);
            }
        }

        /// <summary>
        /// Tile order: 0 is the highlight centre, 1 the left cap, 2 the right cap, and 3 the
        /// optional icon at (10, 8). Draw_Background and ItemOpen rely on these indices.
        /// </summary>
        public override void RenderTiles_Generate() {

            if (IconClosed != Rectangle.Empty) {
                cTileCount = 4;

                GUITextureTile tile3 = UIUtils.GetTileTemplate();
                tile3.TilePosLocal = new Rectangle(10, 8, 16, 16);
                tile3.TileClipArea[0] = IconClosed;

                RenderTiles = new GUITextureTile[cTileCount];
                RenderTiles[3] = tile3;
            } else {
                cTileCount = 3;
                RenderTiles = new GUITextureTile[cTileCount];
            }

            GUITextureTile tile0 = UIUtils.GetTileTemplate();
            GUITextureTile tile1 = UIUtils.GetTileTemplate();
            GUITextureTile tile2 = UIUtils.GetTileTemplate();

            // Example: with a tile_size of 16 and cWidth 200, the centre spans from 16 for 168 px,
            // the left cap covers 0 to 16 and the right cap 184 to 200.
            tile1.TilePosLocal = new Rectangle(
                    UIGlobals.UITheme.ClipManager.tile_size,
                    0,
                    cWidth - UIGlobals.UITheme.ClipManager.tile_size * 2,
                    UIGlobals.UITheme.ClipManager.tile_size);
            tile1.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_hlight_c;

            tile0.TilePosLocal = new Rectangle(
                    0,
                    0,
                    UIGlobals.UITheme.ClipManager.tile_size,
                    UIGlobals.UITheme.ClipManager.tile_size);
            tile0.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_hlight_l;

            tile2.TilePosLocal = new Rectangle(
                    cWidth - UIGlobals.UITheme.ClipManager.tile_size,
                    0,
                    UIGlobals.UITheme.ClipManager.tile_size,
                    UIGlobals.UITheme.ClipManager.tile_size);
            tile2.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_hlight_r;

            RenderTiles[0] = tile1;
            RenderTiles[1] = tile0;
            RenderTiles[2] = tile2;

            RenderTiles_Update();
            base.RenderTiles_Generate();
        }

        /// <summary>
        /// Example: with LineHeight 20 and an open node holding two closed children, the first
        /// child gets cTop 20 and the height grows to 40; the second gets cTop 40 and the height
        /// reaches 60. Children are placed in CompareTo order. A closed node returns just
        /// LineHeight.
        /// </summary>
        public int RebuildItemHeights() {
            cHeight = LineHeight;

            if (_IsOpen) {
                foreach (var childItem in ChildItems.OrderBy(o => o)) {
                    childItem.cTop = cHeight;
                    cHeight += childItem.RebuildItemHeights();
                }

                if(ChildItems.Count == 0) {
                    // An open node with no children is two lines tall, which leaves room for the
                    // "Empty" label drawn in Draw.
                    cHeight = LineHeight * 2;
                }
            }

            return cHeight;
        }

        public override void Controls_AddChild(IUIControl control) {
            base.Controls_AddChild(control);

            // Every child, including the edit box, reports hover changes to the tree's handler.
            control.Event_OnHoverChanged = GetTreeView.Event_HoverChanged;

            if (control is GUI_TreeViewItem) {
                ChildItems.Add(control as GUI_TreeViewItem);
                IsLeafNode = false;
            }
        }

        public override void Controls_RemoveChild(IUIControl control) {
            base.Controls_RemoveChild(control);

            if (control is GUI_TreeViewItem) {
                GUI_TreeViewItem childItem = control as GUI_TreeViewItem;
                ChildItems.Remove(childItem);

                // An emptied node becomes a leaf only when its TreeSortBias is non-zero; with a
                // bias of 0 it keeps the non-leaf state, font and toggle behaviour.
                IsLeafNode = ChildItems.Count == 0 && TreeSortBias != 0;
            }
        }

        /// <summary>
        /// Stores the click position only when the base test accepts the click, for TreeItemClick
        /// to use.
        /// </summary>
        public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp) {
            bool HasFocus = base.InputTest_Click(MousePos, ButtonLeft, ButtonUp);
            if (HasFocus) {
                MouseClickPos = MousePos;
                return true;
            } else {
                return false;
            }
        }

        private void TreeItemClick(IUIControl control) {
            // When drawn inside a render target, the position is converted to coordinates relative
            // to the parent before the hit tests below.
            if (CheckInsideRenderTarget) {
                MouseClickPos.X -= cParent.cAbsLeft;
                MouseClickPos.Y -= cParent.cAbsTop;
            }

            int MouseAbsY = MouseClickPos.Y;

            // Only clicks on the header line count. Clicks lower down fall in the children's area
            // and are left to them.
            if (MouseAbsY < cAbsTop + LineHeight) {
                // Example: with cAbsLeft 0, a click at X 20 on a node with children toggles it,
                // while a click at X 50 selects or deselects it.
                if (!IsLeafNode && MouseClickPos.X < cAbsLeft + 33) {
                    ItemOpen = !_IsOpen;

                    // The order matters: the event reports the new state, heights are rebuilt for
                    // the changed layout, and the selection is then cleared.
                    GetTreeView.TriggerEvent_ItemToggle(GetItemRef, _IsOpen);
                    GetTreeView.RebuildItemHeights();
                    GetTreeView.SelectClear(true);
                } else {
                    GetTreeView.SelectItem(this, !cSelected, true);
                }
            }
        }

        /// <summary>
        /// Searches depth-first, fully descending into each child before moving to the next
        /// sibling. It returns the first match and never matches this item itself. On failure node
        /// is set to null.
        /// </summary>
        public bool GetNode(Guid ItemID, out IUIControl node) {
            foreach (GUI_TreeViewItem node2 in ChildItems) {
                if (node2.GetItemRef == ItemID) {
                    node = node2;

                    return true;
                } else {
                    if (node2.GetNode(ItemID, out node)) {
                        return true;
                    }
                }
            }

            node = null;
            return false;
        }

        /// <summary>
        /// Checks this item first, then walks up through parent tree items. The walk stops at the
        /// first parent that is not a GUI_TreeViewItem.
        /// </summary>
        public bool CheckForUpstreamItem(Guid itemID) {
            if (GetItemRef == itemID) {
                return true;
            } else {
                if (cParent is GUI_TreeViewItem) {
                    return (cParent as GUI_TreeViewItem).CheckForUpstreamItem(itemID);
                }
            }

            return false;
        }

        /// <summary>
        /// Opens every descendant but not this item itself, and leaf descendants ignore the change.
        /// Heights are rebuilt only once, at the outermost call, because recursive calls pass
        /// false.
        /// </summary>
        public void ExpandAllNodes(bool rebuildHeights) {
            foreach (GUI_TreeViewItem childItem in ChildItems) {
                childItem.ItemOpen = true;
                childItem.ExpandAllNodes(false);
            }

            if (rebuildHeights) {
                RebuildItemHeights();
            }
        }

        #endregion Methods

        #region Rendering

        public override void Draw() {
            if (cVisible) {
                Draw_Background();

                // While editing, the edit box stands in for the text.
                if (!DrawEditBox) {
                    Draw_Text();
                }

                if (_IsOpen) {
                    Draw_Children();

                    // An open node without children shows "Empty" in the disabled text colour,
                    // offset from the first text line by the tree's EmptyLabelOffset.
                    if (ChildItems.Count == 0) {
                        UIGlobals.SpriteBatchText.DrawString(
                            cFont.GetFont,
                            "Empty",
                            TextLines[0].Offset + GetTreeView.EmptyLabelOffset,
                            cColour_Text[(int)UITileType.Disabled]
                        );
                    }
                } else if (DrawEditBox) {
                    // A closed node doesn't draw its children, so the edit box is drawn directly
                    // here.
                    editBox.Draw();
                }
            }
        }

        protected override void Draw_Background() {
            // The three highlight tiles appear only for a selected item that is not being edited,
            // tinted with the current tile colour mode.
            if (cSelected && !DrawEditBox) {
                UIGlobals.SpriteBatchAlpha.Draw(
                        UIGlobals.UITheme.Texture_GUI.GetTexture,
                        RenderTiles[0].TilePosAbs,
                        RenderTiles[0].TileClipArea[0],
                        cColour_RTile[RTileColourMode]);

                UIGlobals.SpriteBatchAlpha.Draw(
                        UIGlobals.UITheme.Texture_GUI.GetTexture,
                        RenderTiles[1].TilePosAbs,
                        RenderTiles[1].TileClipArea[0],
                        cColour_RTile[RTileColourMode]);

                UIGlobals.SpriteBatchAlpha.Draw(
                        UIGlobals.UITheme.Texture_GUI.GetTexture,
                        RenderTiles[2].TilePosAbs,
                        RenderTiles[2].TileClipArea[0],
                        cColour_RTile[RTileColourMode]);
            }

            // The icon is drawn in untinted white whenever a fourth tile exists, whether or not
            // the item is selected.
            if (cTileCount == 4) {
                UIGlobals.SpriteBatchAlpha.Draw(
                        UIGlobals.UITheme.Texture_GUI.GetTexture,
                        RenderTiles[3].TilePosAbs,
                        RenderTiles[3].TileClipArea[0],
                        Color.White);
            }
        }

        #endregion Rendering

        /// <summary>
        /// Compares TreeSortBias, then TreeSortDate, with lower values first, then a culture-aware
        /// comparison of TreeSortTag. RebuildItemHeights uses this through OrderBy. A null other
        /// sorts first.
        /// </summary>
        public int CompareTo(GUI_TreeViewItem other) {
            // Alphabetical
            if (other == null) {
                return 1;
            } else {
                if (TreeSortBias != other.TreeSortBias) {
                    return TreeSortBias.CompareTo(other.TreeSortBias);
                }

                if (TreeSortDate != other.TreeSortDate) {
                    return TreeSortDate.CompareTo(other.TreeSortDate);
                }

                return TreeSortTag.CompareTo(other.TreeSortTag);
            }
        }
    }
}
