/*
 * Shows a teleport screen over the same splash as the login screen, with one centred panel holding
 * an Exit button, a hidden progress bar and an error label. Exit starts disabled, and
 * ShowErrorMessage enables it along with the top menu bar; pressing Exit quits the game. The
 * splash texture fetched in the constructor is released in OnWindowClosed.
 */
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;

using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.GUI
{
    internal class Screen_Teleport : UIWindow, IScreen
    {
        internal static string form_name = "frmTP";

        Microsoft.Xna.Framework.Rectangle ScreenArea;

        GUI_Panel gPanel_Teleport;

        Asset_Texture astSplash;

        public GUI_ProgressBar MainProgress { get; private set; }
        GUI_Button Button_Exit;
        GUI_Label ErrorLabel;

        internal Screen_Teleport() : base(false)
        {
            cName = form_name;
            cText = "Teleport";

            cLeft = 0;
            // Starts two theme tiles below the top and fills the rest of the screen height, as the
            // login screen does.
            cTop = UIGlobals.UITheme.ClipManager.tile_size * 2;
            cWidth = UIGlobals.ScreenWidth;
            cHeight = (UIGlobals.ScreenHeight) - cTop;

            WinZType = GUI_WinZType.win_general;

            Create_TeleportPanel();

            astSplash = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_gui_splash, Assets.Manager_Assets.PathData);

            CalculateRenderArea(true);
            RenderTiles_Generate();

            // The label background is turned off after the tiles are built, so the empty label
            // stays unseen until ShowErrorMessage turns it back on.
            ErrorLabel.ShowBackground = false;
        }
        void Create_TeleportPanel()
        {
            gPanel_Teleport = new GUI_Panel(string.Empty, true, -1);

            // The panel is 400 by 250, offset 200 left and 150 up from the screen centre.
            gPanel_Teleport.SetAnchorDefault(UIGlobals.ScreenHalfWidth - 200, UIGlobals.ScreenHalfHeight - 150, 400, 250);

            Controls_AddChild(gPanel_Teleport);

            // Exit stays disabled until ShowErrorMessage runs.
            Button_Exit = new GUI_Button("Exit", ButtonType.standard, new Delegate_ControlEvent(ButtonEvent_Close))
            {
                cEnabled = false,
            };

            Button_Exit.SetAnchorLeft(20, 150);
            Button_Exit.SetAnchorBottom(60, 32);

            gPanel_Teleport.Controls_AddChild(Button_Exit);

            // Public and hidden at first; ShowErrorMessage hides it again.
            MainProgress = new GUI_ProgressBar(string.Empty)
            {
                cVisible = false
            };

            MainProgress.SetAnchorLeftRight(20, 20);
            MainProgress.SetAnchorBottom(20, 16);

            gPanel_Teleport.Controls_AddChild(MainProgress);

            ErrorLabel = new GUI_Label(string.Empty);

            ErrorLabel.SetAnchorLeftRight(10, 10);
            ErrorLabel.SetAnchorBottom(10, 32);

            ErrorLabel.cTextHAlign = UICHorizontalAlign.Centre;

            ErrorLabel.ShowBackground = true;

            ErrorLabel.SetColour(UITileType.Default, Microsoft.Xna.Framework.Color.IndianRed);
            ErrorLabel.SetColour(UITileType.Hover, Microsoft.Xna.Framework.Color.IndianRed);

            gPanel_Teleport.Controls_AddChild(ErrorLabel);
        }
        public override void CalculateRenderArea(bool IncChildren = true)
        {
            base.CalculateRenderArea(IncChildren);

            ScreenArea = new Microsoft.Xna.Framework.Rectangle(cAbsLeft, cAbsTop, cWidth, cHeight);
        }
        /// <summary>
        /// Updates the size and re-centres the panel before the base resize, so the layout uses the
        /// new values.
        /// </summary>
        public override void ScreenResize()
        {
            cWidth = UIGlobals.ScreenWidth;
            cHeight = UIGlobals.ScreenHeight - cTop;

            gPanel_Teleport.cLeft = UIGlobals.ScreenHalfWidth - 200;
            gPanel_Teleport.cTop = UIGlobals.ScreenHalfHeight - 150;

            base.ScreenResize();
        }
        public override void OnWindowClosed()
        {
            Manager.Assets.AssetRelease(astSplash.GetAssetID);
        }
        void ButtonEvent_Close(IUIControl source)
        {
            Program.GameCore.Exit();
        }
        /// <summary>
        /// Draws the splash stretched over the window first, then every control over it, inside one
        /// sprite batch.
        /// </summary>
        public override void Draw()
        {
            UIGlobals.SpriteBatch_Begin(false);

            UIGlobals.SpriteBatchAlpha.Draw(astSplash.GetTexture, ScreenArea, Microsoft.Xna.Framework.Color.White);

            foreach (IUIControl iUIC in win_controls.Values)
            {
                iUIC.Draw();
            }

            UIGlobals.SpriteBatch_End(false);
        }
        /// <summary>
        /// Public entry point for reporting a failure: hides MainProgress, shows the message with
        /// its background, re-enables the menu bar and unlocks Exit as the way out.
        /// </summary>
        public void ShowErrorMessage(string message)
        {
            MainProgress.cVisible = false;

            ErrorLabel.cText = message;
            ErrorLabel.ShowBackground = ErrorLabel.cVisible = true;

            Manager.GUI.WinBar_Top.Enable_MenuBar(true);

            Button_Exit.cEnabled = true;
        }
    }
}
