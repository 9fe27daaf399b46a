/*
 * Shows one material as a list row: a 75x75 preview on a checker background, small labels for
 * name, index and reference count, and a Change button. The row's child controls are created in
 * AddedToParent, so these fields are null until the row is attached. Rows sort by ListSortBias and
 * then by ListSortTag.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls {
    public class GUI_ListItemMaterial : UIControl, IUIListViewItem, IComparable<IUIListViewItem> {
        #region Properties

        public object ListItemTag { get; set; }
        public Guid ListItemRef { get; set; }

        public int ListSortBias { get; set; }
        public string ListSortTag { get; set; }
        public int ListItemHeight { get; set; }

        public int MeshIndex;
        public int MaterialIndex;

        public GUI_ImageBox ImagePreview;
        public GUI_Label Lab_MatName;
        public GUI_Label Lab_RefCount;
        public GUI_Label Lab_MatIndex;
        public GUI_Button But_Edit;

        #endregion Properties

        #region Con/destructors

        public GUI_ListItemMaterial(Guid itemRef) : base(string.Empty) {
            ListItemRef = itemRef;
            // A height of 100 matches the default anchor height set just below.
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
            // Centres the 75 px preview vertically. With cHeight 100, topOffset = 50 - 38 = 12, so
            // the image spans 12 to 87.
            int topOffset = (cHeight / 2) - 38;

            ImagePreview = new GUI_ImageBox(
                UIGlobals.UITheme.Texture_GUI.GetTexture,
                UIGlobals.UITheme.ClipManager.transp_checker,
                true, true);
            ImagePreview.SetAnchorDefault(10, topOffset, 75, 75);

            But_Edit = new GUI_Button("Change", ButtonType.standard, null);
            // Anchored to the bottom-right corner with a 10 px margin, 75 wide and 32 high.
            But_Edit.SetAnchorRight(10, 75);
            But_Edit.SetAnchorBottom(10, 32);

            // The labels stack 20 px apart starting 10 px from the top: name at 10, index at 30,
            // references at 50. All of them start 100 px in, to the right of the preview.
            int heightOffset = 10;
            Lab_MatName = new GUI_Label("Material: -");
            Lab_MatName.cFont = UIGlobals.UITheme.Font_Small;
            // Width cWidth - 10 is measured from the label's 100 px left offset. Changing the row
            // width therefore changes the label widths as well.
            Lab_MatName.SetAnchorDefault(100, heightOffset, cWidth - 10, 32);
            heightOffset += 20;
            Lab_MatIndex = new GUI_Label("Index: -");
            Lab_MatIndex.cFont = UIGlobals.UITheme.Font_Small;
            Lab_MatIndex.SetAnchorDefault(100, heightOffset, cWidth - 10, 32);
            heightOffset += 20;
            Lab_RefCount = new GUI_Label("References: -");
            Lab_RefCount.cFont = UIGlobals.UITheme.Font_Small;
            Lab_RefCount.SetAnchorDefault(100, heightOffset, cWidth - 10, 32);

            Controls_AddChild(ImagePreview);
            Controls_AddChild(But_Edit);
            Controls_AddChild(Lab_MatName);
            Controls_AddChild(Lab_MatIndex);
            Controls_AddChild(Lab_RefCount);
        }

        #endregion Methods

        #region Rendering

        public override void Draw() {
            base.Draw_Background();
            Draw_Children();
        }

        #endregion Rendering

        /// <summary>
        /// A lower ListSortBias sorts first. Equal biases fall back to a culture-aware string
        /// comparison of ListSortTag. A null other returns 1, so nulls sort before this row.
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
