/*
 * Covers the whole screen in black with a centred red "Disconnected From Server" label, in a
 * window with no title bar that cannot be resized.
 */
using Galaxy.Common.Utils;

using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.GUI
{
    internal class Screen_LostConection : UIWindow
    {
        internal static string form_name = "frmLostCon";

        Microsoft.Xna.Framework.Rectangle ScreenArea;

        internal Screen_LostConection() : base(false)
        {
            cName = form_name;
            cText = string.Empty;

            cLeft = cTop = 0;
            cWidth = UIGlobals.ScreenWidth;
            cHeight = UIGlobals.ScreenHeight;

            WinCanResize = WinShowTitleBar = false;
            WinZType = GUI_WinZType.win_general;
            
            GUI_Panel gPanel_Lost = new GUI_Panel(string.Empty, true, -1);

            // The 500-wide panel is centred on the window, 200 pixels down; a 1920-wide screen
            // puts it at x 710.
            gPanel_Lost.SetAnchorDefault((cWidth / 2) - 250, 200, 500, 50);

            GUI_Label Label_Lost = new GUI_Label("Disconnected From Server");

            Label_Lost.SetAnchorLeftRight(0, 0);
            Label_Lost.SetAnchorTop(15, 20);
            
            Label_Lost.SetTextColour(UITileType.Default, Microsoft.Xna.Framework.Color.Red);
            Label_Lost.SetTextColour(UITileType.Hover, Microsoft.Xna.Framework.Color.Red);

            Label_Lost.cTextHAlign = UICHorizontalAlign.Centre;

            Controls_AddChild(gPanel_Lost);
            gPanel_Lost.Controls_AddChild(Label_Lost);

            CalculateRenderArea(true);
            RenderTiles_Generate();
        }
        public override void CalculateRenderArea(bool IncChildren = true)
        {
            base.CalculateRenderArea(IncChildren);

            // The black fill reaches 20 pixels past each side, making it 40 pixels wider than the
            // window.
            ScreenArea = new Microsoft.Xna.Framework.Rectangle(cAbsLeft - 20, cAbsTop, cWidth + 40, cHeight);
        }
        /// <summary>
        /// Generates tiles only for the children and never calls the base method, so the window
        /// draws no tiles of its own, just the fill from Draw.
        /// </summary>
        public override void RenderTiles_Generate()
        {
            foreach (IUIControl iUIC in win_controls.Values)
            {
                iUIC.RenderTiles_Generate();
            }
        }
        public override void Draw()
        {
            UIGlobals.SpriteBatch_Begin(false);

            // The theme's white fill clip tinted black gives a solid black backdrop, drawn before
            // the controls so they sit on top.
            UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, ScreenArea, UIGlobals.UITheme.ClipManager.fill_white, Microsoft.Xna.Framework.Color.Black);

            foreach (IUIControl iUIC in win_controls.Values)
            {
                iUIC.Draw();
            }

            UIGlobals.SpriteBatch_End(false);
        }
    }
}
