/*
 * Passes chat between the network and the UI through Event_ChatMessageReceived. Initialize
 * registers for Chat service world packets; each packet is decoded and queued so that the event is
 * raised on the loop update thread. PrintChatMessage lets other code print local notices, raising
 * the event at once on the loop thread and queueing it from any other thread. Outgoing text is
 * encoded and sent to the planet server, and console commands registered with Command_Add are
 * matched by TestChatCommand.
 */
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Friends;
using Galaxy.Viewer.Network;
using System;
using System.Collections.Generic;

namespace Galaxy.Viewer.Chat
{
    //==================================================================Chat Manager
    internal class Manager_Chat : ManagerBase
    {
        private readonly PEncoder_Chat PacketEncoder;

        //==========Events
        internal Delegate_ChatMessageReceived Event_ChatMessageReceived;

        //==========Commands
        private readonly List<ChatConsoleCommand> ListConsoleCommands;

        //==========Constructor
        internal Manager_Chat()
        {
            PacketEncoder = new PEncoder_Chat();
            ListConsoleCommands = new List<ChatConsoleCommand>();
        }

        //==========ManagerBase Methods
        //====================
        internal override void Initialize()
        {
            // Until Initialize runs, no chat packets or friend notices are received.
            Manager.Network.Subscribe_WorldPackets(Enum_Service.Chat, Handle_WorldPacket);
            Manager.Friends.Event_FriendStatusChange += OnFriendStatusChange;
        }

        //==========Packet In
        //====================
        private void Handle_WorldPacket(NetworkPacket packet)
        {
            if (packet.PacketType == (byte)Enum_PackChat.ChatTextToServer)
            {
                Network_ChatMessageIn(packet);
            }
            else
            {
                // Any other packet type for the Chat service throws.
                throw new Exception("Chat Manager received unidentified message type: " + packet.PacketType);
            }
        }

        //==========Packet In Handler
        //====================
        private void Network_ChatMessageIn(NetworkPacket packet)
        {
            Net_ChatMessage msg = PacketEncoder.Read_ChatMessage_ToViewer(packet);
            // Decoded messages are handled by the private PrintChatMessage overload, which reads
            // the Net_ChatMessage back from PassObject.
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(PrintChatMessage, msg));
        }

        //==========Print Message
        //====================
        internal void PrintChatMessage(Enum_ChatMsgType enMsgType, string message)
        {
            // The event is raised directly on the loop thread; from any other thread the message
            // is wrapped and queued, so subscribers always run on the loop thread.
            if (Manager.TaskQueue.CallingThreadID == Enum_Thread.Loop) //only call event is invoke is on render thread
            {
                // Local notices have an empty sender, so the UI shows the header for the message
                // type instead.
                Event_ChatMessageReceived?.Invoke(string.Empty, message, enMsgType);
            }
            else
            {
                var outMsg = new Net_ChatMessage
                {
                    MsgFrom = string.Empty,
                    MsgType = enMsgType,
                    MsgText = message
                };
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(PrintChatMessage, outMsg));
            }
        }

        //==========Print Message
        //====================
        private void PrintChatMessage(BaseTaskEventArgs e)
        {
            var outMsg = e.PassObject as Net_ChatMessage;
            Event_ChatMessageReceived?.Invoke(outMsg.MsgFrom, outMsg.MsgText, outMsg.MsgType);
        }

        //==========Send Message
        //====================
        internal void SendChatMessage(string message)
        {
            // Only the text is set; the message type and sender keep their defaults.
            var outMsg = new Net_ChatMessage { MsgText = message };
            Manager.Network.Planet_Send(PacketEncoder.Build_ChatMessage_ToServer(outMsg), false);
        }

        //==========Commands
        //====================
        internal void Command_Add(string strTrigger, Delegate_ConsoleCommand commandEvent)
        {
            // Duplicate triggers are allowed, but only the first one added is ever run.
            ListConsoleCommands.Add(new ChatConsoleCommand(strTrigger, commandEvent));
        }

        //====================
        internal bool TestChatCommand(string message)
        {
            foreach (ChatConsoleCommand chatCmd in ListConsoleCommands)
            {
                // The whole text after the slash must equal the trigger exactly, so "help me" does
                // not match "help"; the command is called with an empty argument array.
                if (chatCmd.Command_Trigger == message)
                {
                    chatCmd.Command_Delegate(Array.Empty<string>());
                    return true;
                }
            }
            // An unknown command prints an error to local chat and returns false, so the chat
            // window keeps the typed text.
            PrintChatMessage(Enum_ChatMsgType.Error, "Command was not recognised");
            return false;
        }

        //==========Friend Status Change
        //====================
        private void OnFriendStatusChange(FriendInfo friend, string message)
        {
            //only print to local chat window if alert setting is true
            if (!friend.LoginBlockAlerts)
            {
                // Friend notices go to local chat as bold FriendNotice lines.
                PrintChatMessage(Enum_ChatMsgType.FriendNotice, message);
            }
        }
    }
}
