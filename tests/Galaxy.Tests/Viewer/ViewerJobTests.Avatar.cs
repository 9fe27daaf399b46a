using System;
using System.Linq;
using System.Reflection;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.IO;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Inventory;
using Microsoft.Xna.Framework;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        /// <summary>
        /// The other user loads the zone the viewer's avatar is in, so the planet tells them of its changes
        /// </summary>
        private void LoadAvatarZone(TestPeer peer)
        {
            // The zone's hash is needed for the request, so the wait lasts until the avatar has a
            // zone.
            Viewer.RunUntil(() => Manager.Scene.CurrentPlanet.CurrentAvatarZone != null, "the avatar's zone");
            PEncoder_Scene scene = new PEncoder_Scene();
            peer.Planet.SendMessage(scene.BuildRequest_ZoneContents(new NetRequest_ZoneContents { ZoneHash = Manager.Scene.CurrentPlanet.CurrentAvatarZone.ZoneHash, UserEntering = true, IsAvatarZone = true }));
            // Waiting for the reply makes sure the other user has the zone before any change is
            // made, so the change is sent to them.
            peer.Expect(true, Enum_Service.Scene, (byte)Enum_PackScene.ZoneContentsRep);
        }

        /// <summary>
        /// A clothing item in the Clothes folder, made and uploaded as the Create Clothing form does
        /// </summary>
        private InventoryItem InventoryClothing(string name, Enum_AssetType clothType)
        {
            // The texture is uploaded first, because its asset ID is the clothing's TextureRef.
            InventoryItem texture = InventoryTexture(name + " texture");
            Viewer.OnLoop(() =>
            {
                Asset_Clothing cloth = new Asset_Clothing(Guid.NewGuid(), clothType) { GetFlags = 0, TextureRef = texture.AssetID };
                AssetUploadJob job = new AssetUploadJob(cloth.GetAssetID, string.Empty, clothType, Asset_Clothing.CurrentFormat)
                {
                    AssetByteData = new IO_Clothing().GetClothByteData(cloth),
                    InventoryName = name,
                    TargetInventoryFolder = Constants.FolderClothes
                };
                // The Clothes folder is refreshed after the upload so FolderItem can see the item.
                Manager.Assets.Asset_Upload(job, e => Manager.Inventory.RefreshFolder(Constants.FolderClothes));
            });
            return FolderItem(Constants.FolderClothes, name);
        }

        /// <summary>
        /// The appearance a planet neighbour is sent when the user's look changes
        /// </summary>
        private static NetUpdate_RemoteSceneAppearance SeenBy(TestPeer peer)
        {
            return new PEncoder_Scene().Read_RemoteSceneAppearance(peer.Expect(true, Enum_Service.Scene, (byte)Enum_PackScene.RemoteAppearUpd));
        }

        /// <summary>
        /// The appearance the stand-in keeps for the user, as the next login reads it
        /// </summary>
        private static NetResponse_GetFullAppearance KeptFor(TestPeer peer, Guid userID)
        {
            // This asks the universe for the full appearance, as a fresh login would.
            peer.Universe.SendMessage(new PEncoder_Avatar().BuildRequest_Generic(Enum_Service.AvatarSystem, (byte)Enum_AvatarPacket.FullAppearance, new NetRequest_Generic(userID)));
            return new PEncoder_Avatar().ReadResponse_GetFullAppearance(peer.Expect(false, Enum_Service.AvatarSystem, (byte)Enum_AvatarPacket.FullAppearance));
        }

        /// <summary>
        /// Steps the viewer until the avatar's mesh part shows a new baked texture, the one it now sends to the others
        /// </summary>
        private Guid NewBakeShown(int meshPart, Func<Net_SceneAppearance, Guid> bake, Guid before)
        {
            Viewer.RunUntil(() =>
            {
                // The first part of the mesh carries the bake. A bake counts only when it differs
                // from before, is the one sent, and has loaded.
                Asset_Texture shown = Manager.Avatar.PlayerAvatar.GetMeshList[meshPart].GetParts[0].AssetTexture;
                Guid now = bake(Manager.Avatar.SceneAppearance);
                return now != before && shown != null && shown.GetAssetID == now && shown.GetState == Enum_AssetState.Loaded;
            }, "the new bake on the avatar", 60);
            return bake(Manager.Avatar.SceneAppearance);
        }

        /// <summary>
        /// Picks the first point around the own avatar that shows an attachment
        /// </summary>
        private static bool AttachmentPicked()
        {
            // The scan steps every 16 pixels over 20 columns and 24 rows, 480 points in all. It
            // returns at the first hit and leaves that pick result in place for the context menu.
            for (int y = 380; y < 760; y += 16)
                for (int x = 480; x < 800; x += 16)
                    if (Manager.Input.GetMousePicker.CheckMousePicker(new Point(x, y)) && Manager.Input.GetMousePicker.GetPickResult.Pick_Type == Enum_MousePickType.PickAvatarAttach)
                        return true;
            return false;
        }

        private void WearFromInventory(InventoryItem item)
        {
            UIWindow inventory = ViewerFixture.Window(Form_Inventory.form_name);
            Viewer.RunUntil(() => ViewerFixture.Controls(inventory).OfType<GUI_TreeViewItem>().Any(t => t.GetItemRef == item.ItemID), "the item in the inventory tree");
            GUI_TreeViewItem node = ViewerFixture.Controls(inventory).OfType<GUI_TreeViewItem>().First(t => t.GetItemRef == item.ItemID);
            // Calls the inventory's private Wear menu handler, as choosing Wear on the tree node
            // would.
            Viewer.OnLoop(() => typeof(Form_Inventory).GetMethod("MenuEvent_WearInventory", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(inventory, new object[] { node }));
        }

        [Fact]
        public void J17a_EditAppearance_WornClothingIsBakedOnTheAvatar_SentToTheOthers_AndKept()
        {
            InWorld();
            // a new avatar, which the stand-in holds no bakes for, gets the default bake at login (not a black head)
            NewBakeShown(2, a => a.BakeHead, Guid.Empty);
            InventoryItem shirt = InventoryClothing("Blue Shirt", Enum_AssetType.ClothingUpper);
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", true);
            // Bob loads the zone before any change, so he is sent the appearance updates.
            LoadAvatarZone(bob);
            Guid ann = Manager.Users.GetUserAccount.UserID;
            Guid bakeBefore = Manager.Avatar.SceneAppearance.BakeUpper;

            GUI_MenuItem edit = ViewerFixture.Control<GUI_MenuItem>(ViewerFixture.Window(Bar_Top.form_name), m => m.cText == "Edit Appearance");
            Viewer.OnLoop(() => edit.Event_OnClick(edit));
            Viewer.RunUntil(() => ViewerFixture.Window(Form_AppearanceEditor.form_name) != null, "the appearance editor");
            UIWindow editor = ViewerFixture.Window(Form_AppearanceEditor.form_name);

            // wearing while the editor is open lists the item there, and only Save puts it on
            WearFromInventory(shirt);
            GUI_ListView worn = ViewerFixture.Controls(editor).OfType<GUI_ListView>().Single();
            // While the editor is open, wearing only lists the item. The avatar is unchanged until
            // Save.
            Assert.True(worn.List_GetItem(shirt.InvID, out IUIListViewItem _));
            Assert.False(Manager.Avatar.IsInventoryWorn(shirt.InvID));

            Viewer.Click(ViewerFixture.Control<GUI_Button>(editor, b => b.cText == "Save"));
            // Mesh part 4 carries BakeUpper.
            Guid bakeWorn = NewBakeShown(4, a => a.BakeUpper, bakeBefore);
            Assert.Null(ViewerFixture.Window(Form_AppearanceEditor.form_name));
            Assert.True(shirt.IsWorn);

            NetUpdate_RemoteSceneAppearance seen = SeenBy(bob);
            Assert.Equal(ann, seen.AvatarID);
            Assert.Equal(bakeWorn, seen.Appearance.BakeUpper);
            NetResponse_GetFullAppearance kept = KeptFor(bob, ann);
            Assert.Equal(bakeWorn, kept.BakedUpper);
            // The only clothing layer kept is the shirt.
            Assert.Equal(new[] { shirt.InvID }, kept.ClothingLayers.Select(c => c.InventoryID));
        }

        [Fact]
        public void J17b_WearFromInventory_PutsOnAndTakesOffClothing_WithoutTheEditor()
        {
            InWorld();
            NewBakeShown(2, a => a.BakeHead, Guid.Empty);
            InventoryItem pants = InventoryClothing("Red Pants", Enum_AssetType.ClothingLower);
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", true);
            LoadAvatarZone(bob);
            Guid ann = Manager.Users.GetUserAccount.UserID;

            WearFromInventory(pants);
            // Mesh part 3 carries BakeLower, and a wear must replace the current lower bake.
            Guid bakeWorn = NewBakeShown(3, a => a.BakeLower, Manager.Avatar.SceneAppearance.BakeLower);
            Assert.True(pants.IsWorn);
            Assert.Equal(bakeWorn, SeenBy(bob).Appearance.BakeLower);
            Assert.Contains(pants.InvID, KeptFor(bob, ann).ClothingLayers.Select(c => c.InventoryID));

            // the same item again takes it off
            WearFromInventory(pants);
            // The new bake must differ from the worn one, so taking the pants off is seen.
            Guid bakeOff = NewBakeShown(3, a => a.BakeLower, bakeWorn);
            Assert.False(pants.IsWorn);
            Assert.Equal(bakeOff, SeenBy(bob).Appearance.BakeLower);
            Assert.DoesNotContain(pants.InvID, KeptFor(bob, ann).ClothingLayers.Select(c => c.InventoryID));
        }

        [Fact]
        public void J17c_AttachModelFromInventory_WithTheLibrarysAttachModifier_IsKeptSeenAndRemoved()
        {
            InWorld();
            NewBakeShown(2, a => a.BakeHead, Guid.Empty);
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", true);
            LoadAvatarZone(bob);
            Guid ann = Manager.Users.GetUserAccount.UserID;

            // a spawned cube given the modifier library's Avatar Attach in Edit Model, saved and taken into inventory
            Form_ModelEdit edit = SpawnCubeAndEdit(out WorldModel model);
            Viewer.OnLoop(() => edit.Modifier_Add(new ModSub_AvatarAttach().Clone()));
            Viewer.Click(ViewerFixture.Control<GUI_Button>(edit, b => b.cText == "Save"));
            Viewer.RunUntil(() => ViewerFixture.Window(edit.cName) == null, "the edit window to close", 40);
            // model is reassigned to the saved cube picked at (950, 400); the Take Model menu acts
            // on that pick.
            Viewer.RunUntil(() => (model = PickModel(950, 400)) != null, "the saved cube");
            Viewer.Click(SceneMenuItem("ContextMenu_Model", "Take Model"));
            InventoryItem item = null;
            // The taken item is found by the model's asset ID.
            Viewer.RunUntil(() => (item = Manager.Inventory.RequestItemList(Constants.FolderModels).FirstOrDefault(i => i.AssetID == model.PropBasic.ModelAssetID)) != null, "the taken model", 30);

            // worn from inventory it is drawn on the avatar, kept by the universe and sent to Bob
            WearFromInventory(item);
            Viewer.RunUntil(() => Manager.Avatar.Attachments.ContainsKey(item.InvID), "the attachment", 30);
            Assert.Contains(SeenBy(bob).Appearance.Attachments, a => a.AttachmentID == item.InvID);
            // The universe must keep the attachment at a real attach point, not Detach.
            Assert.Contains(KeptFor(bob, ann).Attachments, a => a.AttachmentID == item.InvID && a.AttachPoint != (byte)Enum_AttachPoint.Detach);

            // the attachment's context menu removes it
            Viewer.RunUntil(AttachmentPicked, "the attachment under the pointer");
            Viewer.Click(SceneMenuItem("ContextMenu_Attach", "Remove Attachment"));
            Viewer.RunUntil(() => !Manager.Avatar.Attachments.ContainsKey(item.InvID), "the attachment to go", 30);
            // The only attachment is gone, so Bob and the universe both see none.
            Assert.Empty(SeenBy(bob).Appearance.Attachments);
            Assert.Empty(KeptFor(bob, ann).Attachments);
        }
    }
}
