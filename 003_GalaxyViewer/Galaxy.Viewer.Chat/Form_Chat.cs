/*
 * Shows chat in one window with a panel per session: the Local panel, keyed by Guid.Empty, is made
 * in the constructor, and messenger panels are made when a message arrives for a session that has
 * no panel yet. Chat messages from the chat manager are styled by message type through MsgFormats
 * and always go to the Local panel. Messenger messages go to their session's panel and flash its
 * tab when it is not in front. SetFocus shows exactly one panel and records it in
 * SessionInputTarget, which decides where typed text is sent and what the close button does.
 */
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Galaxy.Viewer.Chat
{
    //==================================================================Window Controls
    internal class Form_Chat : UIWindow
    {
        internal static string form_name = "frmChat";
        /// <summary>
        /// One panel per session ID; Guid.Empty is the Local panel, which is never removed.
        /// </summary>
        private readonly Dictionary<Guid, GUI_ChatPanel> ListChatPanels;
        /// <summary>
        /// Looked up with the dictionary indexer, so a message type that is not added in the
        /// constructor throws KeyNotFoundException when a message of that type arrives.
        /// </summary>
        private readonly Dictionary<Enum_ChatMsgType, ChatMessageFormat> MsgFormats;
        //------------Controls
        private GUI_ButtonBarText TopTabBar;
        //------------Properties
        private Guid SessionInputTarget;
        /// <summary>
        /// Top anchor for every chat panel, so panels start below the tab bar.
        /// </summary>
        private const int TopTabHeight = 25;
        /// <summary>
        /// Header shown when a message arrives with an empty sender, e.g. an Error message with no
        /// sender is shown as "Server" in bold red.
        /// </summary>
        private const string mName_Server = "Server";
        private const string mName_Debug = "Debug";
        private const string mName_Console = "Console";

        //==========Constructor
        internal Form_Chat() : base(true)
        {
            //------------Properties
            cName = form_name;
            cText = "Local Chat";
            // A third of the screen width, raised to at least 400 below: 1920 gives 640, while
            // 1024 gives 341 and is raised to 400.
            cWidth = Convert.ToInt32(UIGlobals.ScreenWidth / 3f);
            cHeight = 300;
            cLeft = 0;
            cTop = UIGlobals.ScreenHeight - cHeight - 45; //offset for compass height
            if (cWidth < 400) { cWidth = 400; }
            WinCanResize = true;
            WinShowTitleBar = true;
            //------------Build Controls
            Create_Controls();
            //------------Window Init
            ListChatPanels = new Dictionary<Guid, GUI_ChatPanel>();
            // Guid's default is Guid.Empty, so without this SetFocus(Guid.Empty) below would
            // return at once and leave the Local panel hidden, because new panels start hidden.
            SessionInputTarget = Guid.NewGuid();     //set to random session to make sure that we do update tab bar on first messenger open
            CreateChatWindow("Local", Guid.Empty);   //Local Chat is always open, only one with Guid.Empty session ID
            SetFocus(Guid.Empty);
            //------------Messages
            MsgFormats = new Dictionary<Enum_ChatMsgType, ChatMessageFormat>();
            MsgFormats.Add(Enum_ChatMsgType.Universe, new ChatMessageFormat(Color.LimeGreen, mName_Server, true));
            MsgFormats.Add(Enum_ChatMsgType.World, new ChatMessageFormat(Color.PaleGreen, mName_Server, true));
            MsgFormats.Add(Enum_ChatMsgType.Standard, new ChatMessageFormat(Color.Silver, string.Empty, false));
            MsgFormats.Add(Enum_ChatMsgType.Error, new ChatMessageFormat(Color.Red, mName_Server, true));
            MsgFormats.Add(Enum_ChatMsgType.Warning, new ChatMessageFormat(Color.Orange, mName_Server, true));
            MsgFormats.Add(Enum_ChatMsgType.FriendNotice, new ChatMessageFormat(Color.CornflowerBlue, mName_Server, true));
            MsgFormats.Add(Enum_ChatMsgType.Info, new ChatMessageFormat(Color.Aquamarine, mName_Server, false));
            MsgFormats.Add(Enum_ChatMsgType.Console, new ChatMessageFormat(Color.LightBlue, mName_Console, false));
            MsgFormats.Add(Enum_ChatMsgType.Debug, new ChatMessageFormat(Color.LightBlue, mName_Debug, false));
            //------------Event Handlers
            Manager.Chat.Event_ChatMessageReceived += OnChatMessage;
            Manager.Messenger.Event_MessengerMessage += OnMessengerMessage;
            // Render area and tiles are built only after all controls exist; the window then
            // starts hidden.
            CalculateRenderArea(true);
            RenderTiles_Generate();
            cVisible = false;
        }

        //==========Methods
        #region UserInterface
        //====================
        private void Create_Controls()
        {
            TopTabBar = new GUI_ButtonBarText(5, 0, 16);
            // Closes the focused messenger tab, or hides the whole window when Local is in front.
            var close_button = new GUI_Button(string.Empty, ButtonType.win_close, Event_ButtonCloseTab);
            close_button.SetAnchorTop(5, 16);
            close_button.SetAnchorRight(5, 16);
            Controls_AddChild(TopTabBar);
            Controls_AddChild(close_button);
        }

        //==========Chat Message Received
        //====================
        internal void OnChatMessage(string sender, string message, Enum_ChatMsgType format)
        {
            // An empty sender is replaced by the header for the message type; the Standard type
            // has an empty header, so such a line has no name.
            var msgLine = GUI_TextMulti.CreateTextLine(sender == string.Empty ?
                                                       MsgFormats[format].Header : sender,
                                                       message,
                                                       MsgFormats[format].IsBold,
                                                       MsgFormats[format].Color);
            // Every chat manager message goes to the Local panel whatever panel has focus, and the
            // line is added on the loop update thread through the task queue.
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(ListChatPanels[Guid.Empty].ChatBox.Data_AddLine, msgLine));
        }

        //==========Messenger Message
        //====================
        internal void OnMessengerMessage(Guid sessionID, string sender, string message, bool isServerMsg)
        {
            // A server message for a session with no panel is dropped; any other message creates a
            // hidden panel whose tab is titled with the sender.
            if (!ListChatPanels.ContainsKey(sessionID))
            {
                if (isServerMsg) return;
                CreateChatWindow(sender, sessionID);
            }

            if (message != string.Empty)
            {
                // Server notices use the bold FriendNotice style, user messages the plain Standard
                // style.
                Enum_ChatMsgType enChatFormat = isServerMsg ? Enum_ChatMsgType.FriendNotice :
                                                              Enum_ChatMsgType.Standard;
                var msgLine = GUI_TextMulti.CreateTextLine(sender,
                                                           message,
                                                           MsgFormats[enChatFormat].IsBold,
                                                           MsgFormats[enChatFormat].Color);
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(ListChatPanels[sessionID].ChatBox.Data_AddLine, msgLine));
                // The tab flashes only when the panel is not the one taking input.
                if (sessionID != SessionInputTarget) ListChatPanels[sessionID].TabButton.EnableFlash = true;
            }
            else //if message empty, open chat panel without printing
            {
                // An empty message is a request to open the session, so its panel is brought to
                // the front instead of printing.
                SetFocus(sessionID);
            }
        }

        //==========Create Chat Panel
        //====================
        private void CreateChatWindow(string header, Guid sessionID)
        {
            //------------Create Controls
            var chatPanel = new GUI_ChatPanel(sessionID, Button_ChatSend);
            chatPanel.SetAnchorLeftRight(5, 2);
            chatPanel.SetAnchorTopBottom(TopTabHeight, 2);
            // Hidden until SetFocus picks it.
            chatPanel.cVisible = false;
            Controls_AddChild(chatPanel);
            //------------Add chat panel
            chatPanel.TabButton = TopTabBar.AddButton(header, TopTabButton);
            // Dictionary.Add throws on a duplicate ID; callers check ContainsKey first, and the
            // Local panel is added once.
            ListChatPanels.Add(sessionID, chatPanel);
        }

        //==========Close Messenger Panel
        //====================
        private void CloseMessengerWindow(Guid sessionID)
        {
            if (sessionID == Guid.Empty) return;    //cannot close the local chat window, only messenger windows
            if (ListChatPanels.ContainsKey(sessionID))
            {
                GUI_ChatPanel chatPanel = ListChatPanels[sessionID];
                // The panel is removed from the window, the dictionary and the tab bar before
                // focus moves back to Local.
                Controls_RemoveChild(chatPanel);
                ListChatPanels.Remove(sessionID);
                TopTabBar.RemoveButton(chatPanel.TabButton);
                SetFocus(Guid.Empty);
            }
        }

        //==========Set Focus
        //====================
        private void SetFocus(Guid sessionID)
        {
            // Nothing to do when this session already has focus.
            if (SessionInputTarget == sessionID) return;

            foreach (GUI_ChatPanel panel in ListChatPanels.Values) panel.cVisible = false;
            // An unknown session ID falls back to Local, so the indexer below always finds a
            // panel.
            SessionInputTarget = ListChatPanels.ContainsKey(sessionID) ? sessionID : Guid.Empty;
            ListChatPanels[SessionInputTarget].cVisible = true;
            // The title shows the tab text of the messenger session, or "Local Chat" for Local.
            cText = SessionInputTarget == Guid.Empty ? "Local Chat" : "Messenger - " + ListChatPanels[SessionInputTarget].TabButton.cText;
            WinInputFocus = ListChatPanels[SessionInputTarget].ChatInput;
        }

        //==========Chat Output Enter
        //====================
        private void Button_ChatSend(IUIControl source)
        {
            GUI_ChatPanel panel = ListChatPanels[SessionInputTarget];
            // Input is trimmed, so text that is only spaces is ignored and left in the box.
            var msg = panel.ChatInput.cText.Trim();
            if (msg == string.Empty) return;

            // Text without a leading "/" goes to local chat when Local is in front, otherwise to
            // the focused messenger session, and the box is cleared.
            if (!msg.StartsWith("/"))
            {
                if (SessionInputTarget == Guid.Empty)
                {
                    Manager.Chat.SendChatMessage(msg);
                }
                else
                {
                    Manager.Messenger.SendMessage(SessionInputTarget, msg);
                }
                panel.ChatInput.cText = string.Empty;
            }
            else
            {
                // The slash is stripped, so "/help" is tested as "help"; the box is cleared only
                // when the command is recognised, so a mistyped command stays for editing.
                if (Manager.Chat.TestChatCommand(msg.Substring(1, msg.Length - 1)))
                {
                    panel.ChatInput.cText = string.Empty;
                }
            }
        }

        //==========Top Tab Button
        //====================
        private void TopTabButton(IUIControl source)
        {
            foreach (GUI_ChatPanel panel in ListChatPanels.Values)
            {
                // Tabs are matched to panels by the tab button's cIndex.
                if (panel.TabButton.cIndex == source.cIndex)
                {
                    SetFocus(panel.SessionID);
                    return;
                }
            }
        }

        //==========Event - Close Tab
        //====================
        private void Event_ButtonCloseTab(IUIControl source)
        {
            if (SessionInputTarget != Guid.Empty)
            {
                CloseMessengerWindow(SessionInputTarget);
            }
            else
            {
                Window_CloseRequest(source);
            }
        }

        //==========Event - Close Window
        //====================
        public override void Window_CloseRequest(IUIControl source)
        {
            // Only hides the window; panels, history and event handlers stay, so messages keep
            // arriving while it is hidden.
            cVisible = false;
        }

        //==========Test Input Focus (when clicking within panel)
        //====================
        public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            bool response = base.InputTest_Click(MousePos, ButtonLeft, ButtonUp);
            if (response)
            {
                // A click the base class handled also gives this window input focus if it does not
                // have it yet.
                if (!WinHasInputFocus)
                {
                    UIGlobals.EventManager.InvokeSetInputFocus(this);
                }
            }
            return response;
        }
        #endregion
    }
}
