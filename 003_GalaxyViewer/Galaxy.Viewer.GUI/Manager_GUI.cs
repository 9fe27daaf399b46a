/*
 * Owns the viewer's window list and routes per-frame updates, mouse and keyboard input, and
 * drawing to it. The constructor builds the theme, event manager, key map and a clipboard and
 * screen object chosen by operating system from DebugConfig, then subscribes to the frame update
 * and draw events. LoadContent fills the theme's fonts and texture, and ContentLoaded opens the
 * login screen, both bars and the standard forms. Form_Open and Form_Close only queue work; the
 * loop update thread then adds or removes the window, reorders z-order and recomputes ModalLock.
 * Input goes to context menus first, then expanded combo menus, then windows, and drawing puts
 * windows beneath hover labels, combo lists, context menus and finally the cursor.
 */
namespace Galaxy.Viewer.GUI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Galaxy.Common.Assets;
    using Galaxy.Common.Network;
    using Galaxy.Common.Utils;
    using Galaxy.Viewer.Assets;
    using Galaxy.Viewer.Chat;
    using Galaxy.Viewer.Friends;
    using Galaxy.Viewer.GUI.Controls;
    using Galaxy.Viewer.GUI.Theme;
    using Galaxy.Viewer.Inventory;
    using Galaxy.Viewer.Search;
    using Galaxy.Viewer.Cameras;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System.Globalization;

    // ****************************************************************************
    // Class Manager_GUI : GUI manager
    // ****************************************************************************
    internal class Manager_GUI : ManagerBase
    {
        /// <summary>
        /// True while any win_modal or win_msg window is open; Input_Click then passes clicks only
        /// to modal, message and pop-note windows.
        /// </summary>
        internal bool ModalLock;
        internal Controller_Cursor Cursors;
        internal Controller_PopNotes PopNotes;

        /// <summary>
        /// Open windows; WinZOrder 0 marks the front one, and the list is re-sorted whenever a
        /// window is brought forward.
        /// </summary>
        private readonly List<UIWindow> GUI_Windows;
        private readonly List<GUI_ContextMenu> GUI_ContextMenus;
        /// <summary>
        /// Each add uses a new Guid key, so the same combo added twice is stored twice; entries go
        /// when their parent window is removed.
        /// </summary>
        private readonly Dictionary<Guid, GUI_ComboSelect> GUI_ComboMenus;
        private readonly Dictionary<Guid, GUI_Label> GUI_HoverLabels;

        internal UIWindow GUI_DisConScreen;
        /// <summary>
        /// Screen-sized window at 0,0 used as parent for context menus; its size is set in
        /// UpdateScreenSize.
        /// </summary>
        private readonly UIWindow DummyWindow;

        /// <summary>
        /// Window that receives keyboard input; null means key presses go nowhere.
        /// </summary>
        private UIWindow WinInputFocus;

        internal Bar_Top WinBar_Top;
        private Bar_Bottom WinBar_Bottom;
        private Form_Chat FrmChat;

        internal GraphicsDevice GraphicsDevice { get; }

        internal bool HasInputFocus => WinInputFocus != null;

        /**********************************************************************/
        // CONSTRUCTION METHODS
        /**********************************************************************/
        internal Manager_GUI(GraphicsDevice mGDevice) : base()
        {
            UIGlobals.UITheme = new GUI_Theme("default");
            UIGlobals.EventManager = new UIEventManager();

            // Screen settings fall back to defaults when absent, e.g. 1280x800 with a 40 px bottom
            // taskbar.
            int intScreenWidth = DebugConfig.GetInteger("General", "ScreenWidth", 1280);
            int intScreenHeight = DebugConfig.GetInteger("General", "ScreenHeight", 800);
            int intScreenTaskBarHeight = DebugConfig.GetInteger("General", "TaskBarHeight_Bottom", 40);
            int intScreenTaskBarWidth = DebugConfig.GetInteger("General", "TaskBarWidth_Left", 0);
            int intScreenX = DebugConfig.GetInteger("General", "ScreenX", 0);
            int intScreenY = DebugConfig.GetInteger("General", "ScreenY", 0);

            // Key mapping defaults to the current culture's name, e.g. "en-US".
            UIGlobals.KeyMap = new KeyMapper(DebugConfig.GetString("General", "KeyMapping", CultureInfo.CurrentCulture.Name));

            // An unrecognised operating system throws, so the manager cannot be constructed there.
            switch (CommonUtils.OperatingSystem)
            {
                case Enum_OperatingSystem.Windows:
                    UIGlobals.Clipboard = new Clipboard_Win();
                    UIGlobals.Screen = new Screen_Win(intScreenWidth, intScreenHeight, intScreenTaskBarHeight, intScreenTaskBarWidth);
                    break;

                case Enum_OperatingSystem.Linux:
                    UIGlobals.Clipboard = new Clipboard_Linux();
                    UIGlobals.Screen = new Screen_Linux(intScreenWidth, intScreenHeight, intScreenTaskBarHeight, intScreenTaskBarWidth);
                    break;

                case Enum_OperatingSystem.MacOSX:
                    UIGlobals.Clipboard = new Clipboard_MacOSX();
                    UIGlobals.Screen = new Screen_MacOSX(intScreenWidth, intScreenHeight, intScreenTaskBarHeight, intScreenTaskBarWidth);
                    break;

                default:
                    throw new Exception("Operating system was not recognised");
            }

            UIGlobals.Screen.SetStartPosition(intScreenX, intScreenY);

            GraphicsDevice = mGDevice;

            GUI_Windows = new List<UIWindow>();
            GUI_ContextMenus = new List<GUI_ContextMenu>();
            GUI_ComboMenus = new Dictionary<Guid, GUI_ComboSelect>();
            GUI_HoverLabels = new Dictionary<Guid, GUI_Label>();

            // Form management events
            UIGlobals.EventManager.Event_FormBringToFront = Form_BringToFront;
            UIGlobals.EventManager.Event_SetInputFocus = Form_SetInputFocus;

            DummyWindow = new UIWindow(false);
            DummyWindow.cLeft = 0;
            DummyWindow.cTop = 0;

            /** This is the guts of the renderer */
            UIGlobals.SpriteBatchAlpha = new SpriteBatch(GraphicsDevice);
            UIGlobals.SpriteBatchText = new SpriteBatch(GraphicsDevice);

            Cursors = new Controller_Cursor();
            PopNotes = new Controller_PopNotes();

            // PreserveContents keeps render target contents when targets are switched, so windows'
            // cached renders are not cleared.
            GraphicsDevice.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;

            Program.GameCore.ScreenMode = Enum_ScreenMode.LoginScreen;

            // One frame update plus three draw callbacks: screen pass, world pass and a
            // render-target pass.
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.Frame, Enum_UpdateEventSort.GUI, Enum_LoopEventTarget.All, LoopUpdate_Frame);
            Manager.TaskEvents.SubscribeDraw(Enum_MasterDrawSort.GUI, Enum_LoopEventTarget.Screen, false, Draw_Screen);
            Manager.TaskEvents.SubscribeDraw(Enum_MasterDrawSort.GUI, Enum_LoopEventTarget.World, false, Draw_World);
            Manager.TaskEvents.SubscribeDraw(Enum_MasterDrawSort.RenderTarget, Enum_LoopEventTarget.All, false, DrawRenderTargets);
        }

        /// <inheritdoc />
        internal override void Initialize()
        {
            // Key-up events from the input manager go to the focused window through
            // Input_Keyboard.
            Manager.Input.Event_OnKeyUp += Input_Keyboard;
        }

        /// <inheritdoc />
        internal override void LoadContent()
        {
            // The theme fonts and texture are filled here, after construction; pop-note icons draw
            // from Texture_GUI.
            UIGlobals.UITheme.Font_Regular = Manager.Assets.GetAsset<Asset_Font>(Manager.Assets.GetDefaultID.fnt_default_regular, Manager_Assets.PathData);
            UIGlobals.UITheme.Font_Bold = Manager.Assets.GetAsset<Asset_Font>(Manager.Assets.GetDefaultID.fnt_default_bold, Manager_Assets.PathData);
            UIGlobals.UITheme.Font_Small = Manager.Assets.GetAsset<Asset_Font>(Manager.Assets.GetDefaultID.fnt_default_small, Manager_Assets.PathData);
            UIGlobals.UITheme.Texture_GUI = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_gui_default, Manager_Assets.PathData);
            Manager.Developer.GUIThemeLoaded();
        }

        /// <inheritdoc />
        internal override void ContentLoaded()
        {
            // Create the GUI windows
            var frmLogin = new Screen_Login();
            // Each Form_Open only queues an add; when each add runs it brings its window to the
            // front and gives it focus.
            WinBar_Top = new Bar_Top();
            Form_Open(frmLogin);
            Form_Open(WinBar_Top);

            WinBar_Bottom = new Bar_Bottom();
            FrmChat = new Form_Chat();
            Form_Inventory frmInventory = new Form_Inventory();
            Form_Contacts frmFriends = new Form_Contacts();
            Form_Search frmSearch = new Form_Search();
            Form_Camera frmCameras = new Form_Camera();

            Form_Open(WinBar_Bottom);
            Form_Open(FrmChat);
            Form_Open(frmInventory);
            Form_Open(frmFriends);
            Form_Open(frmSearch);
            Form_Open(frmCameras);
            // The camera manager is given this form instance to work with.
            Manager.Cameras.SetCameraForm(frmCameras);
        }

        /// <summary>
        /// Switches to the in-world layout: enables world presets, shows the bottom bar and chat,
        /// closes the gatekeeper's current screen and clears keyboard focus.
        /// </summary>
        internal void ShowDefaultWindows(BaseTaskEventArgs e)
        {
            WinBar_Top.Enable_StartWorldPresets();
            WinBar_Bottom.cVisible = true;
            FrmChat.cVisible = true;

            Form_Close(Manager.Gatekeeper.CurrentScreen as UIWindow);
            Form_SetInputFocus(null);
        }

        /**********************************************************************/
        // CALLBACKS : Loop updated Thread
        /**********************************************************************/
        private void LoopUpdate_TaskAddWindow(BaseTaskEventArgs e)
        {
            UIWindow mRef = e.PassObject as UIWindow;

            GUI_Windows.Add(mRef);
            // -1 guarantees WinZOrder is not 0, so Form_BringToFront always shifts the other
            // windows back and re-sorts; the increment brings this one to 0.
            mRef.WinZOrder = -1;
            Form_BringToFront(mRef);

            // Recomputed after each add because the new window may be modal or a message.
            ModalLock = Update_ModalLock();

            // OnWindowOpen runs only after the window is in the list and has focus.
            mRef.OnWindowOpen();
        }

        private void LoopUpdate_TaskRemoveWindow(BaseTaskEventArgs e)
        {
            UIWindow mRef = e.PassObject as UIWindow;

            if (GUI_Windows.Contains(mRef))
            { GUI_Windows.Remove(mRef); }

            // OnWindowClosed runs even if the window was not in the list.
            mRef.OnWindowClosed();

            // Keys are copied with ToArray so entries can be removed while looping.
            foreach (Guid mKey in GUI_ComboMenus.Keys.ToArray())
            {
                if (GUI_ComboMenus[mKey].cParentWindow == mRef)
                { GUI_ComboMenus.Remove(mKey); }
            }

            foreach (Guid mKey in GUI_HoverLabels.Keys.ToArray())
            {
                if (GUI_HoverLabels[mKey].cParentWindow == mRef)
                { GUI_HoverLabels.Remove(mKey); }
            }

            UIWindow mNew = null;

            // The first visible window with WinZOrder 1 is brought forward; e.g. closing the front
            // window leaves others at 1 and 2, which become 0 and 3. If none qualifies, focus is
            // left unchanged.
            foreach (UIWindow tmpWin in GUI_Windows)
            {
                if (tmpWin.WinZOrder == 1 && tmpWin.cVisible)
                {
                    mNew = tmpWin;
                    break;
                }
            }

            if (mNew != null)
            { Form_BringToFront(mNew); }

            // Recomputed so closing the last modal or message window frees input to all windows.
            ModalLock = Update_ModalLock();
        }

        private void LoopUpdate_Frame(GameTime gameTime)
        {
            // Context menus update before windows each frame; the cursor spin gets elapsed
            // milliseconds.
            foreach (GUI_ContextMenu tmpMenu in GUI_ContextMenus)
            { tmpMenu.Update(gameTime); }

            foreach (UIWindow tmpObj in GUI_Windows)
            { tmpObj.Update(gameTime); }

            // Updates the cursor spin rate            
            Cursors.UpdateCursor_Spin(Convert.ToSingle(gameTime.ElapsedGameTime.TotalMilliseconds));
        }

        /**********************************************************************/
        // METHODS : GENERAL
        /**********************************************************************/
        internal void UpdateScreenSize(int intWidth, int intHeight)
        {
            UIGlobals.ScreenWidth = intWidth;
            UIGlobals.ScreenHeight = intHeight;
            // Integer halves round down, e.g. a width of 1281 gives 640.
            UIGlobals.ScreenHalfWidth = intWidth / 2;
            UIGlobals.ScreenHalfHeight = intHeight / 2;

            // The usable band leaves two theme tiles at top and bottom; e.g. tile size 16 on an
            // 800 px screen gives 32 and 768. Pop notes stack from scr_y_min.
            UIGlobals.scr_y_min = UIGlobals.UITheme.ClipManager.tile_size * 2;
            UIGlobals.scr_y_max = intHeight - (UIGlobals.UITheme.ClipManager.tile_size * 2);

            DummyWindow.cWidth = intWidth;
            DummyWindow.cHeight = intHeight;

            // Every open window re-lays itself out against the new size.
            foreach (UIWindow mWindow in GUI_Windows)
            { mWindow.ScreenResize(); }
        }

        /**********************************************************************/
        // METHODS : EVENTS
        /**********************************************************************/
        internal void Input_Hover(Point MousePos)
        {
            // First set hover to false
            UIGlobals.HoverTaken = false;

            // Lists are walked in reverse order and every item is tested even after one reports
            // hover; HoverTaken ends true if any did.
            foreach (GUI_ContextMenu tmpMenu in GUI_ContextMenus.Reverse<GUI_ContextMenu>())
            {
                if (tmpMenu.InputTest_Hover(MousePos))
                { UIGlobals.HoverTaken = true; }
            }

            foreach (UIWindow tmpObj in GUI_Windows.Reverse<UIWindow>())
            {
                if (tmpObj.InputTest_Hover(MousePos))
                { UIGlobals.HoverTaken = true; }
            }
        }

        internal bool Input_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            bool clickTaken = false;

            foreach (GUI_ContextMenu tmpMenu in GUI_ContextMenus)
            {
                // Only a context menu with hovered children can take the click, and the first that
                // does ends the search.
                if (tmpMenu.cHoverChildCount > 0 && tmpMenu.InputTest_Click(MousePos, ButtonLeft, ButtonUp))
                {
                    clickTaken = true;
                    break;
                }
            }

            if (!clickTaken)
            {
                // Combo box menus are rendered outside the main window bounds, so need to scan them separately
                // for ones that have exppanded as they can only be one open a time
                foreach (GUI_ComboSelect tmpMenu in GUI_ComboMenus.Values)
                {
                    if (tmpMenu.cHoverChildCount > 0 && tmpMenu.ExternalClickTest(MousePos, ButtonLeft, ButtonUp))
                    {
                        clickTaken = true;
                        break;
                    }
                }
            }

            if (!clickTaken)
            {
                foreach (UIWindow tmpObj in GUI_Windows)
                {
                    // Under ModalLock, ordinary windows are skipped entirely; only modal, message
                    // and pop-note windows get the click.
                    if (ModalLock)
                    {
                        if (tmpObj.WinZType == GUI_WinZType.win_modal || tmpObj.WinZType == GUI_WinZType.win_msg || tmpObj.WinZType == GUI_WinZType.win_pop_note)
                        {
                            if (tmpObj.InputTest_Click(MousePos, ButtonLeft, ButtonUp))
                            {
                                clickTaken = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (tmpObj.InputTest_Click(MousePos, ButtonLeft, ButtonUp))
                        {
                            clickTaken = true;
                            break;
                        }
                    }
                }
            }

            // Runs whether or not anything took the click; the return value tells the caller
            // whether the GUI consumed it.
            UIGlobals.EventManager.TriggerFinalClickEvents(MousePos);
            return clickTaken;
        }

        internal void Input_Keyboard(Keys KeyValue, Enum_CharType enKeyType)
        {
            // Only the focused window sees keys; with no focus they are dropped.
            WinInputFocus?.Input_Keyboard(KeyValue, enKeyType);
        }

        internal void Input_Drag(Point MousePos)
        {
            foreach (UIWindow tmpObj in GUI_Windows)
            {
                // The first window that accepts the drag ends the scan.
                if (tmpObj.InputTest_Drag(MousePos))
                { return; }
            }
        }

        /**********************************************************************/
        // METHODS : DRAWING
        /**********************************************************************/
        private void Draw_Screen()
        {
            // The disconnect screen is drawn beneath the windows only in Disconnected mode; the
            // rest of the pass matches the world pass.
            if (Program.GameCore.ScreenMode == Enum_ScreenMode.Disconnected)
            { GUI_DisConScreen.Draw(); }

            Draw_World();
        }

        private void Draw_World()
        {
            // Windows draw first, then overlays in one shared batch so they can cross window
            // boundaries.
            foreach (UIWindow tmpObj in GUI_Windows)
            { tmpObj.Draw(); }

            // Render any hover labels
            UIGlobals.SpriteBatch_Begin();

            foreach (KeyValuePair<Guid, GUI_Label> kvp in GUI_HoverLabels)
            { kvp.Value.Draw(); }

            // Render any expanded combo boxes
            // Otherwise they are rendered outside there parent window as a drawback
            //      to them sharing renders, doing it this way allows them to cross the boundaries
            foreach (KeyValuePair<Guid, GUI_ComboSelect> kvp in GUI_ComboMenus)
            { kvp.Value.Draw_External(); }

            Manager.Developer.DrawStats();

            // Render any context menu - also known to gont' outside the bounds
            foreach (GUI_ContextMenu tmpMnu in GUI_ContextMenus)
            { tmpMnu.Draw(); }

            UIGlobals.SpriteBatch_End();

            // Rendered Mouse Cursor inside the renderer.
            UIGlobals.SpriteBatch_Begin(true);
            Cursors.DrawCursor();
            UIGlobals.SpriteBatch_End(true);
        }

        private void DrawRenderTargets()
        {
            // Forces all windows to draw their render targets
            foreach (UIWindow tmpObj in GUI_Windows)
            {
                // Each window gets its own Begin/End pair around its render-target drawing.
                UIGlobals.SpriteBatch_Begin();
                tmpObj.DrawRenderTargets();
                UIGlobals.SpriteBatch_End();
            }
        }

        /**********************************************************************/
        // METHODS : FORM MANAGEMENT
        /**********************************************************************/
        internal void Form_Close(string FormName)
        {
            UIWindow mTemp = Form_GetInstance(FormName);

            if (mTemp != null)
            { Form_Close(mTemp); }
        }

        internal void Form_Close(UIWindow FormRef)
        {
            // Clears the window's own focus field at once; the window is removed only when the
            // queued task runs.
            FormRef.WinInputFocus = null;

            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(LoopUpdate_TaskRemoveWindow, FormRef));
        }

        internal bool Form_Open(UIWindow FormRef)
        {
            // A single-instance window already in the list by name is brought forward instead, and
            // false tells the caller nothing new was opened.
            if (FormRef.WinSingleInstance)
            {
                UIWindow mTemp = Form_GetInstance(FormRef.cName);
                if (mTemp != null)
                {
                    Form_BringToFront(mTemp);
                    return false;
                }
            }

            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(LoopUpdate_TaskAddWindow, FormRef));

            return true;
        }

        /// <summary>
        /// Counts only windows the loop update has already added, matching by cName.
        /// </summary>
        internal bool Form_IsOpen(string FormName)
        {
            foreach (UIWindow mTemp in GUI_Windows)
            {
                if (mTemp.cName == FormName)
                    return true;
            }

            return false;
        }

        private void Form_BringToFront(UIWindow FormRef)
        {
            // Focus is set even when the window is already at the front.
            Form_SetInputFocus(FormRef);

            if (FormRef.WinZOrder != 0)
            {
                // Every window moves back one and the target is set to 0; e.g. z values 0,1,2
                // raising the third give 1,2,0 before the sort.
                foreach (UIWindow tmpObj in GUI_Windows)
                { ++tmpObj.WinZOrder; }

                FormRef.WinZOrder = 0;

                GUI_Windows.Sort();
            }
        }

        /// <summary>
        /// Returns the first window whose cName matches, or null.
        /// </summary>
        internal UIWindow Form_GetInstance(string FormName)
        {
            foreach (UIWindow tmpObj in GUI_Windows)
            {
                if (tmpObj.cName == FormName)
                { return tmpObj; }
            }

            return null;
        }

        internal void Form_SetInputFocus(UIWindow FormRef)
        {
            // Returns early for the same window, so lost and gained focus events fire only on a
            // real change; passing null clears focus.
            if (WinInputFocus == FormRef)
            { return; }

            // Inform the form we loss focus's
            WinInputFocus?.OnWindowLostFocus();

            // Save reference
            WinInputFocus = FormRef;

            // Inform the form we gained focus's
            WinInputFocus?.OnWindowGainedFocus();
        }

        internal void ContextMenu_Add(GUI_ContextMenu mnuContext)
        {
            // Calls from other threads are re-queued onto the loop thread through the
            // BaseTaskEventArgs overload, so the menu list is only changed there.
            if (Manager.TaskQueue.CallingThreadID != Enum_Thread.Loop)
            {
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(ContextMenu_Add, mnuContext));
            }
            else
            {
                // Add as a child of the screen, as we want to render last and first to find events
                DummyWindow.Controls_AddChild(mnuContext);
                GUI_ContextMenus.Add(mnuContext);
            }
        }

        private void ContextMenu_Add(BaseTaskEventArgs e)
        {
            ContextMenu_Add(e.PassObject as GUI_ContextMenu);
        }

        internal void ContextMenu_Remove(GUI_ContextMenu mnuContext)
        {
            if (Manager.TaskQueue.CallingThreadID != Enum_Thread.Loop)
            {
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(ContextMenu_Remove, mnuContext));
            }
            else
            {
                // A menu that is not registered is ignored.
                if (GUI_ContextMenus.Contains(mnuContext))
                {
                    // Remove from our parent
                    DummyWindow.Controls_RemoveChild(mnuContext);
                    GUI_ContextMenus.Remove(mnuContext);
                }
            }
        }

        private void ContextMenu_Remove(BaseTaskEventArgs e)
        {
            ContextMenu_Remove(e.PassObject as GUI_ContextMenu);
        }

        internal void ComboMenu_Add(GUI_ComboSelect combo)
        {
            // Added directly with no thread check, unlike context menus.
            GUI_ComboMenus.Add(Guid.NewGuid(), combo);
        }

        internal void HoverLabel_Add(GUI_Label label)
        {
            GUI_HoverLabels.Add(Guid.NewGuid(), label);
        }

        /// <summary>
        /// Pop-note windows never set the lock; any single modal or message window does.
        /// </summary>
        private bool Update_ModalLock()
        {
            foreach (UIWindow mTemp in GUI_Windows)
            {
                if (mTemp.WinZType == GUI_WinZType.win_modal || mTemp.WinZType == GUI_WinZType.win_msg)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
