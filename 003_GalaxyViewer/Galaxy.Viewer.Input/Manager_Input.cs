/*
 * Polls keyboard and mouse once per frame through the two update subscriptions made in the
 * constructor. Each handler compares the fresh snapshot with the one kept from the previous frame
 * to detect press, hold and release, then stores the new snapshot. Keyboard input drives exit
 * confirmation, modifier flags in UIGlobals, Ctrl shortcuts, camera fly speed, avatar movement and
 * a key-up event. Mouse buttons go to the GUI when UIGlobals.HoverTaken is set, otherwise to the
 * mouse picker and SceneInput for model editing, dragging, context menus and inventory drops.
 * SetScreenSize must run before mouse input is useful: until then ScreenBounds is empty and only
 * point (0,0) counts as in bounds.
 */
using Galaxy.Viewer.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Galaxy.Common.Utils;
using System.Xml.Serialization;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.Avatar;

namespace Galaxy.Viewer.Input
{
    internal class Manager_Input : ManagerBase
    {
        /// <summary>
        /// Replaced at the end of Input_Keyboard; every release check depends on it holding last
        /// frame's state.
        /// </summary>
        private KeyboardState PreviousKeyboardState;
        private MouseState PreviousMouseState;

        private readonly KeyboardShortcuts KeyboardShortcuts;

        private readonly MousePicker mMousePicker;
        internal MousePicker GetMousePicker { get { return mMousePicker; } } 

        private readonly SceneInput mSceneInput;
        internal SceneInput GetSceneInput { get { return mSceneInput; } }

        /// <summary>
        /// Position at the last button press; right-button release compares against it to tell a
        /// click from a mouse-look drag.
        /// </summary>
        private Point _MousePosAtDown;
        private int MouseDeltaX;
        private int MouseDeltaY;
        private float frameTimeSec;

        /// <summary>
        /// Tracks whether the drag cursor has already been switched on for the current UI
        /// drag-drop, so it is turned on once and cleared on left release.
        /// </summary>
        private bool UIDragDropOn;
        private float changeInYaw;
        private float changeInPitch;

        private Rectangle ScreenBounds;

        /// <summary>
        /// Raised once for each key that was down last frame and is up now.
        /// </summary>
        internal Delegate_KeyUp Event_OnKeyUp;

        internal Manager_Input()
        {
            mMousePicker = new();

            mSceneInput = new();

            KeyboardShortcuts = new();

            StatMousePosX = Manager.Developer.AddStat("General", "Mouse X");
            StatMousePosY = Manager.Developer.AddStat("General", "Mouse Y");
            
            // Both handlers run every frame for all loop targets, with their sort values placing
            // them at the keyboard and mouse input stages.
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.Frame, Enum_UpdateEventSort.InputKeyboard, Enum_LoopEventTarget.All, new Delegate_UpdateCommon(Input_Keyboard));
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.Frame, Enum_UpdateEventSort.InputMouse, Enum_LoopEventTarget.All, new Delegate_UpdateCommon(Input_Mouse));

            Manager.TaskEvents.SubscribeDraw(Enum_MasterDrawSort.MousePickMap, false, mMousePicker.HoverMap_DebugRender);
        }
        internal override void ContentLoaded()
        {
            mSceneInput.InitSceneInput();
        }
        /// <summary>
        /// The hover map is rebuilt at the new size, and the bounds also limit which mouse
        /// positions are processed.
        /// </summary>
        internal void SetScreenSize(Rectangle recBounds)
        {
            ScreenBounds = recBounds;
            mMousePicker.CreateHoverMap(ScreenBounds);
        }
        internal void Input_Keyboard(GameTime elapsed)
        {
            // Returning here skips the PreviousKeyboardState update, so a key held when focus was
            // lost and released while inactive is seen as released on the first active frame and
            // fires its action then.
            if (!Program.GameCore.IsActive)
            {
                return;
            }

            KeyboardState KeysCurrent = Keyboard.GetState();

            // Acts on release of Escape; the exit only happens if Yes is chosen in the message box
            // callback.
            if(KeysCurrent[Keys.Escape] == KeyState.Up && PreviousKeyboardState[Keys.Escape] == KeyState.Down)
            {
                Form_MessageBox msgBox = new("Confirm Exit", "Are you sure you want to leave?", Enum_MsgBoxButtons.YesNo, MsgBox_EscapeExitResult);
                msgBox.Show();
            }

            UIGlobals.KeyCapsLock = KeysCurrent.CapsLock;

            UIGlobals.KeyShift = KeysCurrent[Keys.LeftShift] == KeyState.Down || KeysCurrent[Keys.RightShift] == KeyState.Down;

            // Ctrl sets KeyJump only when no GUI form holds input focus, but the shortcuts run
            // whenever Ctrl is down.
            if(KeysCurrent[Keys.LeftControl] == KeyState.Down || KeysCurrent[Keys.RightControl] == KeyState.Down)
            {
                UIGlobals.KeyCtrl = true;
                if (!Manager.GUI.HasInputFocus)
                {
                    UIGlobals.KeyJump = true;
                }
                KeyboardShortcuts.ControlKey(KeysCurrent, PreviousKeyboardState);
            }
            else
            {
                UIGlobals.KeyCtrl = false;
                UIGlobals.KeyJump = false;
            }

            // Plus and minus act on release; if both are released in one frame, only plus is
            // applied. Doubling has no cap, while halving is clamped at 2, e.g. 8 → 4 → 2, then
            // stays at 2.
            if((KeysCurrent[Keys.OemPlus] == KeyState.Up && PreviousKeyboardState.IsKeyDown(Keys.OemPlus)) ||
                (KeysCurrent[Keys.Add] == KeyState.Up && PreviousKeyboardState.IsKeyDown(Keys.Add)))
            {
                Manager.Settings.Set_General.CameraFlySpeedPerSecond *= 2;
                Manager.Settings.TriggerChangedEvent();
            }
            else if ((KeysCurrent[Keys.OemMinus] == KeyState.Up && PreviousKeyboardState.IsKeyDown(Keys.OemMinus)) ||
                (KeysCurrent[Keys.Subtract] == KeyState.Up && PreviousKeyboardState.IsKeyDown(Keys.Subtract)))
            {
                Manager.Settings.Set_General.CameraFlySpeedPerSecond /= 2;
                if(Manager.Settings.Set_General.CameraFlySpeedPerSecond < 2)
                {
                    Manager.Settings.Set_General.CameraFlySpeedPerSecond = 2;
                }
                Manager.Settings.TriggerChangedEvent();
            }

            if (!Manager.GUI.HasInputFocus && Manager.Avatar.PlayerAvatar != null)
            {
                // Elapsed seconds are passed to each move so distance scales with frame time.
                frameTimeSec = (float)elapsed.ElapsedGameTime.TotalSeconds;

                // Within each pair, the first key wins when both are held: Up over Down, Left over
                // Right, PageUp over PageDown.
                if(KeysCurrent[Keys.Up] == KeyState.Down)
                {
                    Manager.Avatar.PlayerAvatar.MoveForward(frameTimeSec);
                }
                else if (KeysCurrent[Keys.Down] == KeyState.Down)
                {
                    Manager.Avatar.PlayerAvatar.MoveBackward(frameTimeSec);
                }
                // Releasing either Up or Down sets Idle, even if the other arrow is still held.
                if((PreviousKeyboardState[Keys.Up] == KeyState.Down && KeysCurrent[Keys.Up] == KeyState.Up) ||
                    (PreviousKeyboardState[Keys.Down] == KeyState.Down && KeysCurrent[Keys.Down] == KeyState.Up))
                {
                    Manager.Avatar.PlayerAvatar.SetAnimationState(Enum_AvatarActionState.Idle);
                }

                if (KeysCurrent[Keys.Left] == KeyState.Down)
                {
                    Manager.Avatar.PlayerAvatar.MoveLeft(frameTimeSec);
                }
                else if (KeysCurrent[Keys.Right] == KeyState.Down)
                {
                    Manager.Avatar.PlayerAvatar.MoveRight(frameTimeSec);
                }

                if(KeysCurrent[Keys.PageUp] == KeyState.Down)
                {
                    Manager.Avatar.PlayerAvatar.MoveUp(frameTimeSec);
                }
                else if(KeysCurrent[Keys.PageDown] == KeyState.Down)
                {
                    Manager.Avatar.PlayerAvatar.MoveDown(frameTimeSec);
                }
            }
            // Key-up events are raised for every released key, whether or not the GUI has focus or
            // an avatar exists.
            foreach (Keys key in PreviousKeyboardState.GetPressedKeys())
            {
                if (KeysCurrent.IsKeyUp(key))
                {
                    OnKeyUp(key, GetKeyType(key));
                }
            }

            PreviousKeyboardState = KeysCurrent;
        }
        /// <summary>
        /// Callback from the Escape confirmation box; any answer other than Yes leaves the game
        /// running.
        /// </summary>
        private void MsgBox_EscapeExitResult(MessageBoxArgs e)
        {
            if(e.MessageBoxResult == Enum_MsgBoxResult.Yes)
            {
                Program.GameCore.Exit();
            }
        }
        /// <summary>
        /// The cursor position is updated every frame, but button handling runs only in bounds and
        /// while active. PreviousMouseState is updated either way, so a button pressed inside and
        /// released outside the window never produces an up call.
        /// </summary>
        internal void Input_Mouse(GameTime elapsed)
        {
            MouseState MousesCurrent = Mouse.GetState();

            Manager.GUI.Cursors.UpdateCursor_Position(MousesCurrent.Position);

            if(MouseInBounds(MousesCurrent.Position) && Program.GameCore.IsActive)
            {
                Manager.GUI.Input_Hover(MousesCurrent.Position);

                if(MousesCurrent.RightButton == ButtonState.Pressed)
                {
                    if(PreviousMouseState.RightButton == ButtonState.Released)
                    {
                        Mouse_RightDown(MousesCurrent.Position);
                    }
                    else
                    {
                        Mouse_RightHeld(MousesCurrent.Position);
                    }
                }
                else 
                {
                    if (PreviousMouseState.RightButton == ButtonState.Pressed)
                    {
                        Mouse_RightUp(MousesCurrent.Position);
                    }
                }

                if (MousesCurrent.LeftButton == ButtonState.Pressed)
                {
                    if (PreviousMouseState.LeftButton == ButtonState.Released)
                    {
                        Mouse_LeftDown(MousesCurrent.Position);
                    }
                    else
                    {
                        Mouse_LeftHeld(MousesCurrent.Position);
                    }
                }
                else
                {
                    if (PreviousMouseState.LeftButton == ButtonState.Pressed)
                    {
                        Mouse_LeftUp(MousesCurrent.Position);
                    }
                }

                // Stats are only rewritten when the position changes, avoiding a string conversion
                // each frame.
                if(MousesCurrent.Position != PreviousMouseState.Position)
                {
                    StatMousePosX.StatValue = MousesCurrent.Position.X.ToString();
                    StatMousePosY.StatValue = MousesCurrent.Position.Y.ToString();
                }
            }
            PreviousMouseState = MousesCurrent;
        }
        /// <summary>
        /// Pressing the right button away from the UI clears GUI input focus, so keyboard input
        /// returns to the avatar.
        /// </summary>
        private void Mouse_RightDown(Point MousePos)
        {
            _MousePosAtDown = MousePos;

            if (!UIGlobals.HoverTaken && Manager.GUI.HasInputFocus == true)
            {
                Manager.GUI.Form_SetInputFocus(null);
            }
        }
        private void Mouse_RightUp(Point MousePos)
        {
            if(UIGlobals.HoverTaken == true)
            {
                Manager.GUI.Input_Click(MousePos, false, true);
            }
            else
            {
                // The mouse must not have moved even one pixel since the press; any movement
                // counts as mouse-look and no pick is done.
                if(_MousePosAtDown == MousePos)
                {
                    if (mMousePicker != null)
                    {
                        if (mMousePicker.CheckMousePicker(MousePos))
                        {
                            // Right-clicking an already selected model opens editing; any other
                            // pick opens the context menu at the cursor.
                            if(mMousePicker.GetPickResult.Pick_Type == Enum_MousePickType.PickModelSelected)
                            {
                                mSceneInput.Picker_EditModelClicked();
                            }

                            else
                            {
                                mSceneInput.Picker_ContextMenu(MousePos);
                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Mouse-look: deltas are taken from the previous frame's position and divided by the
        /// damping setting. The signs are flipped, so moving the mouse right gives a negative yaw
        /// change and moving it down a negative pitch change. Yaw is applied to the player avatar
        /// instance, pitch through the static AvatarPlayer call.
        /// </summary>
        private void Mouse_RightHeld(Point MousePos)
        {
            if (!UIGlobals.HoverTaken && Program.GameCore.ScreenMode == Enum_ScreenMode.RenderWorld)
            {
                if (Manager.Avatar.PlayerAvatar != null)
                {
                    MouseDeltaX = MousePos.X - PreviousMouseState.Position.X;
                    MouseDeltaY = MousePos.Y - PreviousMouseState.Position.Y;
                    if (MouseDeltaX != 0)
                    {
                        changeInYaw = -MouseDeltaX / Manager.Settings.Set_General.CameraMouseLookDamping;
                        Manager.Avatar.PlayerAvatar.ChangeYaw(changeInYaw);
                    }
                    if (MouseDeltaY != 0)
                    {
                        changeInPitch = -MouseDeltaY / Manager.Settings.Set_General.CameraMouseLookDamping;
                        AvatarPlayer.ChangePitch(changeInPitch);
                    }
                }
            }
        }

        /// <summary>
        /// A press over the UI is a GUI click press. Otherwise the press position is stored, GUI
        /// focus is cleared and the picker is checked; only an already selected model starts a
        /// model drag.
        /// </summary>
        private void Mouse_LeftDown(Point MousePos)
        {
            if (UIGlobals.HoverTaken == true)
            {
                Manager.GUI.Input_Click(MousePos, true, false);
            }
            else
            {
                _MousePosAtDown = MousePos;

                if (Manager.GUI.HasInputFocus == true)
                {    
                    Manager.GUI.Form_SetInputFocus(null);
                }
                if (mMousePicker.CheckMousePicker(MousePos) == true)
                {
                    if(mMousePicker.GetPickResult != null)
                    {
                        if (mMousePicker.GetPickResult.Pick_Type == Enum_MousePickType.PickModelSelected)
                        {
                            mSceneInput.Picker_ModelDragStart(MousePos);
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// Any model drag ends first. Then the release goes to the GUI if hovered, or drops the
        /// dragged inventory into the world when a drag-drop is active in world view and the picker
        /// hits. The drag-drop flags and drag cursor are reset afterwards in every case.
        /// </summary>
        private void Mouse_LeftUp(Point MousePos)
        {
            if(mSceneInput.ModelDragActive == true)
            {
                mSceneInput.Picker_ModelDragEnd();
            }

            if (UIGlobals.HoverTaken)
            {
                Manager.GUI.Input_Click(MousePos, true, true);
            }
            else if (Program.GameCore.ScreenMode == Enum_ScreenMode.RenderWorld && UIGlobals.DDActive == true)
            {
                if (mMousePicker.CheckMousePicker(MousePos))
                {
                    mSceneInput.Picker_DropInventory();
                }
            }
            if (UIGlobals.DDActive == true)
            {
                UIGlobals.DDActive = false;
                UIDragDropOn = false;
                Manager.GUI.Cursors.DragOn = false;
            }
        }
        /// <summary>
        /// An active model drag takes priority and blocks UI dragging. UI drags are forwarded only
        /// when the mouse actually moved, and the first such move during a drag-drop switches on
        /// the drag cursor.
        /// </summary>
        private void Mouse_LeftHeld(Point MousePos)
        {
            if (mSceneInput.ModelDragActive == true)
            {
                mSceneInput.Picker_ModelDragUpdate(MousePos);
                return;
            }

            if (UIGlobals.HoverTaken || UIGlobals.DragOrResize)
            {
                MouseDeltaX = MousePos.X - PreviousMouseState.Position.X;
                MouseDeltaY = MousePos.Y - PreviousMouseState.Position.Y;
                if(MouseDeltaX != 0 || MouseDeltaY != 0)
                {
                    Manager.GUI.Input_Drag(MousePos);
                    if(UIGlobals.DDActive == true && UIDragDropOn == false)
                    {
                        UIDragDropOn = true;
                        Manager.GUI.Cursors.DragOn = true;
                    }
                }
            }
        }
        private void OnKeyUp(Keys KeyValue, Enum_CharType enKeyType)
        {
            Event_OnKeyUp?.Invoke(KeyValue, enKeyType);
        }
        /// <summary>
        /// Bounds are inclusive at both ends, e.g. with width 800 any X from 0 to 800 counts as
        /// inside.
        /// </summary>
        private bool MouseInBounds(Point MousePos)
        {
            if(MousePos.X < 0 || MousePos.X > ScreenBounds.Width) { return false; }
            if(MousePos.Y < 0 || MousePos.Y > ScreenBounds.Height) { return false; }
            return true;
        }
        private static bool IsKeyAlphaChar(Keys key) { return key >= Keys.A && key <= Keys.Z; }
        private static bool IsKeyNumericChar(Keys key) { return (key >= Keys.D0 && key <= Keys.D9) || (key >= Keys.NumPad0 && key <= Keys.NumPad9); }
        /// <summary>
        /// Letters A–Z are Alpha, top-row and numpad digits are Numeric, and every other key is
        /// Unknown.
        /// </summary>
        private static Enum_CharType GetKeyType(Keys key)
        {
            if(IsKeyAlphaChar(key)) { return Enum_CharType.Alpha; }
            if (IsKeyNumericChar(key)) { return Enum_CharType.Numeric; }
            return Enum_CharType.Unknown;
        }
        /// <summary>
        /// Registered in the constructor under the "General" group and updated whenever the mouse
        /// moves inside the window.
        /// </summary>
        private readonly Developer.StatEntry StatMousePosX;
        private readonly Developer.StatEntry StatMousePosY;
    }
}
