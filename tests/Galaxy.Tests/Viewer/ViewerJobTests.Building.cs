using System;
using System.Linq;
using System.Reflection;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.Building;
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
        /// Bob asks for the zone's contents, as a viewer loading it does, and so is sent its changes from then on
        /// </summary>
        private static Net_ModelInfoBasic[] ZoneModels(TestPeer bob, Guid zoneHash)
        {
            PEncoder_Scene scene = new PEncoder_Scene();
            bob.Planet.SendMessage(scene.BuildRequest_ZoneContents(new NetRequest_ZoneContents { ZoneHash = zoneHash, UserEntering = true }));
            // The reply is read here. From then on Bob is sent the zone's changes, which later
            // expects rely on.
            return scene.ReadResponse_ZoneContents(bob.Expect(true, Enum_Service.Scene, (byte)Enum_PackScene.ZoneContentsRep)).List_Models;
        }

        private static WorldModel ViewerModel(Guid modelID)
        {
            // Null when the planet holds no model with that ID.
            return Manager.Scene.CurrentPlanet.GetWorldModel(modelID, out WorldModel model) ? model : null;
        }

        [Fact]
        public void J15_Building_SpawnEditSaveCopyAndDelete_SeenByTheOtherUser()
        {
            InWorld();
            using TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", true);

            // Right-click on the land picks it; the land menu's Spawn Shape > Cube spawns there
            MousePickResult land = null, before;
            Viewer.RunUntil(() =>
            {
                // The previous frame's pick is kept. Spawning waits until two consecutive frames
                // pick land within 1 mm, so the terrain under the pointer has settled.
                before = land;
                land = Manager.Input.GetMousePicker.CheckMousePicker(new Point(950, 400)) ? Manager.Input.GetMousePicker.GetPickResult : null;
                return land?.Pick_Type == Enum_MousePickType.PickLandscape && before?.Pick_Type == Enum_MousePickType.PickLandscape && DVector3.Distance(land.Pick_Location, before.Pick_Location) < 0.001;
            }, "the land to stand still under the pointer");
            Guid cube = Manager.Assets.GetDefaultID.msh_cube;
            // The land menu acts on the last pick, so the land pick above must be the latest one.
            Viewer.Click(SceneMenuItem("ContextMenu_Land", "Cube"));

            // The cube stands where the land was clicked: a right-click there now picks it
            WorldModel model = null;
            Viewer.RunUntil(() => (model = PickModel(950, 400)) != null, "the spawned cube", 40);
            Assert.Equal(cube, model.PropBasic.ModelAssetID);
            // This request also subscribes Bob to the zone, which is why a contents push reaches
            // him after the save.
            Assert.Single(ZoneModels(bob, model.PropBasic.ZoneHash), m => m.ModelID == model.PropBasic.ModelID);

            // Model menu > Edit Model; the edit window shows the server's name for it; a scale set there and saved is
            // stored, sent to Bob's viewer and closes the window
            Viewer.Click(SceneMenuItem("ContextMenu_Model", "Edit Model"));
            // The window name is the form name followed by the model ID as 32 hex digits with no
            // hyphens.
            string editName = Form_ModelEdit.form_name + model.PropBasic.ModelID.ToString("N");
            Viewer.RunUntil(() => ViewerFixture.Window(editName)?.cText == "Edit Cube" && ViewerFixture.Window(editName).cEnabled, "the edit window");
            Form_ModelEdit edit = (Form_ModelEdit)ViewerFixture.Window(editName);

            // A click on the edited model, off its drag arrows, picks the part under the pointer for part and triangle selection
            // (the edit camera moves to the model from the frame the window is enabled, so the pick waits for it)
            MousePickResult part = null;
            // Only once the edit camera has reached the model does the pointer pick
            // PickModelSelected.
            Viewer.RunUntil(() => (part = Manager.Input.GetMousePicker.CheckMousePicker(new Point(560, 500)) ? Manager.Input.GetMousePicker.GetPickResult : null)?.Pick_Type == Enum_MousePickType.PickModelSelected, "the edited cube's part under the pointer");
            Assert.NotNull(part.Pick_Part);
            Viewer.OnLoop(() => edit.UpdateScale(new Vector3(2, 3, 4), false));
            Viewer.Click(ViewerFixture.Control<GUI_Button>(edit, b => b.cText == "Save"));
            Viewer.RunUntil(() => ViewerFixture.Window(editName) == null, "the edit window to close");
            // The save reaches Bob as a contents reply holding just the changed model.
            Net_ModelInfoBasic pushed = new PEncoder_Scene().ReadResponse_ZoneContents(bob.Expect(true, Enum_Service.Scene, (byte)Enum_PackScene.ZoneContentsRep)).List_Models.Single();
            Assert.Equal(new Vector3(2, 3, 4), pushed.WorldScale);
            // A fresh request shows the scale was stored, not only pushed.
            Assert.Equal(new Vector3(2, 3, 4), ZoneModels(bob, model.PropBasic.ZoneHash).Single(m => m.ModelID == model.PropBasic.ModelID).WorldScale);

            // Model menu > Copy Model: an item of the model's asset in the Models folder, which spawns it again
            Viewer.RunUntil(() => (model = PickModel(950, 400)) != null, "the edited cube picked");
            Viewer.Click(SceneMenuItem("ContextMenu_Model", "Copy Model"));
            InventoryItem item = null;
            Viewer.RunUntil(() => (item = Manager.Inventory.RequestItemList(Constants.FolderModels).FirstOrDefault(i => i.AssetID == cube)) != null, "the copied model in the inventory");
            Assert.Equal("Cube", item.Name);
            // Copying leaves the model in the scene.
            Assert.NotNull(Viewer.OnLoop(() => ViewerModel(model.PropBasic.ModelID)));

            // Model menu > Delete Model: gone from this viewer and from Bob's
            Viewer.Click(SceneMenuItem("ContextMenu_Model", "Delete Model"));
            Viewer.RunUntil(() => ViewerModel(model.PropBasic.ModelID) == null, "the deleted model to go");
            Assert.Equal(model.PropBasic.ModelID, new PEncoder_Building().ReadResponse_Generic(bob.Expect(true, Enum_Service.Building, (byte)Enum_PackBuilding.ModelDelete)).GenericID);
            // Asserts the zone holds no models at all, so this job expects to start with the zone
            // empty.
            Assert.Empty(ZoneModels(bob, model.PropBasic.ZoneHash));
        }

        /// <summary>
        /// An item of the scene's right-click menus, which act on the last pick
        /// </summary>
        private static GUI_MenuItem SceneMenuItem(string menu, string text)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reads private fields by name. A rename fails here at run time, not at compile time.
            object sceneInput = typeof(Manager_Input).GetField("mSceneInput", flags).GetValue(Manager.Input);
            return ViewerFixture.Control<GUI_MenuItem>((GUI_ContextMenu)sceneInput.GetType().GetField(menu, flags).GetValue(sceneInput), m => m.cText == text);
        }

        /// <summary>
        /// Right-click land > Spawn Shape > Cube, then the cube's Edit Model: the edit window, once it is enabled
        /// </summary>
        private Form_ModelEdit SpawnCubeAndEdit(out WorldModel model)
        {
            // A single land pick is enough here, unlike the settled check in J15.
            Viewer.RunUntil(() => Manager.Input.GetMousePicker.CheckMousePicker(new Point(950, 400)) && Manager.Input.GetMousePicker.GetPickResult.Pick_Type == Enum_MousePickType.PickLandscape, "the land under the pointer");
            Viewer.Click(SceneMenuItem("ContextMenu_Land", "Cube"));
            WorldModel spawned = null;
            Viewer.RunUntil(() => (spawned = PickModel(950, 400)) != null, "the spawned cube", 40);
            Viewer.Click(SceneMenuItem("ContextMenu_Model", "Edit Model"));
            string editName = Form_ModelEdit.form_name + spawned.PropBasic.ModelID.ToString("N");
            // == true treats a missing window as not ready yet.
            Viewer.RunUntil(() => ViewerFixture.Window(editName)?.cEnabled == true, "the edit window");
            model = spawned;
            return (Form_ModelEdit)ViewerFixture.Window(editName);
        }

        private static WorldModel PickModel(int x, int y)
        {
            // Null when the pointer is over land, over nothing, or over a model being edited.
            return Manager.Input.GetMousePicker.CheckMousePicker(new Point(x, y)) && Manager.Input.GetMousePicker.GetPickResult.Pick_Type == Enum_MousePickType.PickModel
                ? Manager.Input.GetMousePicker.GetPickResult.Pick_Model : null;
        }
    }
}
