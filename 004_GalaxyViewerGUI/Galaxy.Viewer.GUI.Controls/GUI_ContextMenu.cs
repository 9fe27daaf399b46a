using System.Linq;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    // Control to handle mouse driven context menus
    public class GUI_ContextMenu : UIControl
    {
        private GUI_MenuPanel mMenuPanel;

        /// <summary>
        /// Event called AFTER the context menu is open, after the un-filtered values for width and height are applied,
        /// but before this menu is rendered. Allows optional overrides and/or filtering of the context menu.
        /// </summary>
        public Delegate_ControlEvent Event_MenuOpening;

        /// <summary>
        /// Instantiate a context menu with the default values
        /// </summary>
        public GUI_ContextMenu() : base(string.Empty)
        {
            // The panel is created up front but becomes a child only when the first item is added.
            mMenuPanel = new GUI_MenuPanel();
        }

        /// <summary>
        /// Call this once all items are added. Sizes are synced from the panel before its tiles are
        /// generated.
        /// </summary>
        public void FinalizeMenuBuild()
        {
            CalculateRenderArea();
            RenderTiles_Generate();
        }
        
        public override void RenderTiles_Generate()
        {
            mMenuPanel.RenderTiles_Generate();
        }
        
        public override void Controls_AddChild(IUIControl control)
        {
            // Items are never children of this control; they all go into the single panel.
            if (cChildControls.Count == 0) base.Controls_AddChild(mMenuPanel);
            mMenuPanel.Controls_AddChild(control);
        }
        
        public override void CalculateRenderArea(bool IncChildren = true)
        {
            // Overridden to sync width and heights with the Menu Panel collection.
            cWidth = mMenuPanel.OpenWidth;
            cHeight = mMenuPanel.OpenHeight;
            // cLeft and cTop are used directly as absolute coordinates, with no parent offset.
            cAbsLeft = cLeft;
            cAbsTop = cTop;
            cAbsBottom = cAbsTop + cHeight;
            cAbsRight = cAbsLeft + cWidth;
            mMenuPanel.CalculateRenderArea();
        }
        
        public override bool InputTest_Hover(Point MousePos)
        {
            return mMenuPanel.IsOpen && base.InputTest_Hover(MousePos);
        }

        public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            if (!(cEnabled && mMenuPanel.InputTest_Click(MousePos, ButtonLeft, ButtonUp))) return false;
            // Hover is cleared after a click the panel handled.
            cHover = false;
            return true;
        }
        
        public override void Draw()
        {
            mMenuPanel.Draw();
        }

        /// <summary>
        /// Open this context menu and pass the open-source for event raising.
        /// </summary>
        /// <param name="OpenSource">Source control this context menu is bound to.</param>
        /// <param name="AbsoluteClick">The absolute coordinates of the mouse for positioning.</param>
        public void OpenMenu(IUIControl OpenSource, Point AbsoluteClick)
        {
            // The menu opens with the cursor 30 pixels in from its left edge and 10 pixels down
            // from its top.
            cLeft = AbsoluteClick.X - 30;
            cTop = AbsoluteClick.Y - 10;

            // The menu is clamped to the screen using the size from the last CalculateRenderArea,
            // before Event_MenuOpening runs. For example, screen width 1280, width 200 and click x
            // 1200 give 1170, clamped to 1080.
            if (cLeft + cWidth > UIGlobals.ScreenWidth)
            {
                cLeft = UIGlobals.ScreenWidth - cWidth;
            }
            if (cTop + cHeight > UIGlobals.ScreenHeight)
            {
                cTop = UIGlobals.ScreenHeight - cHeight;
            }

            // Raise OnMenuOpening event, re-calc width/height/rendering, pass the click source to any child controls.
            Event_MenuOpening?.Invoke(OpenSource);
            CalculateRenderArea();
            RenderTiles_Update();
            // With a null source, the items keep the ClickSource from the previous opening.
            if (OpenSource != null)
            {
                foreach (var c in mMenuPanel.cChildControls.Keys.ToArray())
                {
                    mMenuPanel.cChildControls[c].ClickSource = OpenSource;
                }
            }

            mMenuPanel.ShowMenu(true);
        }

        /// <summary>
        /// Open this context menu.
        /// </summary>
        /// <param name="AbsoluteClick">The absolute coordinates of the mouse for positioning.</param>
        public void OpenMenu(Point AbsoluteClick)
        {
            OpenMenu(null, AbsoluteClick);
        }
        
    }
}
