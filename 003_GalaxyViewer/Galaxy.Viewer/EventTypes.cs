/*
 * Event delegates declared across several namespaces: chat and console commands, bank balance
 * changes, friend status, social group membership, messenger messages and raw network packets.
 */
using Galaxy.Common.Utils;
using System;

namespace Galaxy.Viewer.Chat
{
	internal delegate void Delegate_ChatMessageReceived(string from, string message, Enum_ChatMsgType format);
	internal delegate void Delegate_ConsoleCommand(string[] cmd);
}

namespace Galaxy.Viewer.Economy
{
	/// <summary>
	/// Balances are unsigned; the display string is passed alongside the two raw values.
	/// </summary>
	internal delegate void Delegate_BankBalanceChanged(uint prevBalance, uint newBalance, string display);
}

namespace Galaxy.Viewer.Friends
{
	internal delegate void Delegate_FriendStatusChange(FriendInfo friend, string message);
}

namespace Galaxy.Viewer.SocialGroups
{
	internal delegate void Delegate_GroupMembershipChange(SocialGroup socialGroup, SocialGroupFlags netFlags);
}

namespace Galaxy.Viewer.Messenger
{
	internal delegate void Delegate_MessengerMessage(Guid sessionID, string sender, string message, bool isServerMsg);
}

namespace Galaxy.Viewer.Network
{
	internal delegate void Delegate_NetworkPacket(Galaxy.Common.Network.NetworkPacket packet);
}
