using System.Collections;
using System.Linq;
using System.Reflection;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Viewer;
using Galaxy.Viewer.Economy;
using Galaxy.Viewer.Friends;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        /// <summary>
        /// The top bar's balance label
        /// </summary>
        private static string TopBarBalance()
        {
            // The one label ending " G$". Single throws if there is none or more than one.
            return ViewerFixture.Controls(Manager.GUI.WinBar_Top).OfType<GUI_LabelIcon>().Single(l => l.cText.EndsWith(" G$")).cText;
        }

        /// <summary>
        /// The texts of the pop-up notes on the screen
        /// </summary>
        private static string[] PopNotes()
        {
            // Reads a private field by name. The dictionary is locked while its values are read.
            IDictionary notes = (IDictionary)typeof(Controller_PopNotes).GetField("MessageArray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager.GUI.PopNotes);
            lock (notes)
            {
                return notes.Values.Cast<UIWindow>().SelectMany(n => ViewerFixture.Controls(n).OfType<GUI_Label>()).Select(l => l.cText).ToArray();
            }
        }

        /// <summary>
        /// Pay from the Contacts menu of the user's list item, the amount typed into the pay form once it shows the name
        /// </summary>
        private void PayFromContacts(TestPeer payee, uint amount)
        {
            UIWindow contacts = ViewerFixture.Window(Form_Contacts.form_name);
            // Invokes the private menu handler by name, with a new list item standing for the
            // payee's row.
            Viewer.OnLoop(() => typeof(Form_Contacts).GetMethod("MenuEvent_PayUser", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(contacts, new object[] { new GUI_ListItemUser(payee.UserID, false) }));
            string formName = Form_PayUser.form_name + payee.UserID.ToString("N");
            Viewer.RunUntil(() => ViewerFixture.Window(formName) is UIWindow form && form.cEnabled, "the pay form");
            UIWindow payForm = ViewerFixture.Window(formName);
            // The boxes are used in control order: the name first, then the amount.
            GUI_TextBox[] boxes = ViewerFixture.Controls(payForm).OfType<GUI_TextBox>().ToArray();
            Assert.Equal(payee.Name, boxes[0].cText);
            Viewer.OnLoop(() => boxes[1].cText = amount.ToString());
            Viewer.Click(ViewerFixture.Control<GUI_Button>(payForm, b => b.cText == "Pay"));
            // The form closing marks the payment as sent.
            Viewer.RunUntil(() => ViewerFixture.Window(formName) == null, "the pay form to close");
        }

        [Fact]
        public void J11a_PayUser_MovesTheAmount_BothSidesGetTheReceipt_AndTopBarFollows()
        {
            InWorld();
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false);
            // The balance starts at 1,000 and is shown with a thousands separator.
            Assert.Equal("1,000 G$", Viewer.OnLoop(TopBarBalance));

            PayFromContacts(bob, 250);
            NetResponse_PaymentReceipt receipt = new PEncoder_Economy().ReadResponse_PaymentReceipt(bob.Expect(false, Enum_Service.Economy, (byte)Enum_PackEconomy.ResponseReceipt));
            Assert.True(receipt.Successful, receipt.Message);
            Assert.Equal(250u, receipt.Amount);
            Assert.Equal(Manager.Users.GetUserAccount.UserID, receipt.SenderID);
            Assert.Equal(bob.UserID, receipt.RecipientID);
            Viewer.RunUntil(() => PopNotes().Contains("You have paid Bob Jones 250 G$"), "the payer's notice");
            // 1,000 - 250 = 750.
            Assert.Equal("750 G$", Viewer.OnLoop(TopBarBalance));

            // the payee's side: Bob pays back, from the 1250 the stand-in now holds for him
            bob.Universe.SendMessage(new PEncoder_Economy().BuildRequest_PayUser(new NetRequest_PayUser { RecipientID = receipt.SenderID, Amount = 1100, Message = "Thanks" }));
            // Bob's 1,250 covers 1,100.
            Assert.True(new PEncoder_Economy().ReadResponse_PaymentReceipt(bob.Expect(false, Enum_Service.Economy, (byte)Enum_PackEconomy.ResponseReceipt)).Successful);
            Viewer.RunUntil(() => PopNotes().Contains("Bob Jones has paid you 1,100 G$\nThanks"), "the payee's notice");
            // 750 + 1,100 = 1,850.
            Assert.Equal("1,850 G$", Viewer.OnLoop(TopBarBalance));
        }

        [Fact]
        public void J11b_PayUser_AboveTheBalance_IsRefusedByTheViewer()
        {
            InWorld();
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false);
            uint before = Manager.Economy.BankBalance;

            // One more than the balance. The viewer refuses and the balance stays as it was.
            PayFromContacts(bob, before + 1);
            Viewer.RunUntil(() => PopNotes().Contains("Unable to make payment.\nNot enough funds!"), "the refusal");
            Assert.Equal(before, Manager.Economy.BankBalance);
        }
    }
}
