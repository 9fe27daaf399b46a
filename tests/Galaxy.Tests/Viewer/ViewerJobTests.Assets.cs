/*
 * Drives the viewer through jobs that create assets, and checks that each one lands in its
 * inventory folder and opens again from there. Each test calls InWorld first and then acts through
 * menu clicks, form controls and code run with Viewer.OnLoop. Viewer.RunUntil waits for windows to
 * open or close or for buttons to enable. FolderItem then finds the new item by name, and
 * Item_Preview reopens it. PickFile drives the file dialog for the two imports, and UploadToFolder
 * places a prepared material straight into the inventory without a form. The import tests make
 * temporary folders and delete them in finally blocks, so a failed assertion still cleans up.
 */
using System;
using System.IO;
using System.Linq;
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        [Fact]
        public void J16_ImportTexture_PickedInFileDialog_UploadedToTextures_AndPreviews()
        {
            InWorld();
            // Each run gets its own folder, named with a fresh GUID, so repeated or parallel runs
            // never share a file; the finally block deletes it recursively.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "J16" + Guid.NewGuid().ToString("N"))).FullName;
            string path = Path.Combine(folder, "Sunset.png");
            try
            {
                // The source texture needs the GUI's graphics device, so it is built and saved as
                // an 8 by 4 PNG inside the viewer's loop.
                Viewer.OnLoop(() =>
                {
                    using (Texture2D source = new Texture2D(Manager.GUI.GraphicsDevice, 8, 4))
                    {
                        // SetData takes one colour per pixel, and 8 wide times 4 high gives 32
                        // pixels.
                        source.SetData(Enumerable.Repeat(Color.OrangeRed, 32).ToArray());
                        using (Stream png = File.Create(path)) { source.SaveAsPng(png, 8, 4); }
                    }
                });

                Viewer.Click(MenuItem("Import Texture"));
                PickFile(path);
                UIWindow form = ViewerFixture.Window(Form_ImportTexture.form_name);
                GUI_Button upload = ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Upload");
                // The wait's description shows that Upload's enabled state is taken as the sign
                // that the preview of the picked file is ready.
                Viewer.RunUntil(() => upload.cEnabled, "the imported texture's preview", 40);
                // One of the form's labels must read 8, the width of the saved image.
                Assert.Contains(ViewerFixture.Controls(form).OfType<GUI_Label>(), l => l.cText == "8");
                Viewer.Click(upload);
                // The form closing is what marks the upload as finished here.
                Viewer.RunUntil(() => ViewerFixture.Window(Form_ImportTexture.form_name) == null, "the import form closed after the upload");

                // FolderItem polls until an item with this name appears in Textures, so the test
                // does not depend on how quickly the inventory refreshes.
                InventoryItem item = FolderItem(Constants.FolderTexture, "Sunset");
                Assert.Equal(Enum_AssetType.Texture, item.InvType);
                // Previewing the item makes the asset manager fetch its texture, and the next wait
                // polls that asset until its state is Loaded.
                Viewer.OnLoop(() => Manager.Inventory.Item_Preview(item.ItemID));
                Viewer.RunUntil(() => Manager.Assets.GetAsset<Asset_Texture>(item.AssetID).GetState == Enum_AssetState.Loaded, "the texture preview loaded");
                Texture2D texture = Manager.Assets.GetAsset<Asset_Texture>(item.AssetID).GetTexture;
                // Width and height are compared as one Point, so a failure shows both: 8 by 4, as
                // written.
                Assert.Equal(new Point(8, 4), new Point(texture.Width, texture.Height));
                // The preview window is named with the form name followed by the asset ID in "N"
                // format (32 hex digits, no dashes), so exactly that window is found and closed.
                Viewer.OnLoop(() => Manager.GUI.Form_Close(ViewerFixture.Window(Form_PreviewTexture.form_name + item.AssetID.ToString("N"))));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void J16_ImportAnimation_PlaysInPreview_UploadedToAnimations_AndPlaysOnTheAvatar()
        {
            InWorld();
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "J16" + Guid.NewGuid().ToString("N"))).FullName;
            string path = Path.Combine(folder, "Bow.bvh");
            // A hip root with a single abdomen joint, and three frames 0.25 apart. Each frame row
            // holds 9 numbers: 6 for the hip channels and 3 for the abdomen. Only the middle row
            // has non-zero values (20 and 40), so the clip actually moves.
            File.WriteAllText(path, "HIERARCHY\nROOT hip\n{\n  OFFSET 0 0.95 0\n  CHANNELS 6 Xposition Yposition Zposition Zrotation Xrotation Yrotation\n" +
                "  JOINT abdomen\n  {\n    OFFSET 0 0.15 0\n    CHANNELS 3 Zrotation Xrotation Yrotation\n    End Site\n    {\n      OFFSET 0 0.2 0\n    }\n  }\n}\n" +
                "MOTION\nFrames: 3\nFrame Time: 0.25\n0 0 0 0 0 0 0 0 0\n0 0 0 0 20 0 0 40 0\n0 0 0 0 0 0 0 0 0\n");
            try
            {
                Viewer.Click(MenuItem("Import Animation"));
                PickFile(path);
                UIWindow form = ViewerFixture.Window(Form_ImportAnimation.form_name);
                GUI_Button upload = ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Upload");
                // Upload enabling is taken as the sign that the preview has started playing the
                // clip.
                Viewer.RunUntil(() => upload.cEnabled, "the animation playing in the preview", 40);
                Viewer.Click(upload);
                // This form stays open after the upload. Completion shows as Upload disabling
                // while Close enables, and only then is Close clicked.
                Viewer.RunUntil(() => !upload.cEnabled && ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Close").cEnabled, "the upload finished");
                Viewer.Click(ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Close"));
                Viewer.RunUntil(() => ViewerFixture.Window(Form_ImportAnimation.form_name) == null, "the import form closed");

                InventoryItem item = FolderItem(Constants.FolderAnimation, "Bow");
                Assert.Equal(Enum_AssetType.Animation, item.InvType);
                Viewer.OnLoop(() => Manager.Inventory.Item_Preview(item.ItemID));
                // Previewing an animation item plays it on the player's avatar. The ?. lets the
                // wait go on while the avatar has no last animation yet.
                Viewer.RunUntil(() => Manager.Avatar.PlayerAvatar.mAnimation.GetLastAnimation()?.mAsset.GetAssetID == item.AssetID, "the animation playing on the avatar");
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void J16_CreateText_AddedToText_AndReopensWithItsContent()
        {
            InWorld();
            // File > Create > Create Text opens a new editor
            UIWindow form = Viewer.OnLoop(() =>
            {
                // The editor is opened directly, as the menu would open it, with null as its
                // constructor argument for a new text.
                Form_EditText editor = new Form_EditText(null);
                Manager.GUI.Form_Open(editor);
                return (UIWindow)editor;
            });
            Viewer.OnLoop(() =>
            {
                ViewerFixture.Control<GUI_TextBox>(form, t => true).cText = "Travel notes";
                ViewerFixture.Control<GUI_TextMultiEdit>(form, t => true).SetText("Moons of the outer ring", true);
            });
            Viewer.Click(ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Create"));
            // The window's own cName is used here, because this editor is looked up by the name it
            // was given on opening.
            Viewer.RunUntil(() => ViewerFixture.Window(form.cName) == null, "the editor closed after the upload");

            InventoryItem item = FolderItem(Constants.FolderText, "Travel notes");
            Viewer.OnLoop(() => Manager.Inventory.Item_Preview(item.ItemID));
            // A reopened text window is named with the form name followed by the asset ID, so this
            // item's window is told apart from any other.
            string name = Form_EditText.form_name + item.AssetID.ToString("N");
            // The wait needs the window both to exist and to be enabled before its fields are
            // read.
            Viewer.RunUntil(() => ViewerFixture.Window(name)?.cEnabled == true, "the text reopened");
            UIWindow reopened = ViewerFixture.Window(name);
            Assert.Equal("Travel notes", ViewerFixture.Control<GUI_TextBox>(reopened, t => true).cText);
            Assert.Equal("Moons of the outer ring", ViewerFixture.Control<GUI_TextMultiEdit>(reopened, t => true).cText);
            Viewer.Click(ViewerFixture.Control<GUI_Button>(reopened, b => b.cText == "Close"));
        }

        [Fact]
        public void J16_MaterialDroppedOnThePartOfAModelBeingEdited_IsAppliedToThatPart()
        {
            InWorld();
            // A material of the user's own, uploaded into Materials as File > Create > Create Material does
            Asset_Material material = new Asset_Material(Guid.NewGuid()) { TextureRef = Manager.Assets.GetDefaultID.tex_terrain_rock };
            // The material is serialised with IO_Material in its current format and uploaded into
            // Materials under the name Rock Paint.
            UploadToFolder(material.GetAssetID, Enum_AssetType.Material, Asset_Material.CurrentFormat, new IO_Material().GetByteData(material), "Rock Paint", Constants.FolderMaterials);
            GUI_TreeViewItem node = WaitForNode(Constants.FolderMaterials, "Rock Paint");
            // The drop below needs the material loaded, so the test waits until the asset
            // manager's copy carries the same texture reference.
            Viewer.RunUntil(() => Manager.Assets.GetAsset<Asset_Material>(material.GetAssetID).TextureRef == material.TextureRef, "the material loaded");

            // A cube spawned on the land and opened with Edit Model; the pointer over it picks its part
            Form_ModelEdit edit = SpawnCubeAndEdit(out WorldModel model);
            // The pick at (560, 500) must both succeed and land on the model in edit mode
            // (PickModelSelected). Only then does the pick result name a part.
            Viewer.RunUntil(() => Manager.Input.GetMousePicker.CheckMousePicker(new Point(560, 500)) && Manager.Input.GetMousePicker.GetPickResult.Pick_Type == Enum_MousePickType.PickModelSelected, "the edited cube's part under the pointer");
            // The picked part's index is kept so the drop's result can be checked against it.
            MeshPartIndex part = Manager.Input.GetMousePicker.GetPickResult.Pick_Part.CalculatePartIndex;

            // The material item dragged from the inventory and dropped there is the part's material
            Viewer.OnLoop(() =>
            {
                // This reproduces a drag and drop: the tree node becomes the drag source, and the
                // scene's inventory drop handler acts on the pick under the pointer.
                UIGlobals.DDSource = node;
                Manager.Input.GetSceneInput.Picker_DropInventory();
            });
            // Single requires exactly one material entry in the edit map that references the
            // uploaded asset, and that entry's part list must hold the picked part.
            Assert.Contains(part, edit.Editor.AssetEditMap.MaterialMap.Values.Single(m => m.AssetRef == material.GetAssetID).PartList);

            // Cancel leaves the edit. The cube is then picked at another point and deleted through
            // its context menu, so the next jobs start without it.
            Viewer.Click(ViewerFixture.Control<GUI_Button>(edit, b => b.cText == "Cancel"));
            Viewer.RunUntil(() => ViewerFixture.Window(edit.cName) == null, "the edit window to close");
            Viewer.RunUntil(() => PickModel(950, 400) != null, "the cube picked");
            Viewer.Click(SceneMenuItem("ContextMenu_Model", "Delete Model"));
            Viewer.RunUntil(() => ViewerModel(model.PropBasic.ModelID) == null, "the cube deleted");
        }

        [Fact]
        public void J18_Screenshot_PreviewedThenCreated_AsTextureOfTheView()
        {
            InWorld();
            Viewer.Click(MenuItem("Take Screenshot"));
            Viewer.RunUntil(() => ViewerFixture.Window(Form_Screenshot.form_name) != null, "the screenshot form");
            UIWindow form = ViewerFixture.Window(Form_Screenshot.form_name);
            GUI_Button create = ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Create");
            // Create enabling is taken as the sign that the screenshot preview is ready; the name
            // is typed only after that.
            Viewer.RunUntil(() => create.cEnabled, "the screenshot preview");
            Viewer.OnLoop(() => ViewerFixture.Control<GUI_TextBox>(form, t => true).cText = "Dunes at dusk");
            Viewer.Click(create);
            Viewer.RunUntil(() => ViewerFixture.Window(Form_Screenshot.form_name) == null, "the screenshot form closed after the upload");

            InventoryItem item = FolderItem(Constants.FolderTexture, "Dunes at dusk");
            Viewer.OnLoop(() => Manager.Inventory.Item_Preview(item.ItemID));
            Viewer.RunUntil(() => Manager.Assets.GetAsset<Asset_Texture>(item.AssetID).GetState == Enum_AssetState.Loaded, "the screenshot's preview loaded");
            Texture2D texture = Manager.Assets.GetAsset<Asset_Texture>(item.AssetID).GetTexture;
            // The stored screenshot is expected to come back as a 400 by 300 texture.
            Assert.Equal(new Point(400, 300), new Point(texture.Width, texture.Height));
            Viewer.OnLoop(() => Manager.GUI.Form_Close(ViewerFixture.Window(Form_PreviewTexture.form_name + item.AssetID.ToString("N"))));
        }

        /// <summary>
        /// The path typed into the file dialog's folder box, the file clicked in its list, then Select
        /// </summary>
        private void PickFile(string path)
        {
            // The dialog is opened by the caller's menu click, so this first waits for it to
            // appear.
            Viewer.RunUntil(() => ViewerFixture.Window(Form_FileDialog.form_name) != null, "the file dialog");
            UIWindow dialog = ViewerFixture.Window(Form_FileDialog.form_name);
            GUI_TextBox folderBox = ViewerFixture.Controls(dialog).OfType<GUI_TextBox>().First();
            Viewer.OnLoop(() =>
            {
                // Setting the folder box and firing its return event makes the dialog list that
                // folder, which the file must be picked from.
                folderBox.cText = Path.GetDirectoryName(path);
                folderBox.Event_OnReturn(folderBox);
            });
            GUI_ListView list = ViewerFixture.Control<GUI_ListView>(dialog, l => true);
            // Single picks the one list item whose FileData tag has exactly this path. The as-cast
            // turns items with other tags into null, so they never match.
            GUI_ListViewItem file = ViewerFixture.Controls(list).OfType<GUI_ListViewItem>().Single(i => (i.ListItemTag as FileData)?.item_path == path);
            // Clicking the item selects it, which the Select button then acts on.
            Viewer.OnLoop(() => list.Event_OnClick(file));
            Viewer.Click(ViewerFixture.Control<GUI_Button>(dialog, b => b.cText == "Select"));
            Viewer.RunUntil(() => ViewerFixture.Window(Form_FileDialog.form_name) == null, "the file dialog closed");
        }

        /// <summary>
        /// Uploads the asset into the inventory folder under the name, as the forms that create one do
        /// </summary>
        private void UploadToFolder(Guid assetID, Enum_AssetType type, ushort format, byte[] data, string name, Guid folder)
        {
            AssetUploadJob job = new AssetUploadJob(assetID, string.Empty, type, format) { AssetByteData = data, InventoryName = name, TargetInventoryFolder = folder };
            // When the upload completes, the callback refreshes the target folder, so the new item
            // becomes visible to FolderItem and WaitForNode.
            Viewer.OnLoop(() => Manager.Assets.Asset_Upload(job, e => Manager.Inventory.RefreshFolder(folder)));
        }

        private InventoryItem FolderItem(Guid folder, string name)
        {
            // The folder is polled until an item of this name appears, then queried once more to
            // return the first such item.
            Viewer.RunUntil(() => Manager.Inventory.RequestItemList(folder).Any(i => i.Name == name), "the item " + name + " in its inventory folder");
            return Manager.Inventory.RequestItemList(folder).First(i => i.Name == name);
        }
    }
}
