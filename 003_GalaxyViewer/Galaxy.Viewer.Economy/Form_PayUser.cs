/*
 * Shows a fixed-size, centred window for paying another user. It stays disabled, with a wait
 * cursor, until that user's details come back from the network. Pressing "Pay" parses the amount
 * and passes it to the economy manager, which does the balance check and sends the request. Both
 * the pay and cancel paths end in `Window_CloseRequest`, which releases the wait token and closes
 * the form.
 */
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using System;

namespace Galaxy.Viewer.Economy
{
    class Form_PayUser : UIWindow
    {
        internal static string form_name = "PayUser";
        /// <summary>
        /// Stays null until `Event_UserInfo` runs; the window stays disabled until then.
        /// </summary>
        private Net_UserData UserInfo;
        //controls
        GUI_TextBox TBox_AvatarName;
        GUI_TextBox TBox_Payment;
        /// <summary>
        /// Released both when the user info arrives and when the window closes.
        /// </summary>
        Guid WaitToken;
        uint FinalAmount;

        internal Form_PayUser(Guid userID) : base(false)
        {
            //basic settings
            cName = form_name + userID.ToString("N");
            cText = form_name;
            cWidth = 500;
            cHeight = 250;
            // With a height of 250 and a width of 500, subtracting half of each places the
            // window's centre at the centre of the screen.
            cTop = UIGlobals.ScreenHalfHeight - 125; //approx center
            cLeft = UIGlobals.ScreenHalfWidth - 250; //ditto
            WinCanResize = false;
            WinShowTitleBar = false;
            //Generate child components
            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
            // The wait cursor is set and the window disabled before the request is sent, so a
            // response that arrives quickly still finds both in place to undo.
            WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
            cEnabled = false; //wait for network request to return
            Manager.Users.RequestUserInfo(userID, Event_UserInfo);
        }

        //Create Controls
        private void Create_Controls()
        {
            //create controls
            TBox_AvatarName = new GUI_TextBox("Loading...")
            {
                ReadOnly = true
            };
            // Prefilled with 100, and restricted to digits so that the value parses as a `uint`.
            TBox_Payment = new GUI_TextBox("100")
            {
                NumericOnly = true
            };
            //left/right anchoring
            TBox_AvatarName.SetAnchorLeftRight(120, 30);
            TBox_Payment.SetAnchorLeftRight(120, 30);
            //top anchoring
            TBox_AvatarName.SetAnchorTop(50, 32);
            TBox_Payment.SetAnchorTop(90, 32);
            //add children
            Controls_AddChild(TBox_AvatarName.GenerateLabel("Pay User"));
            Controls_AddChild(TBox_Payment.GenerateLabel("Amount"));
            //add controls
            Controls_AddChild(TBox_AvatarName);
            Controls_AddChild(TBox_Payment);
            //bottom row
            GUI_Button ButtonRegister = new GUI_Button("Pay", ButtonType.standard, Event_ButtonPay);
            GUI_Button ButtonCancel = new GUI_Button("Cancel", ButtonType.standard, Event_ButtonCancel);
            //left/right & bottom anchoring
            ButtonRegister.SetAnchorRight(10, 100);
            ButtonRegister.SetAnchorBottom(10, 32);
            ButtonCancel.SetAnchorRight(120, 100);
            ButtonCancel.SetAnchorBottom(10, 32);
            //add child controls
            Controls_AddChild(ButtonRegister);
            Controls_AddChild(ButtonCancel);
        }

        //Network Response
        private void Event_UserInfo(BaseTaskEventArgs e)
        {
            // Runs as the network callback; it fills the name box, drops the wait cursor and only
            // then enables the window for input.
            UserInfo = e.RequestObject as Net_UserData;
            TBox_AvatarName.cText = UserInfo.UserName;
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            cEnabled = true;
        }

        //attempt to pay the target user
        private void Event_ButtonPay(IUIControl source)
        {
            // A failed parse (empty text, or a value above `uint.MaxValue`) leaves `FinalAmount`
            // at 0, so the click does nothing and the window stays open. For example, "250" pays
            // 250 and closes the window.
            uint.TryParse(TBox_Payment.cText, out FinalAmount);
            if(FinalAmount > 0)
            {
                Manager.Economy.PayUser(UserInfo, FinalAmount, "Pay Avatar");
                Window_CloseRequest(this);
            }
        }

        //clear and delete this window
        private void Event_ButtonCancel(IUIControl source)
        {
            // The button is passed as the source, but the override below always closes this form
            // whatever the source.
            Window_CloseRequest(source);
        }

        public override void Window_CloseRequest(IUIControl source)
        {
            // Releasing the token here covers closing the window before the user info has arrived.
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            Manager.GUI.Form_Close(this);
        }
    }
}
