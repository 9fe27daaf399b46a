/*
 * Shows one user as a list row with a profile icon and a name that reads "Loading..." until
 * SetName is called. Setting the name stores it as the sort tag. Setting the online state
 * recolours the label, and with AutoSort also sets the bias, so online users sort before offline
 * ones. Every visual change asks the owning GUI_ListView to update.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls {
    public class GUI_ListItemUser : UIControl, IUIListViewItem, IComparable<IUIListViewItem> {
        #region Properties

        public object ListItemTag { get; set; }
        public Guid ListItemRef { get; set; }

        public int ListSortBias { get; set; }
        public string ListSortTag { get; set; }
        public int ListItemHeight { get; set; }

        /// <summary>
        /// Null unless the parent is a GUI_ListView. In that case UpdateParentList does nothing.
        /// </summary>
        protected GUI_ListView GetParentList {
            get {
                return cParent as GUI_ListView;
            }
        }

        private GUI_ImageBox ProfileImage;
        private GUI_Label lblName;

        /// <summary>
        /// When false, ListSortBias is never changed by online status, so the row's position
        /// depends only on the tag and any bias set from outside.
        /// </summary>
        private readonly bool AutoSort; // Disable from getting sorted when name changed

        #endregion Properties

        #region Con/destructors

        public GUI_ListItemUser(Guid userId, bool autoSort) : base(string.Empty) {
            ListItemRef = userId;
            AutoSort = autoSort;

            ListItemHeight = 58;
            cFont = UIGlobals.UITheme.Font_Bold;
            ListSortTag = string.Empty;
        }
        #endregion Con/destructors

        #region Methods

        public override void RenderTiles_Generate() {
            RenderTiles_Plain();

            base.RenderTiles_Generate();
        }

        public override void AddedToParent() {
            SetAnchorLeftRight(5, 20);
            // Anchors the row 5 and 20 px from the parent's sides and makes it 55 high, within the
            // 58 px ListItemHeight.
            SetAnchorTop(0, 55);

            ProfileImage = new GUI_ImageBox(
                UIGlobals.UITheme.Texture_GUI.GetTexture,
                UIGlobals.UITheme.ClipManager.ico_lrg_friend,
                false, false);
            ProfileImage.SetAnchorDefault(10, 12, 32, 32);

            // Placeholder text shown until SetName runs. Because the row is built here, every
            // setter below requires AddedToParent to have run.
            lblName = new GUI_Label("Loading...");
            lblName.SetAnchorDefault(60, 12, cWidth - 60, 32);

            Controls_AddChild(ProfileImage);
            Controls_AddChild(lblName);

            CalculateRenderArea(true);
        }

        #endregion Methods

        #region Rendering

        public override void Draw() {
            base.Draw_Background();
            Draw_Children();
        }

        /// <summary>
        /// The tag is set before SetOnlineStatus, because SetOnlineStatus ends in a list update and
        /// that update should see the new name and bias together.
        /// </summary>
        public void SetName(string name, bool isOnline) {
            lblName.cText = name;
            ListSortTag = name;
            SetOnlineStatus(isOnline);
        }

        public void SetOnlineStatus(bool isOnline) {
            if (AutoSort) {
                // Example: online gives bias 0 and offline gives bias 1, so with AutoSort on,
                // every online user compares lower and is listed ahead of every offline user, and
                // names are compared only within the same group.
                ListSortBias = isOnline ? 0 : 1;
            }
            SetLabelTextColour(isOnline ? Color.Green : Color.IndianRed);
        }

        /// <summary>
        /// Uses one colour for the default, hover and selected states, so the name keeps its status
        /// colour on hover and selection.
        /// </summary>
        public void SetLabelTextColour(Color colour) {
            lblName.SetTextColour(UITileType.Default, colour);
            lblName.SetTextColour(UITileType.Hover, colour);
            lblName.SetTextColour(UITileType.Selected, colour);

            UpdateParentList();
        }

        /// <summary>
        /// Replaces the default friend icon with the given texture, then refreshes the list.
        /// </summary>
        public void SetThumbnailImage(Microsoft.Xna.Framework.Graphics.Texture2D thumbnail) {
            ProfileImage.SetTexture(thumbnail, false, false);
            UpdateParentList();
        }

        private void UpdateParentList() {
            var parentList = GetParentList;
            parentList?.List_Update();
        }

        #endregion Rendering

        /// <summary>
        /// Bias first (online 0 before offline 1 when AutoSort is on), then a culture-aware
        /// comparison of the names. A null other sorts first.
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
