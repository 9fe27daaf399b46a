/*
 * Provides a small square list entry with sorting keys, an optional tag and a stable reference
 * Guid. It orders itself by ListSortBias first and then by ListSortTag, which starts as the item's
 * text. SetIcon adds a centred image child.
 */
using System;

using Microsoft.Xna.Framework;

using Galaxy.Common.Assets;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_ListViewItem : UIControl, IUIListViewItem, IComparable<IUIListViewItem>
    {
        public object ListItemTag { get; set; }

        public Guid ListItemRef { get; set; }

        public string ListSortTag { get; set; }

        public int ListSortBias { get; set; }

        /// <summary>
        /// Rows are as tall as the control itself.
        /// </summary>
        public int ListItemHeight { get { return cHeight; } }

        public GUI_ListViewItem(string strText) : base(strText)
        {
            ListItemTag = null;

            cWidth = cHeight = 20;

            ListSortBias = 0;
            ListSortTag = strText;

            cFont = UIGlobals.UITheme.Font_Small;

            cTextHAlign = UICHorizontalAlign.Centre;
            cTextVAlign = UICVerticalAlign.Middle;

            cDragType = Enum_DDType.Both;
        }

        public override void RenderTiles_Generate()
        {
            RenderTiles_Plain();
        }

        /// <summary>
        /// The icon is centred horizontally, and the same offset, less YOffset, is used for the
        /// top. Example: width 64 and icon 32 give left 16 and top 1.
        /// </summary>
        public void SetIcon(Asset_Texture TexRef, Rectangle ClipArea, int IcoSize, int YOffset = 15)
        {
            int imgX = (cWidth / 2) - (IcoSize / 2);
            GUI_ImageBox conIcon = new GUI_ImageBox(TexRef.GetTexture, ClipArea, false, false);
            conIcon.SetAnchorDefault(imgX, imgX - YOffset, IcoSize, IcoSize);
            Controls_AddChild(conIcon);
        }

        /// <summary>
        /// A null other sorts this item after it. Equal biases fall back to an ordinal-free string
        /// comparison of the tags.
        /// </summary>
        public int CompareTo(IUIListViewItem other)
        {
            if (other == null)
            {
                return 1;
            }

            if (ListSortBias != other.ListSortBias)
            {
                return ListSortBias.CompareTo(other.ListSortBias);
            }

            return ListSortTag.CompareTo(other.ListSortTag);
        }
    }
}
