/*
 * Shows one worn layer as a list row: an icon, the layer name, and up and down arrow controls on
 * the right. Callers can add extra buttons with AddButton. IcoClip is read when the row is
 * attached, so it must be set before the row is added to a list. Rows sort by ListSortBias, then
 * by layer name.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls {
    public class GUI_ListItemWearable : UIControl, IUIListViewItem, IComparable<IUIListViewItem> {
        #region Properties

        public object ListItemTag { get; set; }
        public Guid ListItemRef { get; set; }

        public int ListSortBias { get; set; }
        public string ListSortTag { get; set; }
        public int ListItemHeight { get; set; }

        public GUI_ImageBox ImageIcon;
        /// <summary>
        /// The arrows are list-view items rather than buttons, coloured by PrepUpDownButton. This
        /// class attaches no click handler to them.
        /// </summary>
        public GUI_ListViewItem But_Up;
        public GUI_ListViewItem But_Down;
        public GUI_Label lblName;

        private readonly string LayerName;
        /// <summary>
        /// The texture clip for the icon. It is read once in AddedToParent, so setting it
        /// afterwards does not change the displayed icon.
        /// </summary>
        public Rectangle IcoClip;

        #endregion Properties

        #region Con/destructors

        public GUI_ListItemWearable(Guid invId, string layerName) : base(string.Empty) {
            ListItemRef = invId;
            LayerName = layerName;
            ListItemHeight = 100;
            // The layer name is the sort tag, so equal-bias rows order alphabetically.
            ListSortTag = layerName;

            SetAnchorDefault(
                0, 0,
                355, 100
            );
        }
        #endregion Con/destructors

        #region Methods

        public override void RenderTiles_Generate() {
            RenderTiles_Plain();

            base.RenderTiles_Generate();
        }

        public override void AddedToParent() {

            ImageIcon = new GUI_ImageBox(UIGlobals.UITheme.Texture_GUI.GetTexture, IcoClip, false, false);
            ImageIcon.SetAnchorDefault(15, 15, 32, 32);

            lblName = new GUI_Label(LayerName);
            lblName.SetAnchorDefault(60, 15, cWidth - 60, 32);

            But_Up = new GUI_ListViewItem("^");
            But_Down = new GUI_ListViewItem("V");

            // Both arrows are 40 px squares 10 px from the right edge: Up at the top and Down at
            // the bottom of the 100 px row.
            But_Up.SetAnchorTop(10, 40);
            But_Up.SetAnchorRight(10, 40);
            But_Down.SetAnchorBottom(10, 40);
            But_Down.SetAnchorRight(10, 40);

            // Mid grey at rest and light blue on hover.
            Color colDefault = new Color(0.5f, 0.5f, 0.5f);
            Color colHover = new Color(0.6f, 0.6f, 1.0f);
            PrepUpDownButton(But_Up, colDefault, colHover);
            PrepUpDownButton(But_Down, colDefault, colHover);

            Controls_AddChild(ImageIcon);
            Controls_AddChild(lblName);
            Controls_AddChild(But_Up);
            Controls_AddChild(But_Down);
        }

        /// <summary>
        /// The disabled and selected states reuse the default colour, so only hovering changes an
        /// arrow's appearance.
        /// </summary>
        private static void PrepUpDownButton(GUI_ListViewItem button, Color colDefault, Color colHover) {
            button.SetColour(UITileType.Default, colDefault);
            button.SetColour(UITileType.Hover, colHover);
            button.SetColour(UITileType.Disabled, colDefault);
            button.SetColour(UITileType.Selected, colDefault);
        }

        /// <summary>
        /// Adds a 75x32 button anchored to the bottom edge, with rightOffset measured from the
        /// row's right edge. Several buttons can be placed side by side by spacing their offsets.
        /// Example: offsets 60 and 140 leave a 5 px gap, because the first button's 75 px width
        /// ends at 135.
        /// </summary>
        public void AddButton(string text, int rightOffset, Delegate_ControlEvent click_event) {
            var button = new GUI_Button(text, ButtonType.standard, click_event);
            button.SetAnchorRight(rightOffset, 75);
            button.SetAnchorBottom(10, 32);

            Controls_AddChild(button);

            // The button is added after the row has already been laid out, so its render area and
            // tiles are built here explicitly; without this it would have no tiles to draw.
            button.CalculateRenderArea();
            button.RenderTiles_Generate();
        }

        #endregion Methods

        #region Rendering

        public override void Draw() {
            Draw_Background();
            Draw_Children();
        }

        #endregion Rendering

        /// <summary>
        /// Bias first, then a culture-aware comparison of the layer names. A null other returns 1.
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
