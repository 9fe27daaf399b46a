/*
 * Provides a 32 by 32 stepper made of up and down buttons, each 16 pixels high. Each press calls
 * Event_NumScroll with this control and a signed step: plus cIncrementValue for up and minus it
 * for down. The buttons are created in AddedToParent, which also fixes the size.
 */
using Galaxy.Common.Assets;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_NumericScroll : UIControl
    {
        #region Declarations

        private GUI_Button Button_Up;
        private GUI_Button Button_Down;

        #endregion

        #region Properties

        /// <summary>
        /// Step size reported per press, defaulting to 1.
        /// </summary>
        public float cIncrementValue;
        public Delegate_NumScrollEvent Event_NumScroll;

        #endregion

        #region Constructor

        public GUI_NumericScroll(Delegate_NumScrollEvent onScroll) : base(string.Empty)
        {
            cIncrementValue = 1;

            if (onScroll != null)
            {
                Event_NumScroll = onScroll;
            }
        }

        #endregion

        #region Functions

        public override void AddedToParent()
        {
            Button_Up = new GUI_Button(string.Empty, ButtonType.num_scr_u, ButtonEvent_Up);
            Button_Down = new GUI_Button(string.Empty, ButtonType.num_scr_d, ButtonEvent_Down);

            cWidth = 32;
            cHeight = 32;
            int halfHeight = 16;

            Button_Up.SetAnchorDefault(0, 0, cWidth, halfHeight);
            Button_Down.SetAnchorDefault(0, halfHeight, cWidth, halfHeight);

            Controls_AddChild(Button_Up);
            Controls_AddChild(Button_Down);
        }

        private void ButtonEvent_Up(IUIControl source)
        {
            Event_NumScroll?.Invoke(this, cIncrementValue);
        }

        private void ButtonEvent_Down(IUIControl source)
        {
            Event_NumScroll?.Invoke(this, -cIncrementValue);
        }

        #endregion
    }
}
