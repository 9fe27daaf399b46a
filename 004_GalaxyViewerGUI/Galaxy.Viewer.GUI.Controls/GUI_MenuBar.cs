/*
 * Lays out menu header buttons in a row, each owning a drop-down GUI_MenuPanel. Panels report back
 * through PanelOpened, and the bar closes the previously open panel when a different one opens.
 */
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_MenuBar : UIControl
    {
        private GUI_MenuPanel LastOpenPanel;

        #region CONSTRUCTOR

        public GUI_MenuBar(int Left, int Top, int Width, int Height) : base(string.Empty)
        {
            SetAnchorDefault(Left, Top, Width, Height);
        }

        #endregion CONSTRUCTOR
        #region FUNCTIONS

        /// <summary>
        /// The new button is placed at the bar's current cWidth, then UpdateWidth resets cWidth to
        /// the sum of all button widths, so later buttons follow to the right; each button is 20
        /// pixels wider than its caption.
        /// </summary>
        public GUI_MenuPanel AddMenuPanel(string mnuText)
        {
            GUI_MenuPanel conMenu = new GUI_MenuPanel();
            GUI_Button conButton = new GUI_Button(mnuText, ButtonType.menu_head, conMenu.MenuButtonClicked);
            conButton.SetAnchorDefault(cWidth, 2, UIUtils.CalculateTextWidth(cFont.GetFont, mnuText) + 20, 32);

            Controls_AddChild(conButton);
            conButton.Controls_AddChild(conMenu);

            conMenu.ParentMenuBar = this;

            UpdateWidth();
            return conMenu;
        }

        private void UpdateWidth()
        {
            cWidth = 0;
            foreach (IUIControl o in cChildControls.Values)
            {
                cWidth += o.cWidth;
            }
        }

        /// <summary>
        /// Panels are compared by cIndex; the old panel is closed only if it is still open, and its
        /// root panel's hover state is cleared.
        /// </summary>
        public void PanelOpened(GUI_MenuPanel mnuPanel)
        {
            if (LastOpenPanel != null)
            {
                if (LastOpenPanel.IsOpen == true && LastOpenPanel.cIndex != mnuPanel.cIndex)
                {
                    LastOpenPanel.IsOpen = false;
                    LastOpenPanel.RootPanel.ForceChildHoverOff();
                }
            }

            LastOpenPanel = mnuPanel;
        }

        #endregion FUNCTIONS
    }
}
