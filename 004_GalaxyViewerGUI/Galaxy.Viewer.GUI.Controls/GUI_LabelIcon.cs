/*
 * Draws a label with a 16x16 icon taken from a clip of the theme texture. The icon is the
 * control's single render tile and sits 25 px left of the label's origin; when the text is
 * right-aligned, it is moved to sit just before the text each time the text changes.
 */
using Galaxy.Viewer.GUI;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls {
    public class GUI_LabelIcon : GUI_Label {
        private Rectangle IconClip;
        public override string cText {
            get {
                return base.cText;
            }
            set {
                if (base.cText != value) {
                    base.cText = value;

                    // Right-aligned text starts at a different place whenever its width changes,
                    // so the icon is moved with it. Assigning identical text skips this.
                    if (cTextHAlign == UICHorizontalAlign.Right) {
                        RightAlignSpring();
                    }
                }
            }
        }

        public GUI_LabelIcon(string strText, Rectangle iconClip) : base(strText) {
            IconClip = iconClip;
            cHeight = 16;
        }

        public override void RenderTiles_Generate() {
            var tile = UIUtils.GetTileTemplate();
            // An X of -25 with a width of 16 leaves a 9 px gap between the icon's right edge and
            // the label's left edge.
            tile.TilePosLocal = new Rectangle(-25, 0, 16, 16);
            tile.TileClipArea[0] = IconClip;

            cTileCount = 1;
            RenderTiles = new GUITextureTile[cTileCount];
            RenderTiles[0] = tile;

            RenderTiles_Update(false);
        }

        /// <summary>
        /// Weird due to GUI textbox offsets.
        /// </summary>
        private void RightAlignSpring() {
            // Example: cWidth 200 and text 100 px wide give X = 200 - (100 + 25) = 75, so the icon
            // spans 75 to 91 and the text starts at 100. This writes to tile 0, so
            // RenderTiles_Generate must already have run.
            Vector2 textMetrics = UIGlobals.UITheme.Font_Regular.GetFont.MeasureString(cText);

            RenderTiles[0].TilePosLocal.X = cWidth - ((int)textMetrics.X + 25);
            RenderTiles_Update(false);
        }

        public override void Draw() {
            if (cVisible) {
                Draw_Background();
                Draw_Text();
            }
        }
    }
}
