using System;
using System.Linq;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Viewer;
using Galaxy.Viewer.Chat;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        /// <summary>
        /// The chat panel of a session (Guid.Empty: local chat)
        /// </summary>
        private static GUI_ChatPanel ChatPanel(Guid sessionID)
        {
            // Null until a panel for the session exists. Throws if two panels share the session.
            return ViewerFixture.Controls(ViewerFixture.Window(Form_Chat.form_name)).OfType<GUI_ChatPanel>().SingleOrDefault(p => p.SessionID == sessionID);
        }

        /// <summary>
        /// Whether the panel shows a line with that header ("" for none) and text
        /// </summary>
        private static bool HasLine(GUI_ChatPanel panel, string header, string text)
        {
            GUI_Label[] labels = ViewerFixture.Controls(panel.ChatBox).OfType<GUI_Label>().ToArray();
            // A line is a header label followed by its text label, so pairs start at index 1.
            // Fewer than two labels gives false.
            for (int i = 1; i < labels.Length; i++)
            {
                // A non-empty header is shown with a colon. An empty header is matched as it is.
                if (labels[i - 1].cText == (header == string.Empty ? header : header + ":") && labels[i].cText == text) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Types a line into the chat window's open panel and presses Say
        /// </summary>
        private void Say(GUI_ChatPanel panel, string text)
        {
            Viewer.OnLoop(() => panel.ChatInput.cText = text);
            Viewer.Click(panel.ChatSend);
        }

        [Fact]
        public void J05a_LocalChat_LinesReachEveryUserOnThePlanet_TheSenderIncluded()
        {
            InWorld();
            using (TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", true))
            {
                GUI_ChatPanel local = ChatPanel(Guid.Empty);
                Say(local, "Hello from Ann");
                // Ann's own line appears only once the server echoes it.
                Viewer.RunUntil(() => HasLine(local, ViewerFixture.LoginName, "Hello from Ann"), "Ann's own line back from the server");
                // Bob gets the line with Ann's login name as its sender.
                Net_ChatMessage heard = new PEncoder_Chat().Read_ChatMessage_ToViewer(bob.Expect(true, Enum_Service.Chat, (byte)Enum_PackChat.ChatTextToServer));
                Assert.Equal(ViewerFixture.LoginName, heard.MsgFrom);
                Assert.Equal("Hello from Ann", heard.MsgText);

                // Bob sends no sender name. The viewer shows the line under his name.
                bob.Planet.SendMessage(new PEncoder_Chat().Build_ChatMessage_ToServer(new Net_ChatMessage { MsgText = "Hi Ann" }));
                Viewer.RunUntil(() => HasLine(local, "Bob Jones", "Hi Ann"), "Bob's line in local chat");
            }
        }

        [Fact]
        public void J05b_ConsoleCommands_UnknownOneIsRefused_AdminRequestIsAnswered()
        {
            InWorld();
            GUI_ChatPanel local = ChatPanel(Guid.Empty);

            Say(local, "/no such command");
            Viewer.RunUntil(() => HasLine(local, "Server", "Command was not recognised"), "the unknown command's answer");
            // An unrecognised command is left in the input box. A recognised one clears it, as
            // checked below.
            Assert.Equal("/no such command", local.ChatInput.cText);

            Say(local, "/request universe admin status");
            Viewer.RunUntil(() => HasLine(local, "Server", "Granted Universe Admin Status!"), "the universe admin answer");
            // Being granted admin sets the token.
            Assert.NotEqual(Guid.Empty, Manager.Users.GetUserAccount.SecToken_UniAdmin);
            Assert.Equal(string.Empty, local.ChatInput.cText);
        }

        [Fact]
        public void J06_PrivateMessage_OpensATabOnBothSides_AndAnOfflinePartnerIsReported()
        {
            InWorld();
            Guid annID = Manager.Users.GetUserAccount.UserID;
            // Bob is disposed in the finally, not in a using block, so the session tab can still
            // be written to after he logs out.
            TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false);
            Guid bobID = bob.UserID;
            PEncoder_Messenger messenger = new PEncoder_Messenger();
            // Declared outside the try so the offline loop can reuse the tab.
            GUI_ChatPanel session;
            try
            {
                // Bob writes first: the server hands it over under Bob's ID, so Ann's viewer opens a tab named after Bob
                bob.Universe.SendMessage(messenger.Build_LiveMessage(new Net_LiveMessage { MsgSession = annID, MsgMessage = "Are you there?" }));
                Viewer.RunUntil(() => ChatPanel(bobID) != null && HasLine(ChatPanel(bobID), "Bob Jones", "Are you there?"), "Bob's message in a tab of its own");
                session = ChatPanel(bobID);
                Assert.Equal("Bob Jones", session.TabButton.cText);

                Viewer.Click(session.TabButton);
                Assert.Equal("Messenger - Bob Jones", ViewerFixture.Window(Form_Chat.form_name).cText);
                Say(session, "Yes, here");
                Viewer.RunUntil(() => HasLine(session, ViewerFixture.LoginName, "Yes, here"), "Ann's own message in the tab");
                Net_LiveMessage answer = messenger.Read_LiveMessage(bob.Expect(false, Enum_Service.Messenger, Enum_PacketCommon.LiveMessage));
                Assert.Equal(annID, answer.MsgSession);
                Assert.Equal("Yes, here", answer.MsgMessage);
            }
            finally
            {
                bob.Dispose();
            }

            // the server may take a moment to see Bob go: Ann writes again until it answers for him
            for (int attempt = 1; ; attempt++)
            {
                Say(session, "Still there?");
                try
                {
                    Viewer.RunUntil(() => HasLine(session, "Bob Jones", "Bob Jones is offline"), "the offline notice", 3);
                    break;
                }
                catch (Xunit.Sdk.XunitException) when (attempt < 5) { }
            }
        }
    }
}
