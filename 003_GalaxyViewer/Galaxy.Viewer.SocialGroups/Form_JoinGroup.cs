/*
 * Shows a group's picture, name and description, either as a plain join view or as an invitation
 * to answer. The constructor raises a wait cursor and disables both buttons. Opening the window
 * requests the group's metadata, and the callback fills the text boxes, enables the buttons and
 * drops the wait cursor. Either button closes the window, and only when an invitation was given
 * does it first send the accept or refuse answer to the social-groups manager.
 */
using System;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Assets;
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Viewer.SocialGroups
{
	public class Form_JoinGroup : UIWindow
	{
		private Guid WaitToken;
		private const int ImageWidth = 400;
		private const int ImageHeight = 300;

		internal static string form_name = "SGJoin";
		private GUI_Button Button_Close;
		private GUI_Button Button_Join;
		private GUI_ImageBox UI_ImageBox;
		private GUI_TextBox Texbox_Name;
		private GUI_TextMultiEdit Texbox_Description;

		readonly Guid GroupID;
		readonly Net_SocialGroupInvite Invitation;
		readonly bool IsInvite;

		internal Form_JoinGroup(Guid groupID, Net_SocialGroupInvite invite) : base(true)
		{
			Invitation = invite;
			GroupID = groupID;

			// A null invite means a plain join view; this flag picks the title and the close
			// button's label.
			IsInvite = invite != null;
			WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
			// Appending the group ID in "N" form (32 hex digits, no hyphens) gives each group its
			// own window name.
			cName = form_name + groupID.ToString("N");
			cText = IsInvite ? "Group Invitation" : "Join Group";
			cWidth = 800;
			cHeight = 420;
			cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
			cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);
			WinShowTitleBar = true;
			WinSingleInstance = true;

			Create_Controls();
			CalculateRenderArea(true);
			RenderTiles_Generate();
		}

		private void Create_Controls()
		{
			string _btnClose = IsInvite ? "Refuse" : "Close";
			Button_Close = new(_btnClose, ButtonType.standard, ButtonEvent_Cancel);
			Button_Join = new("Join", ButtonType.standard, ButtonEvent_JoinGroup);
			Button_Close.SetAnchorRight(120, 100);
			Button_Close.SetAnchorBottom(10, 32);
			Button_Join.SetAnchorRight(10, 100);
			Button_Join.SetAnchorBottom(10, 32);
			// Both buttons stay disabled until OnGroupMetaReturn has filled in the group data.
			Button_Join.cEnabled = false;
			Button_Close.cEnabled = false;

			var _img = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_profile_blank, Manager_Assets.PathData);
			UI_ImageBox = new(_img.GetTexture, _img.GetTexture.Bounds, true, false);
			UI_ImageBox.SetAnchorDefault(20, 20, ImageWidth, ImageHeight);

			Texbox_Name = new("<Group Name>");
			// The text column starts at x=440: the 20-pixel margin, plus the 400-pixel image, plus
			// another 20.
			Texbox_Name.SetAnchorDefault(440, 20, 340, 20);
			Texbox_Name.MaxLength = 100;

			Texbox_Description = new(true);
			Texbox_Description.SetAnchorTop(60, 100);
			Texbox_Description.SetAnchorLeftRight(440, 20);

			Controls_AddChild(Button_Close);
			Controls_AddChild(Button_Join);
			Controls_AddChild(UI_ImageBox);
			Controls_AddChild(Texbox_Name);
			Controls_AddChild(Texbox_Description);
		}

		public override void OnWindowOpen()
		{
			Manager.SocialGroups.RequestGroupMeta(GroupID, OnGroupMetaReturn);
		}

		private void OnGroupMetaReturn(BaseTaskEventArgs e)
		{
			var _netPacket = e.RequestObject as NetResponse_GroupMeta;
			Texbox_Name.cText = _netPacket.Meta.Name;
			Texbox_Description.cText = _netPacket.Meta.Description;
			Button_Join.cEnabled = true;
			Button_Close.cEnabled = true;
			// Releases the token taken in the constructor once the data is shown.
			Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
		}

		public override void Window_CloseRequest(IUIControl source)
		{
			// Also removed here, so closing the window before the metadata arrives does not leave
			// the wait cursor raised.
			Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
			Manager.GUI.Form_Close(this);
		}

        #region "Button Events"

        private void ButtonEvent_JoinGroup(IUIControl source)
        {
			UserResponse(true);
		}

		private void ButtonEvent_Cancel(IUIControl source)
		{
			UserResponse(false);
		}

		private void UserResponse(bool isAccept)
		{
			if (Invitation != null)
				Manager.SocialGroups.JoinGroupUserResponse(Invitation.GroupID, Invitation, isAccept);

			Window_CloseRequest(this);
		}

		#endregion
	}
}
