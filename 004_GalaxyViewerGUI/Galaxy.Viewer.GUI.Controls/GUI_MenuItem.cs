/*
 * Draws a single menu entry, which is 32 pixels high with room on the left for an optional
 * 16-pixel icon. It can own one sub-menu panel and opens or closes that panel on hover. Its tiles
 * hold three highlight pieces and an optional icon piece. Draw_Background shows the highlight only
 * while the item or a child is hovered, but always draws the icon. Only GUI_MenuPanel children are
 * accepted, and the item must already sit in a panel when its sub-menu is attached, because the
 * sub-menu takes that panel's RootPanel.
 */
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_MenuItem : UIControl
    {
        #region PROPERTIES

        private Rectangle IconClip;

        private GUI_MenuPanel SubMenu;

        public int OptionEnum;

        public System.Guid OptionRef;

        #endregion PROPERTIES
        #region CONSTRUCTOR

        /// <summary>
        /// A text offset of 35 keeps the caption clear of the icon slot at x 10.
        /// </summary>
        public GUI_MenuItem(string strText, Rectangle IcoClip, Delegate_ControlEvent clickEvent = null) : base(strText)
        {
            cTextOffset = new Vector2(35, 9);

            cHeight = 32;
            IconClip = IcoClip;

            if (clickEvent != null)
            {
                Event_OnClick += clickEvent;
            }
        }

        #endregion CONSTRUCTOR
        #region FUNCTIONS

        /// <summary>
        /// The icon tile goes in slot 3 when present, so cTileCount decides whether Draw_Background
        /// draws it; slots 0 to 2 are the centre, left and right highlight pieces.
        /// </summary>
        public override void RenderTiles_Generate()
        {
            if (IconClip != Rectangle.Empty)
            {
                GUITextureTile icoTile = UIUtils.GetTileTemplate();

                icoTile.TilePosLocal = new Rectangle(10, 8, 16, 16);
                icoTile.TileClipArea[0] = IconClip;

                cTileCount = 4;
                RenderTiles = new GUITextureTile[cTileCount];
                RenderTiles[3] = icoTile;
            }
            else
            {
                cTileCount = 3;
                RenderTiles = new GUITextureTile[cTileCount];
            }

            GUITextureTile tileLeft = UIUtils.GetTileTemplate();
            GUITextureTile tileCenter = UIUtils.GetTileTemplate();
            GUITextureTile tileRight = UIUtils.GetTileTemplate();

            // The centre piece spans the width left between the two end tiles. Example: width 200
            // with a tile size of 16 gives a centre 168 wide at x 16.
            tileCenter.TilePosLocal = new Rectangle(UIGlobals.UITheme.ClipManager.tile_size, 0, cWidth - (UIGlobals.UITheme.ClipManager.tile_size * 2), UIGlobals.UITheme.ClipManager.tile_size);
            tileCenter.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_hlight_c;

            tileLeft.TilePosLocal = new Rectangle(0, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
            tileLeft.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_hlight_l;

            tileRight.TilePosLocal = new Rectangle(cWidth - UIGlobals.UITheme.ClipManager.tile_size, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
            tileRight.TileClipArea[0] = UIGlobals.UITheme.ClipManager.mnu_hlight_r;

            RenderTiles[0] = tileCenter;
            RenderTiles[1] = tileLeft;
            RenderTiles[2] = tileRight;

            RenderTiles_Update(false);

            base.RenderTiles_Generate();
        }

        /// <summary>
        /// Sharing the parent panel's RootPanel lets a click at any depth close the whole menu tree
        /// from its root.
        /// </summary>
        public override void Controls_AddChild(IUIControl control)
        {
            if (control is GUI_MenuPanel)
            {
                SubMenu = control as GUI_MenuPanel;
                SubMenu.RootPanel = (cParent as GUI_MenuPanel).RootPanel;
                base.Controls_AddChild(control);
            }
            else
            {
                throw new System.Exception("Controls added to a menu item MUST be of type GUI_MenuPanel");
            }
        }

        /// <summary>
        /// The sub-menu opens as soon as the item is hovered and closes once neither the item nor
        /// the sub-menu reports hover; disabled items skip this.
        /// </summary>
        public override bool InputTest_Hover(Point MousePos)
        {
            if (SubMenu != null && cEnabled == true)
            {
                bool retVal = base.InputTest_Hover(MousePos);

                if (cHover == true && SubMenu.IsOpen == false)
                {
                    SubMenu.ShowMenu(true);
                }
                else if (SubMenu.IsOpen == true && retVal == false)
                {
                    SubMenu.ShowMenu(false);
                }
                return retVal;
            }
            else
            {
                return base.InputTest_Hover(MousePos);
            }
        }

        /// <summary>
        /// The tint comes from the current tile mode, so the highlight follows the control's state
        /// colours.
        /// </summary>
        protected override void Draw_Background()
        {
            if (cHover == true || cHoverChildCount > 0)
            {
                UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, RenderTiles[0].TilePosAbs, RenderTiles[0].TileClipArea[0], cColour_RTile[RTileClipMode]);
                UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, RenderTiles[1].TilePosAbs, RenderTiles[1].TileClipArea[0], cColour_RTile[RTileClipMode]);
                UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, RenderTiles[2].TilePosAbs, RenderTiles[2].TileClipArea[0], cColour_RTile[RTileClipMode]);
            }

            if (cTileCount == 4)
            {
                UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, RenderTiles[3].TilePosAbs, RenderTiles[3].TileClipArea[0], cColour_RTile[RTileClipMode]);
            }
        }

        #endregion FUNCTIONS
    }
}
