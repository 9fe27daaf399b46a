/*
 * Shows one model modification as a list row: a 32x32 icon on the left, and a bold name with a
 * wrapped small-font description to its right. The children are created only in AddedToParent, so
 * the placeholder texts stay until a caller sets the labels after the row is attached. Rows sort
 * by ListSortBias, then ListSortTag.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls {
    public class GUI_ListItemModelMod : UIControl, IUIListViewItem, IComparable<IUIListViewItem> {
        #region Properties

        public object ListItemTag { get; set; }
        public Guid ListItemRef { get; set; }

        public int ListSortBias { get; set; }
        public string ListSortTag { get; set; }
        public int ListItemHeight { get; set; }

        public GUI_ImageBox ImageIcon;
        public GUI_Label Lab_ModName;
        public GUI_Label Lab_ModDesc;
        public GUI_Button But_Edit;

        #endregion Properties

        #region Con/destructors

        public GUI_ListItemModelMod() : base(string.Empty) {
            ListItemHeight = 100;
            ListSortTag = string.Empty;

            SetAnchorDefault(
                0, 0,
                370, 100
            );
        }
        #endregion Con/destructors

        #region Methods

        public override void RenderTiles_Generate() {
            RenderTiles_Plain();

            base.RenderTiles_Generate();
        }

        public override void AddedToParent() {
            // The icon sits 15 px in from the top-left corner. The Change button is placed 48 px
            // below the icon's top.
            int topOffset = 15;

            ImageIcon = new GUI_ImageBox(
                UIGlobals.UITheme.Texture_GUI.GetTexture,
                UIGlobals.UITheme.ClipManager.transp_checker,
                false, false);
            ImageIcon.SetAnchorDefault(15, topOffset, 32, 32);

            But_Edit = new GUI_Button("Change", ButtonType.standard, null);
            But_Edit.SetAnchorDefault(15, topOffset + 48, 48, 32);

            // The text column starts 10 px from the top and 75 px in, which leaves room for the
            // icon. The description starts 20 px below the name.
            topOffset = 10;
            Lab_ModName = new GUI_Label("<Name>") {
                cFont = UIGlobals.UITheme.Font_Bold,
                cTextVAlign = UICVerticalAlign.Top
            };
            // Width cWidth - 85 keeps a 10 px right margin after the 75 px left offset. With the
            // default 370 width this gives 285.
            Lab_ModName.SetAnchorDefault(75, topOffset, cWidth - 85, 32);

            topOffset += 20;
            Lab_ModDesc = new GUI_Label("<Description>") {
                cFont = UIGlobals.UITheme.Font_Small,
                cEnableTextWrap = true,
                cTextVAlign = UICVerticalAlign.Top
            };
            Lab_ModDesc.SetAnchorDefault(75, topOffset, cWidth - 85, 32);

            Controls_AddChild(ImageIcon);
            Controls_AddChild(Lab_ModName);
            Controls_AddChild(Lab_ModDesc);
        }

        #endregion Methods

        #region Rendering

        public override void Draw() {
            base.Draw_Background();
            Draw_Children();
        }

        #endregion Rendering

        /// <summary>
        /// Compares bias first and then tag. ListSortTag starts empty, so rows with equal bias
        /// compare as equal until a caller assigns a tag.
        /// </summary>
        public int CompareTo(IUIListViewItem other) {
            // Alphabetical
            if (other == null) {
                return 1;
            } else {
                if (ListSortBias != other.ListSortBias) {
                    return ListSortBias.CompareTo(other.ListSortBias);
                }

                return ListSortTag.CompareTo(other.ListSortTag);
            }
        }
    }
}
