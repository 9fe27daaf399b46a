using System;
using System.Diagnostics;
using System.IO;

using Galaxy.Common.Utils;
using Galaxy.Common.Assets;

using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Update;
using Galaxy.Viewer.Utils;

namespace Galaxy.Viewer.GUI
{
    internal class Screen_Login : UIWindow, IScreen
    {
        internal static string form_name = "frmLogin";

        /// <summary>
        /// Absolute rectangle the splash texture is stretched over; CalculateRenderArea rebuilds
        /// it.
        /// </summary>
        Microsoft.Xna.Framework.Rectangle ScreenArea;
        Microsoft.Xna.Framework.Rectangle TitlePos;

        GUI_Panel gPanel_Login;
        GUI_Panel gPanel_Update;

        /// <summary>
        /// Fetched in the constructor and released in OnWindowClosed, so each fetch is paired with
        /// one release.
        /// </summary>
        readonly Asset_Texture astSplash;
        readonly Asset_Texture astSplashTitle;

        GUI_TextBox TBox_AvatarName;
        GUI_TextBox TBox_AvatarPass;
        GUI_TextMulti TBox_Updates;

        GUI_Button Button_Login;
        GUI_Button Button_Exit;
        GUI_Button Button_Update;
        GUI_Button Button_Restart;

        GUI_ProgressBar ProgressUpdate;

        public GUI_ProgressBar MainProgress { get; private set; }
        GUI_Label ErrorLabel;

        /// <summary>
        /// A new instance is created on each OnWindowOpen; its events drive the status text, the
        /// progress bar and the button state.
        /// </summary>
        UpdateManager Updater;
        /// <summary>
        /// Taken when an update starts and handed back in UpdateComplete to remove the wait cursor.
        /// </summary>
        internal Guid WaitToken_AppUpdate;

        internal Screen_Login() : base(false)
        {
            cName = form_name;
            cText = "Galaxy Login";

            cLeft = 0;
            // The window starts two theme tiles down, and its height subtracts that offset so it
            // fills the rest of the screen; with a 16-pixel tile and a 1080-pixel screen, cTop is
            // 32 and cHeight is 1048.
            cTop = UIGlobals.UITheme.ClipManager.tile_size * 2;
            cWidth = UIGlobals.ScreenWidth;
            cHeight = (UIGlobals.ScreenHeight) - cTop;

            WinZType = GUI_WinZType.win_general;

            string StrVersion = "Version Alpha " + BaseUtils.Version.Major.ToString() + "." + BaseUtils.Version.Minor.ToString();
            // The build number is zero-padded to three digits, so build 7 shows as Build 007.
            string StrBuild = "Build " + BaseUtils.Version.Build.ToString("000");

            GUI_Label LabelVersion = new GUI_Label(StrVersion);
            GUI_Label LabelBuild = new GUI_Label(StrBuild);

            LabelVersion.cTextHAlign = UICHorizontalAlign.Right;
            LabelBuild.cTextHAlign = UICHorizontalAlign.Right;

            LabelBuild.SetTextColour(UITileType.Default, Microsoft.Xna.Framework.Color.DimGray);
            LabelBuild.SetTextColour(UITileType.Hover, Microsoft.Xna.Framework.Color.DimGray);
            
            // Both labels sit 40 pixels from the right edge and are 200 wide; bottom offsets of 60
            // and 40 stack the version label 20 pixels above the build label.
            LabelVersion.SetAnchorRight(40, 200);
            LabelVersion.SetAnchorBottom(60, 20);

            LabelBuild.SetAnchorRight(40, 200);
            LabelBuild.SetAnchorBottom(40, 20);

            Controls_AddChild(LabelVersion);
            Controls_AddChild(LabelBuild);

            GUI_Label LabelCopy = new GUI_Label("Copyright " + BaseUtils.CopyrightYear.ToString() + " Brilaro Ltd");

            LabelCopy.SetAnchorLeft(40, 200);
            LabelCopy.SetAnchorBottom(40, 20);

            Controls_AddChild(LabelCopy);

            Create_LoginPanel();
            Create_UpdatePanel();

            astSplash = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_gui_splash, Assets.Manager_Assets.PathData);
            astSplashTitle = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_gui_splash_title, Assets.Manager_Assets.PathData);

            // Layout and tiles are computed once every child has been added, so the panels and
            // labels get their absolute positions and render tiles.
            CalculateRenderArea(true);
            RenderTiles_Generate();

            // Switched off after tile generation so the still-empty label shows no red background;
            // each error path turns it back on.
            ErrorLabel.ShowBackground = false;
        }
        /// <summary>
        /// Builds the login panel. The textboxes, Login and Exit stay disabled until
        /// UpdateCheckComplete, and Update stays hidden until a check finds updates.
        /// </summary>
        void Create_LoginPanel()
        {
            gPanel_Login = new GUI_Panel(string.Empty, true, -1);

            // The 400 by 250 panel is offset 200 left and 150 up from the screen centre; on a 1920
            // by 1080 screen it spans x 760 to 1160 and y 390 to 640.
            gPanel_Login.SetAnchorDefault(UIGlobals.ScreenHalfWidth - 200, UIGlobals.ScreenHalfHeight - 150, 400, 250);

            Controls_AddChild(gPanel_Login);

            Button_Exit = new GUI_Button("Exit", ButtonType.standard, new Delegate_ControlEvent(ButtonEvent_Close));
            Button_Login = new GUI_Button("Login", ButtonType.standard, new Delegate_ControlEvent(ButtonEvent_Login));
            Button_Update = new GUI_Button("Update", ButtonType.standard, new Delegate_ControlEvent(ButtonEvent_Update))
            {
                cVisible = false
            };

            Button_Exit.SetAnchorLeft(20, 150);
            Button_Login.SetAnchorRight(20, 150);
            // Update shares Login's anchors, so showing one and hiding the other swaps them in the
            // same spot.
            Button_Update.SetAnchorRight(20, 150);

            Button_Exit.SetAnchorBottom(70, 32);
            Button_Login.SetAnchorBottom(70, 32);
            Button_Update.SetAnchorBottom(70, 32);

            Button_Update.SetColour(UITileType.Default, Microsoft.Xna.Framework.Color.LightGreen);
            Button_Update.SetColour(UITileType.Hover, Microsoft.Xna.Framework.Color.LightGreen);

            gPanel_Login.Controls_AddChild(Button_Login);
            gPanel_Login.Controls_AddChild(Button_Exit);
            gPanel_Login.Controls_AddChild(Button_Update);

            // Public and hidden at first; ShowErrorMessage hides it again.
            MainProgress = new GUI_ProgressBar(string.Empty)
            {
                cVisible = false
            };

            MainProgress.SetAnchorLeftRight(20, 20);
            MainProgress.SetAnchorBottom(30, 16);

            gPanel_Login.Controls_AddChild(MainProgress);

            ErrorLabel = new GUI_Label(string.Empty);

            ErrorLabel.SetAnchorLeftRight(15, 15);
            ErrorLabel.SetAnchorBottom(15, 50);

            ErrorLabel.cTextHAlign = UICHorizontalAlign.Centre;
            ErrorLabel.cTextVAlign = UICVerticalAlign.Middle;

            ErrorLabel.ShowBackground = true;
            ErrorLabel.cEnableTextWrap = true;

            ErrorLabel.SetColour(UITileType.Default, Microsoft.Xna.Framework.Color.IndianRed);
            ErrorLabel.SetColour(UITileType.Hover, Microsoft.Xna.Framework.Color.IndianRed);


            gPanel_Login.Controls_AddChild(ErrorLabel);

            // Name and password are prefilled from the Login section of the debug settings and are
            // empty when absent.
            string StrName = Manager.Settings.DebugConfig.GetString("Login", "Name", string.Empty);
            string StrPass = Manager.Settings.DebugConfig.GetString("Login", "Pass", string.Empty);

            TBox_AvatarName = new GUI_TextBox(StrName);
            TBox_AvatarPass = new GUI_TextBox(StrPass);

            TBox_AvatarName.SetAnchorLeftRight(120, 30);
            TBox_AvatarPass.SetAnchorLeftRight(120, 30);

            TBox_AvatarName.SetAnchorTop(50, 32);
            TBox_AvatarPass.SetAnchorTop(90, 32);

            // Done after initial values are set to ensure no accidnetal login attempts.
            TBox_AvatarName.Event_OnReturn += OnTextboxReturn;
            TBox_AvatarPass.Event_OnReturn += OnTextboxReturn;

            GUI_Label tName = TBox_AvatarName.GenerateLabel("User Name");
            GUI_Label tPass = TBox_AvatarPass.GenerateLabel("Password");

            gPanel_Login.Controls_AddChild(tName);
            gPanel_Login.Controls_AddChild(tPass);

            gPanel_Login.Controls_AddChild(TBox_AvatarName);
            gPanel_Login.Controls_AddChild(TBox_AvatarPass);

            // Input stays locked until the update check finishes, and UpdateCheckComplete unlocks
            // it.
            Button_Login.cEnabled = Button_Exit.cEnabled = false;
            TBox_AvatarName.cEnabled = TBox_AvatarPass.cEnabled = false;

            // Tab order runs from name to password.
            TBox_AvatarName.TabIndex = 1;
            TBox_AvatarPass.TabIndex = 2;
        }
        /// <summary>
        /// Builds the update panel at the same position and size as the login panel, hidden until
        /// ButtonEvent_Update swaps them. The progress bar starts at 0 of 100, and Restart stays
        /// hidden until UpdateComplete.
        /// </summary>
        void Create_UpdatePanel()
        {
            gPanel_Update = new GUI_Panel(string.Empty, true, -1);

            gPanel_Update.SetAnchorDefault(UIGlobals.ScreenHalfWidth - 200, UIGlobals.ScreenHalfHeight - 150, 400, 250);

            Controls_AddChild(gPanel_Update);

            gPanel_Update.cVisible = false;

            ProgressUpdate = new GUI_ProgressBar(string.Empty);

            ProgressUpdate.SetAnchorLeftRight(20, 20);
            ProgressUpdate.SetAnchorBottom(20, 16);

            ProgressUpdate.SetProgressMax(100f);
            ProgressUpdate.SetProgress(0f, false);

            gPanel_Update.Controls_AddChild(ProgressUpdate);

            TBox_Updates = new GUI_TextMulti(true, 0);

            TBox_Updates.SetAnchorTop(10, 180);

            TBox_Updates.SetAnchorLeftRight(20, 20);

            gPanel_Update.Controls_AddChild(TBox_Updates);

            Button_Restart = new GUI_Button("Restart", ButtonType.standard, new Delegate_ControlEvent(Button_UpdateRestart));
            
            // Centres the button in the panel; with a 400-wide panel, the 150-wide button starts
            // at 125.
            Button_Restart.SetAnchorLeft((gPanel_Update.cWidth / 2) - 75, 150);
            Button_Restart.SetAnchorBottom(10, 32);

            Button_Restart.cVisible = false;

            gPanel_Update.Controls_AddChild(Button_Restart);
        }
        /// <summary>
        /// Recomputes the splash and title rectangles after the base layout, since both depend on
        /// the window's absolute position and width.
        /// </summary>
        public override void CalculateRenderArea(bool IncChildren = true)
        {
            base.CalculateRenderArea(IncChildren);

            ScreenArea = new Microsoft.Xna.Framework.Rectangle(cAbsLeft, cAbsTop, cWidth, cHeight);
            // The 780-wide title is centred on the window width, 200 pixels down; a 1920-wide
            // window puts it at x 570.
            TitlePos = new Microsoft.Xna.Framework.Rectangle((cWidth / 2) - 390, 200, 780, 100);
        }
        /// <summary>
        /// Re-reads the screen size and re-centres the login panel before the base resize runs, so
        /// the base layout works from the new values.
        /// </summary>
        public override void ScreenResize()
        {
            cWidth = UIGlobals.ScreenWidth;
            cHeight = UIGlobals.ScreenHeight - cTop;

            gPanel_Login.cLeft = UIGlobals.ScreenHalfWidth - 200;
            gPanel_Login.cTop = UIGlobals.ScreenHalfHeight - 150;

            base.ScreenResize();
        }
        public override void OnWindowOpen()
        {
            // The updater is rooted at the assembly path, and its server address is read from the
            // AutoUpdate settings with a fallback default.
            Updater = new UpdateManager(BaseUtils.AssemblyPath, Manager.Settings.DebugConfig.GetString("AutoUpdate", "ServerURL", "http://updates.example/galaxy/updates/"));
            // Handlers are attached before any check starts, so no message, progress or completion
            // event is missed.
            Updater.OnEventMessage += AddUpdateStatusText;
            Updater.OnEventProgress += UpdateProgress;
            Updater.OnEventCheckComplete += UpdateCheckComplete;
            Updater.OnEventComplete += UpdateComplete;

            // With SkipChecks set, no check runs and UpdateCheckComplete is called directly, so
            // the buttons are unlocked through its usual branches.
            if (Manager.Settings.DebugConfig.GetBool("AutoUpdate", "SkipChecks", false))
            {
                UpdateCheckComplete();
            }
            else
            {
                // An existing updates folder means an earlier update left files behind.
                if (Directory.Exists(Updater.Path_Updates))
                {
                    if (File.Exists(Updater.UpdateRestartScriptPath))
                    {
                        // The restart script is launched and the game exits; the return keeps an
                        // update check from starting.
                        Process.Start(Updater.UpdateRestartScriptPath);
                        Program.GameCore.Exit();
                        return;
                    }
                    else // Pending updates are discarded when the restart script is missing.
                    {
                        // The delete is recursive, so the fresh check starts with no leftover
                        // files.
                        Directory.Delete(Updater.Path_Updates, true);
                        Updater.Check_Start();
                    }
                }
                else
                {
                    Updater.Check_Start();
                }
            }
        }
        public override void OnWindowClosed()
        {
            Manager.Assets.AssetRelease(astSplash.GetAssetID);
            Manager.Assets.AssetRelease(astSplashTitle.GetAssetID);
        }
        /// <summary>
        /// Locks input first, so a second click or Return cannot start another attempt; each
        /// validation failure unlocks it through ShowErrorMessage.
        /// </summary>
        void ButtonEvent_Login(IUIControl source)
        {
            ControlEnabler(false);

            // Names shorter than two characters are rejected, so "A" fails and "Al" passes.
            if (TBox_AvatarName.cText.Length < 2)
            {
                ShowErrorMessage("Please enter a valid avatar name");
                return;
            }

            // The password rule check supplies its own failure text, which is shown as is.
            if (!CommonUtils.PasswordRuleTest(TBox_AvatarPass.cText, out string ruleFail))
            {
                ShowErrorMessage(ruleFail);
                return;
            }

            ErrorLabel.cVisible = false;
            ErrorLabel.cText = string.Empty;

            // After both checks pass, the gatekeeper gets this screen and both values; input stays
            // locked here, and this screen re-enables it through ShowErrorMessage.
            Manager.Gatekeeper.Universe_Login(this, TBox_AvatarName.cText, TBox_AvatarPass.cText);
        }
        void ButtonEvent_Close(IUIControl source)
        {
            // The updater log is closed before the game exits.
            Updater.Log_Close();
            Program.GameCore.Exit();
        }
        void ButtonEvent_Update(IUIControl source)
        {
            // The token is kept so UpdateComplete can remove the wait cursor.
            WaitToken_AppUpdate = Manager.GUI.Cursors.AddWaitCursorToken();

            AddUpdateStatusText("Checking updates...", false);

            // Hide the login frame and show the update frame.
            gPanel_Login.cVisible = false;
            gPanel_Update.cVisible = true;

            // Progress, messages and completion arrive through the handlers attached in
            // OnWindowOpen.
            Updater.Update_Start();
        }
        void Button_UpdateRestart(IUIControl source)
        {
            // Uses the same exit path as a pending update found on open: run the restart script,
            // then exit.
            Process.Start(Updater.UpdateRestartScriptPath);
            Program.GameCore.Exit();
        }
        void OnTextboxReturn(IUIControl source)
        {
            // Return in either box logs in only when both boxes are non-empty; ButtonEvent_Login
            // still applies its own checks.
            if ((TBox_AvatarName.cText != string.Empty) && (TBox_AvatarPass.cText != string.Empty)) { ButtonEvent_Login(source); }
        }
        // Logic to determine what action the Login Panel button is to perform once update check is complete.
        // Either login (0 updates) or update (+x updates), showing the error message if the check failed.
        void UpdateCheckComplete()
        {
            // A non-empty error message takes precedence over the update count; login and exit are
            // unlocked so play can continue after a failed check.
            if(Updater.Update_ErrorMsg != string.Empty)
            {
                ErrorLabel.ShowBackground = true;
                ErrorLabel.cText = Updater.Update_ErrorMsg;
                ErrorLabel.SetColour(UITileType.Default, Microsoft.Xna.Framework.Color.IndianRed);
                ErrorLabel.SetColour(UITileType.Hover, Microsoft.Xna.Framework.Color.IndianRed);
                Button_Login.cEnabled = Button_Exit.cEnabled = true;
                TBox_AvatarName.cEnabled = TBox_AvatarPass.cEnabled = true;
                Updater.Log_Close();
            }
            else if (Updater.Update_Count > 0)
            {
                // Updates were found: the label turns gold with black text, Login gives way to
                // Update, and only Exit is enabled, so the textboxes stay locked.
                ErrorLabel.ShowBackground = true;
                ErrorLabel.cText = Updater.Update_Count.ToString() + " updates are available";
                ErrorLabel.SetColour(UITileType.Default, Microsoft.Xna.Framework.Color.Gold);
                ErrorLabel.SetColour(UITileType.Hover, Microsoft.Xna.Framework.Color.Gold);

                ErrorLabel.SetTextColour(UITileType.Default, Microsoft.Xna.Framework.Color.Black);
                ErrorLabel.SetTextColour(UITileType.Hover, Microsoft.Xna.Framework.Color.Black);

                Button_Login.cVisible = false;
                Button_Update.cVisible = true;
                Button_Exit.cEnabled = true;
            }
            else
            {
                // No updates and no error: the log is closed, the label is emptied and all input
                // is unlocked.
                Updater.Log_Close();
                ErrorLabel.cText = string.Empty;
                Button_Login.cEnabled = Button_Exit.cEnabled = true;
                TBox_AvatarName.cEnabled = TBox_AvatarPass.cEnabled = true;
            }
        }
        /// <summary>
        /// The maximum is reset on every event, so the updater can change the total between
        /// reports.
        /// </summary>
        void UpdateProgress(int ProgMax, int ProgValue)
        {
            ProgressUpdate.SetProgressMax(ProgMax);
            ProgressUpdate.SetProgress(ProgValue, false);
        }
        void UpdateComplete()
        {
            Updater.Log_Close();

            // The completion line goes through the task queue like the other status lines.
            MTB_Line mtb = GUI_TextMulti.CreateTextLine(string.Empty, "Update Complete", true, Microsoft.Xna.Framework.Color.PaleGreen);
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(TBox_Updates.Data_AddLine, mtb));

            // Removes the wait cursor taken in ButtonEvent_Update.
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken_AppUpdate);

            // The progress bar gives way to Restart, the only way forward from the update panel.
            ProgressUpdate.cVisible = false;
            Button_Restart.cVisible = true;
        }
        /// <summary>
        /// Draws in layers within one sprite batch: the splash over the whole window, the title
        /// over it, then every control on top.
        /// </summary>
        public override void Draw()
        {
            UIGlobals.SpriteBatch_Begin(false);

            UIGlobals.SpriteBatchAlpha.Draw(astSplash.GetTexture, ScreenArea, Microsoft.Xna.Framework.Color.White);
            UIGlobals.SpriteBatchAlpha.Draw(astSplashTitle.GetTexture, TitlePos, Microsoft.Xna.Framework.Color.White);

            foreach (IUIControl iUIC in win_controls.Values)
            {
                iUIC.Draw();
            }

            UIGlobals.SpriteBatch_End(false);
        }
        /// <summary>
        /// Toggles Login, both textboxes and the top menu bar together; Exit is not touched.
        /// </summary>
        private void ControlEnabler(bool enabled)
        {
            Button_Login.cEnabled = enabled;
            TBox_AvatarName.cEnabled = enabled;
            TBox_AvatarPass.cEnabled = enabled;

            Manager.GUI.WinBar_Top.Enable_MenuBar(enabled);
        }
        /// <summary>
        /// Public so code outside this screen can report a failure; it hides MainProgress, shows
        /// the message with its background and unlocks input.
        /// </summary>
        public void ShowErrorMessage(string message)
        {
            MainProgress.cVisible = false;

            ErrorLabel.cText = message;
            ErrorLabel.ShowBackground = ErrorLabel.cVisible = true;

            ControlEnabler(true);
        }
        /// <summary>
        /// Serves as the updater's message handler and is also called directly; dimmed lines are
        /// grey, others white, and each line is added through the task queue.
        /// </summary>
        private void AddUpdateStatusText(string message, bool DimColor)
        {
            MTB_Line mtb = GUI_TextMulti.CreateTextLine(string.Empty, message, false, DimColor ? Microsoft.Xna.Framework.Color.Gray : Microsoft.Xna.Framework.Color.White);
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(TBox_Updates.Data_AddLine, mtb));
        }
    }
}
