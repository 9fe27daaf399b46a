/*
 * Runs the debug and camera shortcuts that apply while Ctrl is held, which Manager_Input calls
 * each frame with the current and previous keyboard snapshots. Each shortcut fires on the frame
 * its key is released (down in the previous snapshot, up now), so holding a key triggers it once.
 * W toggles wireframe drawing and raises the settings-changed event. U toggles terrain LOD. C
 * toggles the camera view. Holding D while releasing a digit selects a developer section.
 */
using Galaxy.Viewer.Avatar;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.Input
{
    internal class KeyboardShortcuts
    {
        /// <summary>
        /// Caller only invokes this while a Ctrl key is down, so every check here implicitly
        /// requires Ctrl as well.
        /// </summary>
        internal void ControlKey(KeyboardState KeysCurrent, KeyboardState KeysPrevious)
        {
            if(KeysPrevious.IsKeyDown(Keys.W) && KeysCurrent[Keys.W] == KeyState.Up)
            {
                Manager.Settings.Set_Debug.DrawWireframe = !Manager.Settings.Set_Debug.DrawWireframe;
                Manager.Settings.TriggerChangedEvent();
            }
            if (KeysPrevious.IsKeyDown(Keys.U) && KeysCurrent[Keys.U] == KeyState.Up)
            {
                // Only the flag is flipped here; no settings-changed event is raised, unlike the
                // wireframe toggle above.
                Manager.Settings.Set_Debug.EnableTerrainLOD = !Manager.Settings.Set_Debug.EnableTerrainLOD;
            }
            if (KeysPrevious.IsKeyDown(Keys.C) && KeysCurrent[Keys.C] == KeyState.Up)
            {
                AvatarPlayer.ToggleCameraView();
            }
            // D must still be held when the digit is released. The else-if chain picks the lowest
            // digit released in that frame, e.g. releasing 3 and 5 together selects section 3.
            if (KeysCurrent.IsKeyDown(Keys.D))
            {
                int targetsection = -1;
                if (KeysPrevious.IsKeyDown(Keys.D0) && KeysCurrent[Keys.D0] == KeyState.Up) { targetsection = 0; } 
                else if (KeysPrevious.IsKeyDown(Keys.D1) && KeysCurrent[Keys.D1] == KeyState.Up) { targetsection = 1;  }
                else if (KeysPrevious.IsKeyDown(Keys.D2) && KeysCurrent[Keys.D2] == KeyState.Up) { targetsection = 2;  }
                else if (KeysPrevious.IsKeyDown(Keys.D3) && KeysCurrent[Keys.D3] == KeyState.Up) { targetsection = 3;  }
                else if (KeysPrevious.IsKeyDown(Keys.D4) && KeysCurrent[Keys.D4] == KeyState.Up) { targetsection = 4;  }
                else if (KeysPrevious.IsKeyDown(Keys.D5) && KeysCurrent[Keys.D5] == KeyState.Up) { targetsection = 5;  }
                else if (KeysPrevious.IsKeyDown(Keys.D6) && KeysCurrent[Keys.D6] == KeyState.Up) { targetsection = 6;  }
                else if (KeysPrevious.IsKeyDown(Keys.D7) && KeysCurrent[Keys.D7] == KeyState.Up) { targetsection = 7;  }
                else if (KeysPrevious.IsKeyDown(Keys.D8) && KeysCurrent[Keys.D8] == KeyState.Up) { targetsection = 8;  }
                else if (KeysPrevious.IsKeyDown(Keys.D9) && KeysCurrent[Keys.D9] == KeyState.Up) { targetsection = 9;  }
                // -1 means no digit was released this frame, so no section is selected.
                if (targetsection > -1) { Manager.Developer.SelectSection(targetsection); }
            }
        }
    }
}
