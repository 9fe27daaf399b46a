/*
 * Builds a 16-pixel-high menu separator from left, centre and right theme tiles. The centre tile
 * fills the width between the two end tiles. Unlike other controls here, it does not call the base
 * RenderTiles_Generate.
 */
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_MenuSpacer : UIControl
    {
        public GUI_MenuSpacer() : base(string.Empty)
        {
            cHeight = 16;
        }

        public override void RenderTiles_Generate()
        {
            cTileCount = 3;
            RenderTiles = new GUITextureTile[cTileCount];

            GUITextureTile tileLeft = UIUtils.GetTileTemplate();
            GUITextureTile tileCenter = UIUtils.GetTileTemplate();
            GUITextureTile tileRight = UIUtils.GetTileTemplate();

            tileCenter.TilePosLocal = new Rectangle(UIGlobals.UITheme.ClipManager.tile_size, 0, cWidth - (UIGlobals.UITheme.ClipManager.tile_size * 2), 16);
            tileCenter.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_sep_c;

            tileLeft.TilePosLocal = new Rectangle(0, 0, UIGlobals.UITheme.ClipManager.tile_size, 16);
            tileLeft.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_sep_l;

            tileRight.TilePosLocal = new Rectangle(cWidth - UIGlobals.UITheme.ClipManager.tile_size, 0, UIGlobals.UITheme.ClipManager.tile_size, 16);
            tileRight.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_sep_r;

            RenderTiles[0] = tileCenter;
            RenderTiles[1] = tileLeft;
            RenderTiles[2] = tileRight;

            RenderTiles_Update(false);
        }
    }
}
