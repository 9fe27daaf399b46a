using System;
using System.Linq;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.Friends;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.SocialGroups;
using Galaxy.Viewer.User;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        private const string GroupName = "Stargazers Club";

        /// <summary>
        /// Contacts stays open during the group jobs; every helper below looks it up again by name
        /// rather than keeping a reference.
        /// </summary>
        private static UIWindow Contacts() => ViewerFixture.Window(Form_Contacts.form_name);

        private static GUI_ListItemSocialGroup GroupRow(string name)
        {
            // Matches the sort tag exactly and case-sensitively. Returns null when no row has that
            // name, which is how MyGroup decides to create the group.
            return ViewerFixture.Controls(Contacts()).OfType<GUI_ListItemSocialGroup>().FirstOrDefault(row => row.ListSortTag == name);
        }

        /// <summary>
        /// Answers the open message box with the button of that text
        /// </summary>
        private string AnswerMessageBox(string button)
        {
            // Reads the label before clicking, because the box's controls go once it closes.
            Viewer.RunUntil(() => ViewerFixture.Window(Form_MessageBox.form_name) != null, "a message box");
            UIWindow box = ViewerFixture.Window(Form_MessageBox.form_name);
            string text = ViewerFixture.Controls(box).OfType<GUI_Label>().First().cText;
            Viewer.Click(ViewerFixture.Control<GUI_Button>(box, b => b.cText == button));
            // Compares with this box rather than with null, so the wait also ends if another
            // message box opens straight after.
            Viewer.RunUntil(() => ViewerFixture.Window(Form_MessageBox.form_name) != box, "the message box to close");
            return text;
        }

        /// <summary>
        /// The form stays open after a refusal, so callers close it themselves.
        /// </summary>
        private void CreateGroup(string name, string description)
        {
            // in the full run the first click was now and then lost (cause not found): click again
            for (int attempt = 1; ; attempt++)
            {
                ClickBarButton(Contacts(), "Create Group");
                try
                {
                    // Each attempt waits 5. The filter lets the third timeout propagate, so a lost
                    // form fails after three clicks instead of looping.
                    Viewer.RunUntil(() => ViewerFixture.Window(Form_CreateGroup.form_name) != null, "the Create Group form", 5);
                    break;
                }
                catch (Xunit.Sdk.XunitException) when (attempt < 3) { }
            }
            UIWindow form = ViewerFixture.Window(Form_CreateGroup.form_name);
            // Text is set inside the viewer loop, as the other control changes in these jobs are.
            Viewer.OnLoop(() =>
            {
                ViewerFixture.Controls(form).OfType<GUI_TextBox>().Single().cText = name;
                ViewerFixture.Controls(form).OfType<GUI_TextMultiEdit>().Single().cText = description;
            });
            Viewer.Click(ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Create"));
        }

        /// <summary>
        /// Ann's group, created through the Contacts form when no earlier job has
        /// </summary>
        private SocialGroup MyGroup()
        {
            // The group outlives a single job. It is created only when absent, so the jobs that
            // use it can run alone or in any order.
            if (GroupRow(GroupName) == null)
            {
                CreateGroup(GroupName, "People who look up at night");
                Viewer.RunUntil(() => GroupRow(GroupName) != null, "the new group in Contacts");
            }
            // The row's ListItemRef is the group ID that GetMyGroup is keyed by.
            return Manager.SocialGroups.GetMyGroup(GroupRow(GroupName).ListItemRef);
        }

        /// <summary>
        /// Group Info of a group selected in Contacts, once its member list has come
        /// </summary>
        private UIWindow OpenGroupInfo(Guid groupID, int members)
        {
            Viewer.Click(ViewerFixture.Controls(Contacts()).OfType<GUI_ListItemSocialGroup>().Single(row => row.ListItemRef == groupID));
            ClickBarButton(Contacts(), "Group Info");
            // One Group Info window per group. Its name is the form name plus the ID as 32 hex
            // digits without hyphens.
            string name = Form_SocialGroup.form_name + groupID.ToString("N");
            // The member list arrives after the window opens. An exact count also proves an added
            // or kicked member has been applied.
            Viewer.RunUntil(() => ViewerFixture.Window(name) != null && ViewerFixture.Controls(ViewerFixture.Window(name)).OfType<GUI_ListItemUser>().Count() == members, "Group Info with " + members + " members");
            return ViewerFixture.Window(name);
        }

        [Fact]
        public void J10a_Groups_CreateGroup_ListsItWithAnOwnerRole_ShortAndTakenNamesRefused()
        {
            InWorld();

            // "Short" has 5 characters and the name needs at least 10, so this must be refused.
            CreateGroup("Short", "Long enough description");
            Assert.Contains("at leased 10 characters", AnswerMessageBox("OK"));
            // The refused form is closed first, so the Create Group form that MyGroup may open is
            // the only one.
            Viewer.OnLoop(() => Manager.GUI.Form_Close(Form_CreateGroup.form_name));
            Viewer.RunUntil(() => ViewerFixture.Window(Form_CreateGroup.form_name) == null, "the Create Group form to close");

            SocialGroup group = MyGroup();
            Assert.Equal("People who look up at night", group.Meta.Description);
            Assert.True(group.CheckPowers(Enum_SocialGroupPowers.Role_Owner));
            Assert.True(group.CheckPowers(Enum_SocialGroupPowers.Admin_Members));

            CreateGroup(GroupName.ToUpperInvariant(), "Another group of the same name");
            Assert.Contains("Group name is already taken", AnswerMessageBox("OK"));
            Assert.Single(ViewerFixture.Controls(Contacts()).OfType<GUI_ListItemSocialGroup>().Where(row => row.ListSortTag.Equals(GroupName, StringComparison.OrdinalIgnoreCase)));
            Viewer.OnLoop(() => Manager.GUI.Form_Close(Form_CreateGroup.form_name));
        }

        [Fact]
        public void J10b_Groups_OwnerEditsDescriptionAndPublicJoin_WithApply()
        {
            InWorld();
            SocialGroup group = MyGroup();
            // Read before the click toggles it. The expected value is its negation, whatever state
            // earlier runs left.
            bool openJoin = group.Meta.OpenJoin;
            UIWindow info = OpenGroupInfo(group.Meta.GroupID, 1);
            Viewer.OnLoop(() => ViewerFixture.Controls(info).OfType<GUI_TextMultiEdit>().Single().cText = "Telescopes on Fridays");
            Viewer.Click(ViewerFixture.Control<GUI_CheckBox>(info, c => c.cText == "Public Join"));
            Viewer.Click(ViewerFixture.Control<GUI_Button>(info, b => b.cText == "Apply"));
            // Apply both sends the update and closes the form. The job waits for both before
            // reading the stored description.
            Viewer.RunUntil(() => PopNotes().Contains("Update Group Complete!") && ViewerFixture.Window(info.cName) == null, "the update notice");
            Assert.Equal("Telescopes on Fridays", group.Meta.Description);

            // what another user reads of the group
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false);
            // Bob asks the server directly, so this proves the change was stored and not only
            // shown in Ann's viewer.
            PEncoder_SocialGroups encoder = new PEncoder_SocialGroups();
            bob.Universe.SendMessage(encoder.BuildRequest_Generic(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2C_GroupMeta, new NetRequest_Generic(group.Meta.GroupID)));
            NetResponse_GroupMeta meta = encoder.ReadResponse_SGroupMeta(bob.Expect(false, Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2C_GroupMeta));
            Assert.Equal("Telescopes on Fridays", meta.Meta.Description);
            Assert.Equal(!openJoin, meta.Meta.OpenJoin);
        }

        [Fact]
        public void J10c_Groups_InviteThroughTheUserPicker_InviteeJoins_AndIsListedAsMember()
        {
            InWorld();
            SocialGroup group = MyGroup();
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false);

            UIWindow info = OpenGroupInfo(group.Meta.GroupID, 1);
            GUI_Button invite = ViewerFixture.Control<GUI_Button>(info, b => b.cText == "Invite New Member");
            // Only a member with the power to manage members gets this button enabled. Ann owns
            // the group.
            Assert.True(invite.cEnabled);
            Viewer.Click(invite);
            Viewer.RunUntil(() => ViewerFixture.Window(Form_UserPicker.form_name) != null, "the user picker");
            // the picker lists online friends and nearby avatars; Bob stands for the user picked there
            Form_UserPicker picker = (Form_UserPicker)ViewerFixture.Window(Form_UserPicker.form_name);
            Viewer.OnLoop(() => picker.SelectedUser = new Net_UserData(bob.UserID) { UserName = bob.Name });
            Viewer.Click(ViewerFixture.Control<GUI_Button>(picker, b => b.cText == "Select"));

            // The invite reaches Bob as a packet. Its GroupID ties it to this group, and its
            // InviteID is what Bob answers with.
            Net_SocialGroupInvite received = new PEncoder_SocialGroups().ReadRequest_SendInvite(bob.Expect(false, Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2S_SendInvite));
            Assert.Equal(group.Meta.GroupID, received.GroupID);
            Viewer.RunUntil(() => PopNotes().Contains("Group Invitation Sent!"), "the sent notice");

            // Bob joins, and gets the group as a plain member
            bob.Universe.SendMessage(new PEncoder_SocialGroups().BuildResponse_Generic(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2S_SendInvite, new NetResponse_Generic(received.InviteID, Enum_NetworkResponse.Success)));
            Net_SocialGroupList bobs = new PEncoder_SocialGroups().ReadResponse_UsersSocialGroups(bob.Expect(false, Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2C_UsersGroups));
            Assert.True(new SocialGroupFlags(bobs.SocialGroupList.Single(g => g.GroupID == group.Meta.GroupID).NetFlags).JustJoined);
            // Bob's list holds roles he does not have with a JoinDate of 0. Single asserts he
            // holds exactly one.
            Net_SocialGroupRole bobsRole = bobs.SocialGroupRoles.Single(r => r.JoinDate > 0);
            Assert.False(new SocialGroupRole(bobsRole.RoleID, bobsRole.Powers).CheckPowers(Enum_SocialGroupPowers.Admin_Members));

            // The member list is reopened to be loaded fresh, now with Ann and Bob.
            Viewer.OnLoop(() => Manager.GUI.Form_Close(info));
            Viewer.RunUntil(() => ViewerFixture.Window(info.cName) == null, "Group Info to close");
            info = OpenGroupInfo(group.Meta.GroupID, 2);
            Viewer.RunUntil(() => ViewerFixture.Controls(info).OfType<GUI_ListItemUser>().Any(u => u.ListItemRef == bob.UserID && u.ListSortTag == "Bob Jones"), "Bob in the member list");
            Viewer.OnLoop(() => Manager.GUI.Form_Close(info));
        }

        [Fact]
        public void J10d_Groups_KickMember_RemovesThemFromTheGroup()
        {
            InWorld();
            SocialGroup group = MyGroup();
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false);
            // Needs Bob as a member. J10c is run first when this job runs alone or after a kick.
            if (!group.GroupMembers.ContainsKey(bob.UserID) || group.GroupMembers.Count < 2)
            {
                J10c_Groups_InviteThroughTheUserPicker_InviteeJoins_AndIsListedAsMember();
            }

            UIWindow info = OpenGroupInfo(group.Meta.GroupID, 2);
            Viewer.Click(ViewerFixture.Controls(info).OfType<GUI_ListItemUser>().Single(u => u.ListItemRef == bob.UserID));
            Viewer.Click(ViewerFixture.Control<GUI_Button>(info, b => b.cText == "Kick Selected Member"));
            Assert.Contains("remove Bob Jones from the group", AnswerMessageBox("Yes"));

            Net_SocialGroupList bobs = new PEncoder_SocialGroups().ReadResponse_UsersSocialGroups(bob.Expect(false, Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2C_UsersGroups));
            Assert.True(new SocialGroupFlags(bobs.SocialGroupList.Single(g => g.GroupID == group.Meta.GroupID).NetFlags).JustRemoved);
            Viewer.RunUntil(() => PopNotes().Contains("Group member kicked from group"), "the kick notice");
            Assert.DoesNotContain(ViewerFixture.Controls(info).OfType<GUI_ListItemUser>(), u => u.ListItemRef == bob.UserID);

            Viewer.OnLoop(() => Manager.GUI.Form_Close(info));
            Viewer.RunUntil(() => ViewerFixture.Window(info.cName) == null, "Group Info to close");
            OpenGroupInfo(group.Meta.GroupID, 1);
            // The window is looked up by name, since OpenGroupInfo's return was not kept.
            Viewer.OnLoop(() => Manager.GUI.Form_Close(Form_SocialGroup.form_name + group.Meta.GroupID.ToString("N")));
        }

        [Fact]
        public void J10e_Groups_InviteArrives_JoinDialogJoins_ThenLeaveGroup()
        {
            InWorld();
            PEncoder_SocialGroups encoder = new PEncoder_SocialGroups();
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false);
            // Bob owns this group, so Ann joins as an ordinary invitee.
            bob.Universe.SendMessage(encoder.BuildRequest_CreateGroup(new NetRequest_CreateGroup { RequestID = Guid.NewGuid(), GroupName = "Bob's Telescopes", Description = "Lenses and mirrors" }));
            Net_SocialGroupList bobs = encoder.ReadResponse_UsersSocialGroups(bob.Expect(false, Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2C_UsersGroups));
            Guid groupID = bobs.SocialGroupList.Single(g => g.Name == "Bob's Telescopes").GroupID;
            // The role with JoinDate 0 is one Bob does not hold, so it is the role Ann is invited
            // into rather than his owner role.
            Net_SocialGroupRole members = bobs.SocialGroupRoles.Single(r => r.GroupID == groupID && r.JoinDate == 0);
            bob.Universe.SendMessage(encoder.BuildRequest_CreateInvite(new NetRequest_CreateSGroupInvite { UserID = Manager.Users.GetUserAccount.UserID, GroupID = groupID, RoleID = members.RoleID }));
            Assert.Equal(Enum_NetworkResponse.Success, encoder.ReadResponse_Generic(bob.Expect(false, Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2S_CreateInvite)).ResultCode);

            string dialogName = Form_JoinGroup.form_name + groupID.ToString("N");
            // Join is waited on as well as the dialog, since the dialog can appear before it is
            // enabled.
            Viewer.RunUntil(() => ViewerFixture.Window(dialogName) != null && ViewerFixture.Control<GUI_Button>(ViewerFixture.Window(dialogName), b => b.cText == "Join").cEnabled, "the invitation");
            UIWindow dialog = ViewerFixture.Window(dialogName);
            Assert.Equal("Group Invitation", dialog.cText);
            Assert.Equal("Bob's Telescopes", ViewerFixture.Controls(dialog).OfType<GUI_TextBox>().Single().cText);
            Viewer.Click(ViewerFixture.Control<GUI_Button>(dialog, b => b.cText == "Join"));
            Viewer.RunUntil(() => GroupRow("Bob's Telescopes") != null && PopNotes().Contains("You have successfully joined the group 'Bob's Telescopes'"), "the joined group in Contacts");
            Assert.False(Manager.SocialGroups.GetMyGroup(groupID).CheckPowers(Enum_SocialGroupPowers.Admin_Members));

            Viewer.Click(GroupRow("Bob's Telescopes"));
            ClickBarButton(Contacts(), "Leave Group");
            Assert.Contains("leave the group 'Bob's Telescopes'", AnswerMessageBox("Yes"));
            Viewer.RunUntil(() => GroupRow("Bob's Telescopes") == null && PopNotes().Contains("You have successfully left the group 'Bob's Telescopes'"), "the group gone from Contacts");
            // After leaving, the viewer keeps nothing of the group, so GetMyGroup gives null.
            Assert.Null(Manager.SocialGroups.GetMyGroup(groupID));
        }
    }
}
