/*
 * Holds two immutable value pairs used by the chat code. ChatMessageFormat bundles a colour, a
 * header string and a bold flag describing how a message is shown. ChatConsoleCommand pairs a
 * trigger string with the delegate to run. All values are set once in the constructors and exposed
 * through get-only properties.
 */
using Galaxy.Viewer.Chat;

using Galaxy.Common.Network;

using Galaxy.Viewer.GUI;
using Galaxy.Common.Utils;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.Chat
{
    internal struct ChatMessageFormat
    {
        internal ChatMessageFormat(Color color, string header, bool isBold)
        {
            this.Header = header;
            this.Color = color;
            this.IsBold = isBold;
        }

        internal string Header { get; }
        internal Color Color { get; }
        internal bool IsBold { get; }
    }

    internal class ChatConsoleCommand
    {
        public ChatConsoleCommand(string trigger, Delegate_ConsoleCommand commandDelegate)
        {
            this.Command_Trigger = trigger;
            this.Command_Delegate = commandDelegate;
        }

        public string Command_Trigger { get; }
        public Delegate_ConsoleCommand Command_Delegate { get; }
    }
}
