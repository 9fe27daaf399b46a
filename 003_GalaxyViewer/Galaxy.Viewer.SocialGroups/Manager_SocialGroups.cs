/*
 * Keeps the viewer's cache of the user's social groups, keyed by group ID, and dispatches
 * social-group packets from the universe connection by packet type; unknown types throw. During
 * the universe DRS step it asks for the user's groups, and the reply fills the cache, keeps any
 * pending invites and completes the DRS task. PostLogin then queues join forms for those invites.
 * Meta, meta-update and member-list requests store a callback under the group ID before sending,
 * and the matching response handler triggers the callbacks for that ID. SocialGroup holds roles,
 * on-demand members and pending meta edits, and SocialGroupMember fetches user details
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.Friends;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using static Galaxy.Viewer.GUI.UIGlobals;
using Galaxy.Viewer.Network;
using Galaxy.Viewer.TaskQueue;
using Galaxy.Viewer.User;

namespace Galaxy.Viewer.SocialGroups
{
	internal class Manager_SocialGroups : ManagerBase
	{
		// Call backs
		internal Delegate_GroupMembershipChange Event_GroupMembershipChange;

		// Data Members
		private readonly Dictionary<Guid, SocialGroup> SocialGroupList;

		// Packet Encoders
		private readonly PEncoder_SocialGroups PacketEncoder;

		// Callbacks.
		private readonly Controller_Callbacks Callbacks_GroupMetaRequests;
		/// <summary>
		/// Stored under the request's GroupID and triggered by the reply's GenericID, so the server
		/// must echo the group ID there.
		/// </summary>
		private readonly Controller_Callbacks Callbacks_GroupMetaUpdates;
		/// <summary>
		/// Stored per group ID and triggered only when the member-list reply names a group already
		/// in SocialGroupList.
		/// </summary>
		private readonly Controller_Callbacks Callbacks_GroupMemberList;

		// Login Invitations
		private Net_SocialGroupInvite[] LoginInvites;


		internal Manager_SocialGroups()
		{
			SocialGroupList = new Dictionary<Guid, SocialGroup>();
			Callbacks_GroupMemberList = new Controller_Callbacks();
			Callbacks_GroupMetaRequests = new Controller_Callbacks();
			Callbacks_GroupMetaUpdates = new Controller_Callbacks();
			PacketEncoder = new PEncoder_SocialGroups();
		}

		internal override void Initialize()
		{
			Manager.Network.Subscribe_UniversePackets(Enum_Service.SocialGroups, Handle_UniversePacket);

			// Registers Universe_DRSRequest as a step of the universe DRS sequence.
			// Network_ReturnGroupList reports that step complete.
			Manager.Gatekeeper.DRS_Universe.Subscribe(1, Enum_DRSOrder.Normal, Universe_DRSRequest);
		}

		private void Universe_DRSRequest()
		{
			// Header-only packet with no body; the request carries nothing beyond its type.
			NetworkPacket pSend = new NetworkPacket(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2C_UsersGroups, GalaxyPacket.HEADER_SIZE);

			Manager.Network.Universe_Send(pSend);
		}

		internal override void PostLogin()
		{
			if (LoginInvites.Length > 0)
			{
				// The forms are opened from a loop-update task rather than directly from
				// PostLogin.
				Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(ShowInvitesFromLogin));
			}
		}
		private void ShowInvitesFromLogin(BaseTaskEventArgs e)
		{
			foreach (Net_SocialGroupInvite pInvite in LoginInvites)
			{
				Manager.GUI.Form_Open(new Form_JoinGroup(pInvite.GroupID, pInvite));
			}
			LoginInvites = null;
		}

		/// <summary>
		/// Several packet types share one value for the outgoing request and the incoming reply.
		/// For example, C2S_SendInvite arrives as a received invite and is also sent back as the
		/// user's answer.
		/// </summary>
		private void Handle_UniversePacket(NetworkPacket packet)
		{
			switch ((Enum_GroupPackets)packet.PacketType)
			{
				case Enum_GroupPackets.C2C_UsersGroups:
					Network_ReturnGroupList(packet);
					return;
				case Enum_GroupPackets.C2C_GroupMeta:	// Returns group meta data
					Network_GroupMeta(packet);
					return;
				case Enum_GroupPackets.C2S_UpdateMeta:
					Network_MetaUpdate(packet);
					return;
				case Enum_GroupPackets.S2C_SearchResult:
					Network_SocialGroupSearch(packet);
					return;
				case Enum_GroupPackets.C2S_CreateGroup:
					Network_CreateGroupResponse(packet);
					return;
				case Enum_GroupPackets.LeaveGroup:
					Network_LeaveGroup(packet);
					return;
				case Enum_GroupPackets.S2C_MemberList:       // Returns list of group members
					Network_MemberList(packet);
					return;
				case Enum_GroupPackets.C2S_CreateInvite:
					Network_CreateInvite(packet);
					return;
				case Enum_GroupPackets.C2S_SendInvite:
					Network_ReceiveInvite(packet);
					return;
				case Enum_GroupPackets.C2S_KickGroupUser:
					Network_KickMemberResponse(packet);
					return;
				default:
					throw new Exception("Social groups Manager received unidentified message type: " + packet.PacketType);
			}
		}

		private void Network_ReturnGroupList(NetworkPacket packet)
		{
			// For each group in the reply: a cached group with JustLeft or JustRemoved fires the
			// event and is dropped. An uncached group with neither flag is built, added and
			// announced. A cached group with no flags is left unchanged, and an uncached group
			// with either flag is ignored.
			Net_SocialGroupList pSGroups = PacketEncoder.ReadResponse_UsersSocialGroups(packet);

			foreach (Net_SocialGroup pData in pSGroups.SocialGroupList)
			{
				SocialGroupFlags pFlags = new SocialGroupFlags(pData.NetFlags);

				if (SocialGroupList.ContainsKey(pData.GroupID))
				{
					if (pFlags.JustLeft || pFlags.JustRemoved)
					{
						// The event fires before removal, so subscribers still get the cached
						// SocialGroup instance.
						Event_GroupMembershipChange?.Invoke(SocialGroupList[pData.GroupID], pFlags);
						SocialGroupList.Remove(pData.GroupID);
					}
				}
				else if (!pFlags.JustLeft && !pFlags.JustRemoved)				// Don't handle if already left or removed.
				{
					SocialGroup pNewGroup = new SocialGroup(pData);
					// The role list covers all groups in the reply, so only roles with a matching
					// GroupID are attached.
					foreach (Net_SocialGroupRole pRoleData in pSGroups.SocialGroupRoles)
					{
						if (pRoleData.GroupID == pData.GroupID)
						{
							pNewGroup.AddGroupRole(pRoleData);
						}
					}
					
					SocialGroupList.Add(pData.GroupID, pNewGroup);

					Event_GroupMembershipChange?.Invoke(pNewGroup, pFlags);
				}
			}
			// Replaces any earlier invites; PostLogin reads them later.
			LoginInvites = pSGroups.SocialGroupInvites;

			// The DRS step is reported successful whatever the reply contained.
			Manager.Gatekeeper.UniverseDRS_TaskComplete(true, string.Empty);
		}
		private void Network_GroupMeta(NetworkPacket packet)
		{
			NetResponse_GroupMeta pResult = PacketEncoder.ReadResponse_SGroupMeta(packet);

			Callbacks_GroupMetaRequests.TriggerCallbacks(pResult.GroupID, pResult);
		}
		private void Network_MetaUpdate(NetworkPacket packet)
		{
			NetResponse_Generic pResult = PacketEncoder.ReadResponse_Generic(packet);

			Callbacks_GroupMetaUpdates.TriggerCallbacks(pResult.GenericID, pResult);
		}
		private void Network_CreateGroupResponse(NetworkPacket packet)
		{
			NetResponse_Generic pResult = PacketEncoder.ReadResponse_Generic(packet);

			// The result is applied only if the create-group form is still open; otherwise it is
			// dropped.
			Form_CreateGroup pControl = Manager.GUI.Form_GetInstance(Form_CreateGroup.form_name) as Form_CreateGroup;
			if (pControl != null)
			{
				if (pResult.ResultCode == Enum_NetworkResponse.Success)
				{
					// Success closes the form; any other code is passed to the form to display.
					pControl.Window_CloseRequest(pControl);
				}
				else
				{
					pControl.CreateError(pResult.ResultCode);
				}
			}
		}
		private void Network_LeaveGroup(NetworkPacket packet)
		{
			NetResponse_Generic pResult = PacketEncoder.ReadResponse_Generic(packet);

			if (pResult.ResultCode == Enum_NetworkResponse.Success)
			{
				// Indexer lookup: the group must be cached, or a KeyNotFoundException is thrown.
				SocialGroup pGroup = SocialGroupList[pResult.GenericID];

				// Builds flags with only JustLeft set, matching what the group-list reply reports
				// for a left group.
				SocialGroupFlags pFlags = new SocialGroupFlags { JustLeft = true };
				Event_GroupMembershipChange?.Invoke(pGroup, pFlags);

				SocialGroupList.Remove(pGroup.Meta.GroupID);
			}
			else
			{
				Manager.GUI.PopNotes.Create("Unable to leave group!", UITheme.ClipManager.ico_lrg_group);
			}
		}
		private void Network_MemberList(NetworkPacket packet)
		{
			NetResponse_SocialGroupMembers pResult = PacketEncoder.ReadResponse_MemberList(packet);

			if (SocialGroupList.ContainsKey(pResult.GroupID))
			{
				SocialGroup pGroup = SocialGroupList[pResult.GroupID];
				// The list is cleared first because AddGroupMemberData uses Dictionary.Add, which
				// throws on a duplicate UserID.
				pGroup.GroupMembers.Clear();

				foreach (Net_SGroupMember pMember in pResult.Members)
				{
					pGroup.AddGroupMemberData(pMember);
				}

				// Callbacks receive the updated SocialGroup, not the raw reply.
				Callbacks_GroupMemberList.TriggerCallbacks(pResult.GroupID, pGroup);
			}
		}

		private void Network_CreateInvite(NetworkPacket packet)
		{
			NetResponse_Generic pResult = PacketEncoder.ReadResponse_Generic(packet);

			// Only Success, PermsGroupRole and KeyExists produce a note; other codes are silent.
			if (pResult.ResultCode == Enum_NetworkResponse.Success)
			{
				Manager.GUI.PopNotes.Create("Group Invitation Sent!", UITheme.ClipManager.ico_lrg_group);
			}
			else if (pResult.ResultCode == Enum_NetworkResponse.PermsGroupRole)
			{
				Manager.GUI.PopNotes.Create("Invite Failed.\nYou do not have group permissions to invite members!", UITheme.ClipManager.ico_lrg_group);
			}
			else if (pResult.ResultCode == Enum_NetworkResponse.KeyExists)
			{
				Manager.GUI.PopNotes.Create("Invite Failed.\nUser is already a group member!", UITheme.ClipManager.ico_lrg_group);
			}
		}
		private void Network_ReceiveInvite(NetworkPacket packet)
		{
			Net_SocialGroupInvite pInvite = PacketEncoder.ReadRequest_SendInvite(packet);

			// Opened directly in the network handler, unlike login invites, which go through the
			// task queue.
			Manager.GUI.Form_Open(new Form_JoinGroup(pInvite.GroupID, pInvite));
		}
		private void Network_KickMemberResponse(NetworkPacket packet)
		{
			NetResponse_Generic pResult = PacketEncoder.ReadResponse_Generic(packet);
			if (pResult.ResultCode == Enum_NetworkResponse.Success)
			{
				Manager.GUI.PopNotes.Create("Group member kicked from group", UITheme.ClipManager.ico_lrg_group);
			}
			else if (pResult.ResultCode == Enum_NetworkResponse.PermsGroupRole)
			{
				Manager.GUI.PopNotes.Create("Kick Failed.\nYou do not have group permissions to kick members!", UITheme.ClipManager.ico_lrg_group);
			}
			else
			{
				Manager.GUI.PopNotes.Create("Failed to kick member from group", UITheme.ClipManager.ico_lrg_group);
			}
		}

		private void Network_SocialGroupSearch(NetworkPacket packet)
		{
			NetResponse_SocialGroupSearch Results = PacketEncoder.ReadResponse_SocialGroupSearch(packet);

			// Search results reach the search manager on a loop update.
			Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Manager.Search.Results_SocialGroups, Results));
		}

		internal SocialGroup GetMyGroup(Guid groupID)
		{
			if (SocialGroupList.ContainsKey(groupID))
			{
				return SocialGroupList[groupID];
			}

			return null;
		}
		internal void RequestGroupMeta(Guid groupID, TaskQueueDelegate callback)
		{
			NetRequest_Generic pRequest = new NetRequest_Generic(groupID);

			// The callback is stored before sending, so it is already registered when the reply is
			// handled.
			Callbacks_GroupMetaRequests.StoreCallback(groupID, callback);
			Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2C_GroupMeta, pRequest));
		}
		internal void UpdateGroupMeta(NetRequest_GroupMetaUpdate pRequest, TaskQueueDelegate callback)
		{
			Callbacks_GroupMetaUpdates.StoreCallback(pRequest.GroupID, callback);
			Manager.Network.Universe_Send(PacketEncoder.BuildRequest_UpdateMeta(pRequest));
		}

		internal void RequestMembershipList(Guid groupID, TaskQueueDelegate callback)
		{
			Callbacks_GroupMemberList.StoreCallback(groupID, callback);

			NetRequest_Generic pRequest = new NetRequest_Generic(groupID);
			// Sent with the S2C_MemberList type, which is also the type of the reply.
			Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.S2C_MemberList, pRequest));
		}

		internal void RequestCreateGroup(Guid requestID, string name, string description)
		{
			NetRequest_CreateGroup Request = new NetRequest_CreateGroup
			{
				RequestID = requestID,
				GroupName = name,
				Description = description
			};
			Manager.Network.Universe_Send(PacketEncoder.BuildRequest_CreateGroup(Request));
		}

		internal void RequestLeaveGroup(Guid groupID)
		{
			// The group must be cached, because its name is read through the indexer. The
			// NetRequest_Generic passback is the packet body later sent by MsgBox_LeaveConfirm.
			Form_MessageBox pBox = new Form_MessageBox(
				"Leave Social Group",
				$"Are you sure you want to leave the group '{SocialGroupList[groupID].Meta.Name}'?",
				Enum_MsgBoxButtons.YesNo,
				MsgBox_LeaveConfirm)
			{
				SetPassbackObject = new NetRequest_Generic(groupID)
			};
			pBox.Show();
		}
		private void MsgBox_LeaveConfirm(MessageBoxArgs e)
		{
			// Only Yes sends the leave request; any other result does nothing.
			if (e.MessageBoxResult == Enum_MsgBoxResult.Yes)
			{
				NetRequest_Generic pRequest = e.PassBackObject as NetRequest_Generic;
				Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.LeaveGroup, pRequest));
			}
		}
		internal void SendGroupInvitation(Guid groupID, Guid roleID, Guid userID)
		{
			NetRequest_CreateSGroupInvite pRequest = new NetRequest_CreateSGroupInvite
			{
				GroupID = groupID,
				RoleID = roleID,
				UserID = userID
			};
			Manager.Network.Universe_Send(PacketEncoder.BuildRequest_CreateInvite(pRequest));
		}
		internal void JoinGroupUserResponse(Guid groupID, Net_SocialGroupInvite pInvite, bool accept)
		{
			// A null invite sends nothing. Accept maps to Success and decline to
			// TargetUserDeclined, both keyed by the invite's InviteID.
			if (pInvite != null)
			{
				NetResponse_Generic pResponse = new NetResponse_Generic(pInvite.InviteID, accept ? Enum_NetworkResponse.Success : Enum_NetworkResponse.TargetUserDeclined);
				Manager.Network.Universe_Send(PacketEncoder.BuildResponse_Generic(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2S_SendInvite, pResponse));
			}
		}

		/// <summary>
		/// Sends the request only; SocialGroup.KickMember removes the member from the local list
		/// first.
		/// </summary>
		internal void KickGroupMember(Guid groupID, Guid targetID)
		{
			NetRequest_KickMember pRequest = new NetRequest_KickMember
			{
				GroupID = groupID,
				MemberID = targetID
			};
			Manager.Network.Universe_Send(PacketEncoder.BuildRequest_KickUser(pRequest));
		}

		internal void SearchByName(string term)
		{
			// Requests the first page of at most 50 matches.
			NetRequest_GenericSearch pRequest = new NetRequest_GenericSearch
			{
				SearchTerm = term,
				PageStart = 0,
				PageLength = 50
			};

			Manager.Network.Universe_Send(PacketEncoder.BuildRequest_GenericSearch(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.S2C_SearchResult, pRequest));
		}
	}

	/// <summary>
	/// Cached group: server meta, the user's roles in it, and members once requested. It also holds
	/// the state of one pending meta edit.
	/// </summary>
	internal class SocialGroup
	{
		internal Net_SocialGroup Meta;

		internal readonly Dictionary<Guid, SocialGroupRole> GroupRoles;
		/// <summary>
		/// Filled by Manager_SocialGroups.Network_MemberList, which clears it before each load.
		/// </summary>
		internal readonly Dictionary<Guid, SocialGroupMember> GroupMembers;			// Loaded On-Demand.

		/// <summary>
		/// Pending edit state, set by UpdateMeta and read by OnThumbGenerated and OnMetaUpdated.
		/// </summary>
		private Delegate_GenericCallbackBool Callback_MetaEditResult;
		private NetRequest_GroupMetaUpdate pMetaUpdate;

		private const int ThumbSize = 32;

		internal SocialGroup(Net_SocialGroup netData)
		{
			GroupRoles = new Dictionary<Guid, SocialGroupRole>();
			GroupMembers = new Dictionary<Guid, SocialGroupMember>();

			Meta = netData;
		}

		internal void AddGroupRole(Net_SocialGroupRole socialGroupRole)
		{
			SocialGroupRole pRole = new SocialGroupRole(socialGroupRole.RoleID, socialGroupRole.Powers)
				{ Title = socialGroupRole.Title, Description = socialGroupRole.Description, JoinDate = socialGroupRole.JoinDate };

			// Dictionary.Add throws if the same RoleID is added twice.
			GroupRoles.Add(socialGroupRole.RoleID, pRole);
		}
		internal void AddGroupMemberData(Net_SGroupMember member)
		{ 
			GroupMembers.Add(member.UserID, new SocialGroupMember(member));
		}

		internal bool CheckPowers(Enum_SocialGroupPowers power)
		{
			// True if any role with a JoinDate above zero grants the power; roles with JoinDate 0
			// are skipped.
			foreach (SocialGroupRole pRole in GroupRoles.Values)
			{
				if (pRole.JoinDate > 0 && pRole.CheckPowers(power))
				{
					return true;
				}
			}
			return false;
		}
		internal void CreateUserInvitation()
		{
			Form_UserPicker pPicker = new Form_UserPicker(Event_UserPickerClosed);
			Manager.GUI.Form_Open(pPicker);
		}
		private void Event_UserPickerClosed(IUIControl source)
		{
			Form_UserPicker pPicker = source as Form_UserPicker;

			// Invites the picked user with the first role found that has Role_Public. If no role
			// has it, or no user was picked, nothing is sent.
			if (pPicker.SelectedUser != null)
			{
				foreach (SocialGroupRole pRole in GroupRoles.Values)
				{
					if (pRole.CheckPowers( Enum_SocialGroupPowers.Role_Public))
					{
						Manager.SocialGroups.SendGroupInvitation(Meta.GroupID, pRole.RoleID, pPicker.SelectedUser.UserID);
						return;
					}
				}
			}
		}

		internal void KickMember(Guid targetID)
		{
			// The member is removed locally before the server replies.
			if (GroupMembers.ContainsKey(targetID))
			{
				GroupMembers.Remove(targetID);
			}
			Manager.SocialGroups.KickGroupMember(Meta.GroupID, targetID);
		}

		internal void UpdateMeta(string description, bool openJoin, byte rating, Guid finalImageID, Delegate_GenericCallbackBool callback, Asset_Texture texture)
		{
			// A thumbnail is generated only for a new, non-empty image. Example: Meta.ImageID A
			// and finalImageID B generate a thumbnail; finalImageID A resends the current ThumbID;
			// Guid.Empty clears both IDs.
			bool pImageChange = (Meta.ImageID != finalImageID) && finalImageID != Guid.Empty;
			Callback_MetaEditResult = callback;

			pMetaUpdate = new NetRequest_GroupMetaUpdate(Meta.GroupID)
			{
				Description = description,
				ImageID = finalImageID,
				OpenJoin = openJoin,
				Rating = rating,
				ThumbID = Meta.ThumbID
			};

			if (pImageChange)
			{
				ThumbnailGenerator pGenerator = new ThumbnailGenerator(ThumbSize);
				// The texture argument is used only on this path. OnThumbGenerated sends the
				// update once the thumbnail exists.
				pGenerator.GenerateSafe(finalImageID, texture.GetTexture, OnThumbGenerated);
			}
			else
			{
				if (finalImageID == Guid.Empty)
				{
					pMetaUpdate.ThumbID = Guid.Empty;
				}

				Manager.SocialGroups.UpdateGroupMeta(pMetaUpdate, OnMetaUpdated);
			}
		}
		private void OnMetaUpdated(BaseTaskEventArgs e)
		{
			// The local Meta is changed only on Success, and only from the stored request, so a
			// failed update leaves the cache as it was.
			bool pResult = (e.RequestObject as NetResponse_Generic).ResultCode == Enum_NetworkResponse.Success;

			if (pResult)
			{
				Meta.ImageID = pMetaUpdate.ImageID;
				Meta.ThumbID = pMetaUpdate.ThumbID;
				Meta.Description = pMetaUpdate.Description;
				Meta.Rating = pMetaUpdate.Rating;
				Meta.OpenJoin = pMetaUpdate.OpenJoin;

				// Update the group thumbnail on the main Contacts form.
				Form_Contacts pMyGroups = Manager.GUI.Form_GetInstance(Form_Contacts.form_name) as Form_Contacts;
				// The Contacts form thumbnail is refreshed only if that form is open.
				pMyGroups?.UpdateGroupThumbnail(Meta.GroupID, Meta.ThumbID);
			}
			
			Manager.GUI.PopNotes.Create(pResult ? "Update Group Complete!" : "Update Group Failed!", UITheme.ClipManager.ico_lrg_group);
			// The caller's callback receives Guid.Empty with the result.
			Callback_MetaEditResult?.Invoke(Guid.Empty, pResult);
		}
		private void OnThumbGenerated(BaseTaskEventArgs e)
		{
			ThumbnailGenerator pGenerator = e.RequestObject as ThumbnailGenerator;

			// An empty FinalAssetID means generation failed: no update is sent and the callback
			// reports false.
			if (pGenerator.FinalAssetID != Guid.Empty)
			{
				pMetaUpdate.ThumbID = pGenerator.FinalAssetID;
				Manager.SocialGroups.UpdateGroupMeta(pMetaUpdate, OnMetaUpdated);
			}
			else
			{
				Manager.GUI.PopNotes.Create("Error generating thumbnail image", UITheme.ClipManager.ico_lrg_group);
				Callback_MetaEditResult?.Invoke(Guid.Empty, false);
			}
			// The generator is disposed on both paths, after its FinalAssetID has been read.
			pGenerator.Dispose();
		}
		internal static string GetRatingString(byte rating)
		{
			// Enum ToString: a byte with no named Enum_SocialRating value gives its number as
			// text.
			return ((Enum_SocialRating)rating).ToString();
		}
	}

	/// <summary>
	/// Member entry whose user details arrive asynchronously after construction.
	/// </summary>
	internal class SocialGroupMember
	{
		internal Net_SGroupMember Membership;
		internal Net_UserData UserInfo;
		internal GUI_ListItemUser ListItem;

		/// <summary>
		/// Shows "Loading..." until the user info callback has set UserInfo.
		/// </summary>
		internal string UserName => UserInfo != null ? UserInfo.UserName : "Loading...";

		internal SocialGroupMember(Net_SGroupMember member)
		{
			Membership = member;
			// Each construction issues a user info request, so loading a member list requests
			// details for every member.
			Manager.Users.RequestUserInfo(member.UserID, Event_UserInfoCallback);
		}
		private void Event_UserInfoCallback(BaseTaskEventArgs e)
		{
			UserInfo = e.RequestObject as Net_UserData;
			// If ListItem is assigned after this callback has run, this code does not set its
			// name.
			if (ListItem != null)
			{
				ListItem.SetName(UserInfo.UserName, Membership.Online);
			}
		}
	}
}
