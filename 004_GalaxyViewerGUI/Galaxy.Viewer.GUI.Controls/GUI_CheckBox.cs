/*
 * A checkbox, or a radio option when RadioStyle is set, that draws one 16x16 indicator tile whose
 * clip switches between unchecked and checked art as cSelected changes. The constructor sizes the
 * control from its text width plus 40 and the theme tile size, and SetAnchorDefault keeps that
 * size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_CheckBox : UIControl
    {
        private bool _isRadioOption;

        public int RadioIndex;

        public override bool cSelected
        {
            get { return base.cSelected; }
            set
            {
                base.cSelected = value;
                // Entry 1 of RTileModeIndices is set to clip 1 when selected and clip 0 otherwise,
                // then SetRenderTileMode re-applies it to the tile.
                RTileModeIndices[1] = value ? 1 : 0;
                SetRenderTileMode();
            }
        }

        public GUI_CheckBox(string strText, bool RadioStyle, Delegate_ControlEvent onClick) : base(strText)
        {
            cTextOffset = new Vector2(35, 11);
            _isRadioOption = RadioStyle;
            cFont = UIGlobals.UITheme.Font_Small;
            cWidth = UIUtils.CalculateTextWidth(cFont.GetFont, strText) + 40;
            cHeight = UIGlobals.UITheme.ClipManager.tile_size;
            
            if (onClick != null)
            {
                Event_OnClick += onClick;
            }
        }

        /// <summary>
        /// The width and height arguments are ignored; for example, text 60 px wide always gives a
        /// 100 px wide control.
        /// </summary>
        public override void SetAnchorDefault(int left, int top, int width, int height)
        {
            // Enforce the generated Width/Height.
            base.SetAnchorDefault(left, top, cWidth, cHeight);
        }

        public override void RenderTiles_Generate()
        {
            cTileCount = 1;
            RenderTiles = new GUITextureTile[cTileCount];
            GUITextureTile nTile = UIUtils.GetTileTemplate();
            // The indicator sits 8 px in from the top-left, left of the text, which starts at
            // offset 35.
            nTile.TilePosLocal = new Rectangle(8, 8, 16, 16);

            // Clip 0 holds the unchecked art and clip 1 the checked art, matching the 0/1 values
            // set in cSelected.
            if (_isRadioOption)
            {
                nTile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.op_deselect;
                nTile.TileClipArea[1] = UIGlobals.UITheme.ClipManager.op_selected;
            }
            else
            {
                nTile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.chk_deselect;
                nTile.TileClipArea[1] = UIGlobals.UITheme.ClipManager.chk_selected;
            }

            RenderTiles[0] = nTile;
            RTileModeIndices[3] = 1; // Hover option is always slot 1.

            RenderTiles_Update(false);
        }
    }
}
