/*
 * Shows one planet as a list row with a globe icon and its name. The name is coloured by online
 * state: forest green when online, red when offline. The children and the colour are applied in
 * AddedToParent, and colour changes ask the owning GUI_ListView to update.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls {
    public class GUI_ListItemPlanet : UIControl, IUIListViewItem, IComparable<IUIListViewItem> {
        #region Properties

        public object ListItemTag { get; set; }
        public Guid ListItemRef { get; set; }

        public int ListSortBias { get; set; }
        public string ListSortTag { get; set; }
        public int ListItemHeight { get; set; }

        /// <summary>
        /// Null when the row's parent is not a GUI_ListView, which turns the list refresh in
        /// SetLabelTextColour into a no-op.
        /// </summary>
        protected GUI_ListView GetParentList {
            get {
                return cParent as GUI_ListView;
            }
        }

        private GUI_ImageBox PlanetImage;
        private GUI_Label lblName;

        private readonly string PlanetName;
        /// <summary>
        /// Read only in AddedToParent to pick the initial label colour.
        /// </summary>
        private bool IsOnline;

        #endregion Properties

        #region Con/destructors

        public GUI_ListItemPlanet(Guid planetId, string planetName, bool online) : base(string.Empty) {
            ListItemRef = planetId;
            PlanetName = planetName;
            IsOnline = online;

            ListItemHeight = 58;
            cFont = UIGlobals.UITheme.Font_Bold;

            // The sort tag stays empty, so planets with equal bias are not ordered by name.
            ListSortTag = string.Empty;
        }
        #endregion Con/destructors

        #region Methods

        public override void RenderTiles_Generate() {
            RenderTiles_Plain();

            base.RenderTiles_Generate();
        }

        public override void AddedToParent() {
            // Anchors the row 5 and 20 px from the parent's sides and makes it 55 high, inside the
            // 58 px ListItemHeight.
            SetAnchorLeftRight(5, 20);
            SetAnchorTop(0, 55);

            PlanetImage = new GUI_ImageBox(
                UIGlobals.UITheme.Texture_GUI.GetTexture,
                UIGlobals.UITheme.ClipManager.ico_lrg_global,
                false, false);
            PlanetImage.SetAnchorDefault(10, 12, 32, 32);

            lblName = new GUI_Label(PlanetName);
            // The name starts 60 px in, to the right of the 32 px icon at 10.
            lblName.SetAnchorDefault(60, 12, cWidth - 60, 32);

            Controls_AddChild(PlanetImage);
            Controls_AddChild(lblName);

            CalculateRenderArea(true);
            // Colouring runs after lblName exists, because SetLabelTextColour writes to it
            // directly.
            SetLabelTextColour(IsOnline ? Color.ForestGreen : Color.Red);
        }

        #endregion Methods

        #region Rendering

        public override void Draw() {
            base.Draw_Background();
            Draw_Children();
        }

        /// <summary>
        /// Uses one colour for the default, hover and selected states, so the name does not change
        /// colour on hover or selection. Afterwards it asks the parent list to update. It must not
        /// be called before AddedToParent, while lblName is still null.
        /// </summary>
        public void SetLabelTextColour(Color colour) {
            lblName.SetTextColour(UITileType.Default, colour);
            lblName.SetTextColour(UITileType.Hover, colour);
            lblName.SetTextColour(UITileType.Selected, colour);
            GUI_ListView parent = GetParentList;
            parent?.List_Update();
        }

        #endregion Rendering

        /// <summary>
        /// Lower bias sorts first, then ListSortTag. A null other sorts before this row.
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
