using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    // Container for an ordered list of buttons
    public class GUI_ButtonBarText : UIControl
    {
        /// <summary>
        /// X position for the next button. Each button advances it by its width plus a 5 pixel gap.
        /// </summary>
        private int cNextButtonX;

        public GUI_ButtonBarText(int Left, int Top, int Right) : base(string.Empty)
        {
            SetAnchorLeftRight(Left, Right);
            SetAnchorTop(Top, 25);
            cNextButtonX = 0;
        }

        public GUI_Button AddButton(string bText, Delegate_ControlEvent eventClick)
        {
            GUI_Button newButton = new GUI_Button(bText, ButtonType.standard, eventClick);
            // Width is the caption width plus 20 pixels of padding. Height 25 matches the bar
            // height set in the constructor.
            newButton.SetAnchorDefault(cNextButtonX, 0, UIUtils.CalculateTextWidth(cFont.GetFont, bText) + 20, 25);
            Controls_AddChild(newButton);
            newButton.CalculateRenderArea();
            newButton.RenderTiles_Generate();
            cNextButtonX += newButton.cWidth + 5;

            return newButton;
        }

        /// <summary>
        /// Remove a button from this control - also recalculates the location of buttons
        /// </summary>
        /// <param name="tabButton">Button to remove</param>
        public void RemoveButton(GUI_Button tabButton)
        {
            Controls_RemoveChild(tabButton);
            
            // Reset nextX to 0, and scan thru remaining controls to recenter.
            cNextButtonX = 0;
            // The remaining buttons are repacked left to right, in the enumeration order of
            // cChildControls, with the same 5 pixel gap.
            foreach (var control in cChildControls.Values)
            {
                control.cLeft = cNextButtonX;
                control.CalculateRenderArea();
                control.RenderTiles_Generate();
                cNextButtonX += control.cWidth + 5;
            }
        }
    }
}
