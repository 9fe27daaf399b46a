/*
 * Builds a chat panel for one session: a multi-line history box above a one-line text input and a
 * Say button. The constructor creates and anchors the children, but they are attached, laid out
 * and given render tiles only once the panel is added to a parent.
 */
using System;

namespace Galaxy.Viewer.GUI.Controls {
    public class GUI_ChatPanel : GUI_Panel {
        public Guid SessionID;
        public GUI_TextMulti ChatBox;
        public GUI_TextBox ChatInput;
        public GUI_Button ChatSend;
        public GUI_Button TabButton;

        /// <summary>
        /// Pressing Return in the input and clicking Say both invoke the same eventChatSend
        /// delegate.
        /// </summary>
        public GUI_ChatPanel(Guid sessionID, Delegate_ControlEvent eventChatSend) : base(string.Empty, false) {
            SessionID = sessionID;

            // Panel contents
            ChatBox = new GUI_TextMulti(false, 75);
            ChatBox.SetAnchorLeftRight(0, 0);
            // A bottom offset of 37 is the input row's 5 offset plus its 32 height, so the history
            // box ends where the input row begins.
            ChatBox.SetAnchorTopBottom(5, 37);

            // Text input
            ChatInput = new GUI_TextBox();
            ChatInput.SetAnchorLeftRight(2, 110);
            ChatInput.SetAnchorBottom(5, 32);
            ChatInput.Event_OnReturn += eventChatSend;

            // Send button
            ChatSend = new GUI_Button("Say", ButtonType.standard, eventChatSend);
            ChatSend.SetAnchorRight(5, 100);
            ChatSend.SetAnchorBottom(5, 32);
        }

        public override void AddedToParent() {
            Controls_AddChild(ChatInput);
            Controls_AddChild(ChatBox);
            Controls_AddChild(ChatSend);

            CalculateRenderArea(true);
            RenderTiles_Generate();
        }
    }
}
