// Stand-in for Galaxy's universe server: the social groups service, groups, roles, invites and kicks.
using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_SocialGroups GroupsEncoder = new PEncoder_SocialGroups();
        private readonly Dictionary<Guid, Group> Groups = new Dictionary<Guid, Group>();

        private void Groups_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_GroupPackets)packet.PacketType)
            {
                case Enum_GroupPackets.C2S_CreateGroup: Groups_Create(session, GroupsEncoder.ReadRequest_CreateGroup(packet)); break;
                case Enum_GroupPackets.C2C_GroupMeta: Groups_Meta(session, GroupsEncoder.ReadRequest_Generic(packet).GenericID); break;
                case Enum_GroupPackets.C2S_UpdateMeta: Groups_UpdateMeta(session, GroupsEncoder.ReadRequest_UpdateMeta(packet)); break;
                case Enum_GroupPackets.S2C_MemberList: Groups_Members(session, GroupsEncoder.ReadRequest_Generic(packet).GenericID); break;
                case Enum_GroupPackets.C2S_CreateInvite: Groups_Invite(session, GroupsEncoder.ReadRequest_CreateInvite(packet)); break;
                case Enum_GroupPackets.C2S_SendInvite: Groups_InviteAnswer(session, GroupsEncoder.ReadResponse_Generic(packet)); break;
                case Enum_GroupPackets.C2S_KickGroupUser: Groups_Kick(session, GroupsEncoder.ReadRequest_KickUser(packet)); break;
                case Enum_GroupPackets.LeaveGroup: Groups_Leave(session, GroupsEncoder.ReadRequest_Generic(packet).GenericID); break;
                case Enum_GroupPackets.C2C_UsersGroups:
                    session.Send(UsersGroups(session.Account, Guid.Empty, 0));
                    break;
                case Enum_GroupPackets.S2C_SearchResult:
                    NetRequest_GenericSearch search = GroupsEncoder.ReadRequest_GenericSearch(packet);
                    List<Net_SocialGroup> found = new List<Net_SocialGroup>();
                    lock (Lock)
                    {
                        foreach (Group group in Groups.Values)
                        {
                            if (group.Meta.Name.Contains(search.SearchTerm, StringComparison.OrdinalIgnoreCase)) { found.Add(group.Copy()); }
                        }
                    }
                    session.Send(GroupsEncoder.BuildResponse_SocialGroupSearch(new NetResponse_SocialGroupSearch { PageStart = search.PageStart, PageLength = search.PageLength, Results = found.ToArray() }));
                    break;
            }
        }

        private NetworkPacket GroupResult(Enum_GroupPackets type, Guid id, Enum_NetworkResponse result)
        {
            return GroupsEncoder.BuildResponse_Generic(Enum_Service.SocialGroups, (byte)type, new NetResponse_Generic(id, result));
        }

        /// <summary>
        /// The user's groups, roles (those they hold dated) and open invites; a group they just left or lost is added with the flag
        /// </summary>
        private NetworkPacket UsersGroups(Account account, Guid flagged, byte flags)
        {
            List<Net_SocialGroup> groups = new List<Net_SocialGroup>();
            List<Net_SocialGroupRole> roles = new List<Net_SocialGroupRole>();
            lock (Lock)
            {
                foreach (Group group in Groups.Values)
                {
                    bool member = group.Members.TryGetValue(account.UserID, out Group.Member membership);
                    if (!member && group.Meta.GroupID != flagged) { continue; }

                    Net_SocialGroup meta = group.Copy();
                    meta.JoinDate = member ? membership.JoinDate : 0;
                    meta.NetFlags = group.Meta.GroupID == flagged ? flags : (byte)0;
                    groups.Add(meta);
                    foreach (Net_SocialGroupRole role in group.Roles)
                    {
                        roles.Add(new Net_SocialGroupRole(role.RoleID)
                        {
                            GroupID = role.GroupID, Title = role.Title, Description = role.Description, Powers = role.Powers,
                            JoinDate = member && membership.RoleID == role.RoleID ? membership.JoinDate : 0
                        });
                    }
                }
                return GroupsEncoder.BuildResponse_UsersSocialGroups(new Net_SocialGroupList(0, 0)
                {
                    SocialGroupList = groups.ToArray(), SocialGroupRoles = roles.ToArray(), SocialGroupInvites = account.GroupInvites.ToArray()
                });
            }
        }

        private void Groups_Create(Session session, NetRequest_CreateGroup request)
        {
            lock (Lock)
            {
                foreach (Group existing in Groups.Values)
                {
                    if (string.Equals(existing.Meta.Name, request.GroupName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        session.Send(GroupResult(Enum_GroupPackets.C2S_CreateGroup, request.RequestID, Enum_NetworkResponse.NameExists));
                        return;
                    }
                }
                Group group = new Group(Guid.NewGuid(), request.GroupName.Trim(), request.Description, session.Account.UserID);
                Groups[group.Meta.GroupID] = group;
                group.Members[session.Account.UserID] = new Group.Member(group.Roles[0].RoleID);
            }
            session.Send(GroupResult(Enum_GroupPackets.C2S_CreateGroup, request.RequestID, Enum_NetworkResponse.Success));
            session.Send(UsersGroups(session.Account, Guid.Empty, 0));
        }

        private void Groups_Meta(Session session, Guid groupID)
        {
            NetResponse_GroupMeta response = new NetResponse_GroupMeta(groupID) { ResultCode = Enum_NetworkResponse.NotFound };
            lock (Lock)
            {
                if (Groups.TryGetValue(groupID, out Group group))
                {
                    response.ResultCode = Enum_NetworkResponse.Success;
                    response.Meta = group.Copy();
                }
            }
            session.Send(GroupsEncoder.BuildResponse_SGroupMeta(response));
        }

        private void Groups_UpdateMeta(Session session, NetRequest_GroupMetaUpdate request)
        {
            Enum_NetworkResponse result = Enum_NetworkResponse.PermsGroupRole;
            lock (Lock)
            {
                if (Groups.TryGetValue(request.GroupID, out Group group) && group.HasPower(session.Account.UserID, Enum_SocialGroupPowers.Role_Owner))
                {
                    group.Meta.Description = request.Description;
                    group.Meta.ImageID = request.ImageID;
                    group.Meta.ThumbID = request.ThumbID;
                    group.Meta.Rating = request.Rating;
                    group.Meta.OpenJoin = request.OpenJoin;
                    result = Enum_NetworkResponse.Success;
                }
            }
            session.Send(GroupResult(Enum_GroupPackets.C2S_UpdateMeta, request.GroupID, result));
        }

        private void Groups_Members(Session session, Guid groupID)
        {
            List<Session> online = LoggedIn(false);
            NetResponse_SocialGroupMembers response;
            lock (Lock)
            {
                Groups.TryGetValue(groupID, out Group group);
                response = new NetResponse_SocialGroupMembers(group == null ? 0 : group.Members.Count) { GroupID = groupID };
                int index = 0;
                foreach (KeyValuePair<Guid, Group.Member> member in group == null ? new Dictionary<Guid, Group.Member>() : group.Members)
                {
                    response.Members[index++] = new Net_SGroupMember { UserID = member.Key, JoinDate = member.Value.JoinDate, Online = online.Exists(s => s.Account.UserID == member.Key) };
                }
            }
            session.Send(GroupsEncoder.BuildResponse_MemberList(response));
        }

        private void Groups_Invite(Session session, NetRequest_CreateSGroupInvite request)
        {
            Account target = AccountByID(request.UserID);
            Net_SocialGroupInvite invite = null;
            Enum_NetworkResponse result;
            lock (Lock)
            {
                Groups.TryGetValue(request.GroupID, out Group group);
                if (group == null || target == null || !group.Roles.Exists(r => r.RoleID == request.RoleID)) { result = Enum_NetworkResponse.NotFound; }
                else if (!group.HasPower(session.Account.UserID, Enum_SocialGroupPowers.Admin_Members)) { result = Enum_NetworkResponse.PermsGroupRole; }
                else if (group.Members.ContainsKey(target.UserID)) { result = Enum_NetworkResponse.KeyExists; }
                else
                {
                    invite = new Net_SocialGroupInvite(Guid.NewGuid()) { GroupID = group.Meta.GroupID, RoleID = request.RoleID, InvitedBy = session.Account.UserID, Created = GalaxyTimeStamp.Now };
                    target.GroupInvites.Add(invite);
                    result = Enum_NetworkResponse.Success;
                }
            }
            session.Send(GroupResult(Enum_GroupPackets.C2S_CreateInvite, request.UserID, result));
            // an invitee who is away gets it with their groups at their next login
            if (invite != null) { SendToUser(target, GroupsEncoder.BuildRequest_SendInvite(invite)); }
        }

        private void Groups_InviteAnswer(Session session, NetResponse_Generic answer)
        {
            Net_SocialGroupInvite invite;
            lock (Lock)
            {
                invite = session.Account.GroupInvites.Find(i => i.InviteID == answer.GenericID);
                if (invite == null) { return; }
                session.Account.GroupInvites.Remove(invite);
                if (answer.ResultCode != Enum_NetworkResponse.Success || !Groups.TryGetValue(invite.GroupID, out Group group)) { return; }
                group.Members[session.Account.UserID] = new Group.Member(invite.RoleID);
            }
            session.Send(UsersGroups(session.Account, invite.GroupID, new SocialGroupFlags { JustJoined = true }.GetFlagByte));
        }

        private void Groups_Kick(Session session, NetRequest_KickMember request)
        {
            Account target = AccountByID(request.MemberID);
            Enum_NetworkResponse result;
            lock (Lock)
            {
                Groups.TryGetValue(request.GroupID, out Group group);
                if (group == null || target == null || !group.Members.ContainsKey(target.UserID)) { result = Enum_NetworkResponse.NotFound; }
                else if (!group.HasPower(session.Account.UserID, Enum_SocialGroupPowers.Admin_Members)) { result = Enum_NetworkResponse.PermsGroupRole; }
                else
                {
                    group.Members.Remove(target.UserID);
                    result = Enum_NetworkResponse.Success;
                }
            }
            session.Send(GroupResult(Enum_GroupPackets.C2S_KickGroupUser, request.MemberID, result));
            if (result == Enum_NetworkResponse.Success) { SendToUser(target, UsersGroups(target, request.GroupID, new SocialGroupFlags { JustRemoved = true }.GetFlagByte)); }
        }

        private void Groups_Leave(Session session, Guid groupID)
        {
            Enum_NetworkResponse result = Enum_NetworkResponse.NotFound;
            lock (Lock)
            {
                if (Groups.TryGetValue(groupID, out Group group) && group.Members.Remove(session.Account.UserID)) { result = Enum_NetworkResponse.Success; }
            }
            session.Send(GroupResult(Enum_GroupPackets.LeaveGroup, groupID, result));
        }
    }

    internal partial class Account
    {
        internal readonly List<Net_SocialGroupInvite> GroupInvites = new List<Net_SocialGroupInvite>();
    }

    /// <summary>
    /// A social group: its meta, an owner role with every power and a members role that invites join, and who holds which
    /// </summary>
    internal class Group
    {
        internal class Member
        {
            internal readonly Guid RoleID;
            internal readonly uint JoinDate = GalaxyTimeStamp.Now;

            internal Member(Guid roleID)
            {
                RoleID = roleID;
            }
        }

        internal readonly Net_SocialGroup Meta;
        internal readonly List<Net_SocialGroupRole> Roles = new List<Net_SocialGroupRole>();
        internal readonly Dictionary<Guid, Member> Members = new Dictionary<Guid, Member>();

        internal Group(Guid groupID, string name, string description, Guid creator)
        {
            Meta = new Net_SocialGroup(groupID)
            {
                Name = name, Description = description, CreatorID = creator, Created = GalaxyTimeStamp.Now, Rating = (byte)Enum_SocialRating.General
            };
            SocialGroupRole owner = new SocialGroupRole(Guid.NewGuid(), new byte[4]);
            foreach (Enum_SocialGroupPowers power in new[] { Enum_SocialGroupPowers.Role_Owner, Enum_SocialGroupPowers.Admin_PlanetSettings, Enum_SocialGroupPowers.Admin_Build,
                Enum_SocialGroupPowers.Admin_Members, Enum_SocialGroupPowers.Create_Build, Enum_SocialGroupPowers.Social_BCaster, Enum_SocialGroupPowers.Social_SendNote })
            {
                owner.SetPower(power, true);
            }
            SocialGroupRole members = new SocialGroupRole(Guid.NewGuid(), new byte[4]);
            members.SetPower(Enum_SocialGroupPowers.Role_Public, true);
            Roles.Add(new Net_SocialGroupRole(owner.RoleID) { GroupID = Meta.GroupID, Title = "Owner", Description = "The group's owner", Powers = owner.GetBytes });
            Roles.Add(new Net_SocialGroupRole(members.RoleID) { GroupID = Meta.GroupID, Title = "Members", Description = "Members of the group", Powers = members.GetBytes });
        }

        internal bool HasPower(Guid userID, Enum_SocialGroupPowers power)
        {
            return Members.TryGetValue(userID, out Member member) && new SocialGroupRole(member.RoleID, Roles.Find(r => r.RoleID == member.RoleID).Powers).CheckPowers(power);
        }

        internal Net_SocialGroup Copy()
        {
            return new Net_SocialGroup(Meta.GroupID)
            {
                CreatorID = Meta.CreatorID, ImageID = Meta.ImageID, ThumbID = Meta.ThumbID, Name = Meta.Name, Description = Meta.Description,
                Created = Meta.Created, Rating = Meta.Rating, OpenJoin = Meta.OpenJoin
            };
        }
    }
}
