/*
 * Provides a window that creates a new text asset, or edits one held in inventory, using a title
 * box and a multi-line body. For a new text the window starts enabled, holding an empty original
 * asset and a clone to edit. For an existing item it stays disabled behind a wait cursor until
 * Event_AssetLoaded fills the fields from the loaded asset. Create/Save trims the input and
 * compares the edit copy with the original; if they differ, it uploads the serialised copy.
 * OnAssetUploaded then refreshes the text folder or repoints the inventory item to the new asset.
 */
using System;
using Microsoft.Xna.Framework;
using Galaxy.Common;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;


namespace Galaxy.Viewer.Assets
{
    /// <summary>
    /// A main edit window for editing or creating a text asset.
    /// </summary>
    class Form_EditText : UIWindow
    {
        /// <summary>
        /// Window name prefix; InstanceID is appended to it, which keeps one window per asset.
        /// </summary>
        internal static string form_name = "EditTxt";

        /// <summary>
        /// Title shown when a new text is opened, and used whenever the title is left blank on
        /// save.
        /// </summary>
        private const string EmptyTitle = "New Text";

        private GUI_TextBox UI_Title;
        private GUI_TextMultiEdit UI_BodyText;
        private GUI_Button Button_Close;
        private GUI_Button Button_Create;

        private readonly int preview_width;
        private readonly int preview_height;
        private readonly int BasePanelHeight;
        private readonly IO_Text AssetWriter;
        private readonly InventoryItem InvItem;

        private Asset_Text Text_Original;
        private Asset_Text Text_Edit;
        private AssetUploadJob UploadJob;
        /// <summary>
        /// InstanceID is a fresh ID for a new text or the item's asset ID, and it only serves to
        /// build the window name.
        /// </summary>
        private Guid WaitToken, InstanceID;
        private readonly bool CreatingNew;


        /// <summary>
        /// Initializes a new instance of the <see cref="Form_EditText"/> class.
        /// </summary>
        internal Form_EditText(InventoryItem invItem)
            : base(true)
        {
            CreatingNew = invItem == null;
            AssetWriter = new IO_Text();

            if (CreatingNew)
            {
                cText = "Text - New Text";
                //Any new creation is an isntance
                InstanceID = Guid.NewGuid();
            }
            else
            {
                cText = "Text - " + invItem.Name;
                InstanceID = invItem.AssetID;
                // InvItem stays null for a new text. It must be set before Create_Controls runs,
                // because that method picks the button label, Create or Save, from it.
                InvItem = invItem;
            }

            cName = form_name + InstanceID.ToString("N");
            WinShowTitleBar = WinSingleInstance = true;
            cWidth = 500;
            cHeight = 500;

            BasePanelHeight = 50;

            // These sizes must be derived before Create_Controls, which uses them. The body box is
            // 490 wide and 500 minus the top offset minus 40 high, computed before the height
            // grows by the 50-pixel button panel to 550.
            preview_width = cWidth - 10;
            preview_height = cHeight - cOffsetTop - 40;

            cHeight += BasePanelHeight;

            cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
            cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();

            if (CreatingNew)
            {
                Button_Close.cEnabled = true;
                Button_Create.cEnabled = true;

                UI_Title.cEnabled = true;
                UI_BodyText.cEnabled = true;

                UI_Title.cText = EmptyTitle;
                // The original is a fresh asset and the edit copy a clone of it with another new
                // ID; ButtonEvent_Create compares the two to decide whether to upload.
                Text_Original = new Asset_Text(Guid.NewGuid());
                Text_Edit = Asset_Text.Clone(Text_Original, Guid.NewGuid());
            }
            else
            {
                // Input stays blocked and a wait cursor token is held until Event_AssetLoaded
                // handles the requested asset.
                cEnabled = false;
                WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
                Text_Original = Manager.Assets.GetAsset<Asset_Text>(InvItem.AssetID, Event_AssetLoaded);
            }
        }



        private void Create_Controls()
        {
            Button_Close = new GUI_Button("Close", ButtonType.standard, ButtonEvent_Cancel);
            Button_Create = new GUI_Button(InvItem == null ? "Create" : "Save", ButtonType.standard, ButtonEvent_Create);
            Button_Close.SetAnchorRight(120, 100);
            Button_Close.SetAnchorBottom(10, 32);
            Button_Create.SetAnchorRight(10, 100);
            Button_Create.SetAnchorBottom(10, 32);
            Button_Create.cEnabled = false;

            UI_Title = new GUI_TextBox
            {
                cEnabled = false,
                MaxLength = 100
            };
            UI_Title.SetAnchorDefault(5, 0, preview_width, -1);

            UI_BodyText = new GUI_TextMultiEdit(true)
            {
                cEnabled = false
            };
            UI_BodyText.SetAnchorDefault(5, 40, preview_width, preview_height);

            Controls_AddChild(UI_Title);
            Controls_AddChild(UI_BodyText);
            Controls_AddChild(Button_Close);
            Controls_AddChild(Button_Create);
        }



        private void ButtonEvent_Create(IUIControl source)
        {
            // All inputs and both buttons are disabled while the save is decided and uploaded.
            UI_Title.cEnabled = false;
            UI_BodyText.cEnabled = false;
            Button_Close.cEnabled = false;
            Button_Create.cEnabled = false;

            Text_Edit.Title = UI_Title.cText.Trim();
            Text_Edit.TextBody = UI_BodyText.cText.Trim();

            // A blank or whitespace-only title falls back to "New Text", because trimming leaves
            // it empty; so the inventory name is never empty.
            if (string.IsNullOrEmpty(Text_Edit.Title))
            {
                Text_Edit.Title = EmptyTitle;
            }

            // The comparison uses Asset_Text's != operator; when it reports no difference, the
            // window closes without uploading.
            if (Text_Edit != Text_Original)
            {
                UploadJob = new AssetUploadJob(Text_Edit.GetAssetID, string.Empty, Enum_AssetType.Text, Asset_Text.CurrentFormat)
                {
                    //object representation to byte array
                    AssetByteData = AssetWriter.GetByteData(Text_Edit),
                    InventoryName = Text_Edit.Title,
                    TargetInventoryFolder = CreatingNew ? Constants.FolderText : Guid.Empty
                };

                WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
                Manager.Assets.Asset_Upload(UploadJob, OnAssetUploaded);
            }
            else
            {
                Window_CloseRequest(source);
            }
        }



        private void ButtonEvent_Cancel(IUIControl source)
        {
            Window_CloseRequest(source);
        }



        public override void Window_CloseRequest(IUIControl source)
        {
            // Closing here is unconditional, whatever state the buttons are in.
            Manager.GUI.Form_Close(this);
        }



        private void Event_AssetLoaded(BaseTaskEventArgs e)
        {
            // Only a callback whose task ID matches the requested asset is handled; any other
            // callback is ignored and the window stays disabled.
            if (Text_Original.GetAssetID == e.TaskID)
            {
                Text_Edit = Asset_Text.Clone(Text_Original, Guid.NewGuid());

                cEnabled = true;
                UI_Title.cText = Text_Original.Title;
                UI_BodyText.cText = Text_Original.TextBody;

                // Editing and saving need both modify permission on the item and a loaded asset.
                // Otherwise the text is shown read-only, with only Close enabled.
                bool r = InvItem.Perms.Modify && Text_Original.GetState == Enum_AssetState.Loaded;
                Button_Close.cEnabled = true;
                Button_Create.cEnabled = r;
                UI_Title.cEnabled = r;
                UI_BodyText.cEnabled = r;
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            }
        }



        private void OnAssetUploaded(BaseTaskEventArgs e)
        {
            if (UploadJob.UploadState == Enum_UploadState.upload_success)
            {
                string msg;
                if (CreatingNew)
                {
                    msg = "Text file was added to inventory";
                    // A new text shows up after the text folder is refreshed; a saved edit
                    // repoints the inventory item to the ID the upload produced.
                    Manager.Inventory.RefreshFolder(Constants.FolderText);
                }
                else
                {
                    msg = "Text file was saved";
                    Manager.Inventory.ChangeAssetRef(InvItem, UploadJob.FinalID);
                }
                Manager.GUI.PopNotes.Create(msg, UIGlobals.UITheme.ClipManager.ico_lrg_text);
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
                Window_CloseRequest(this);
            }
            else
            {
                // After a failed upload only Close is re-enabled; the fields and the Create/Save
                // button stay disabled.
                Button_Close.cEnabled = true;
                Form_MessageBox tmp_msg = new Form_MessageBox("Upload Error", UploadJob.ErrorMsg, Enum_MsgBoxButtons.OkOnly, null);
                tmp_msg.Show();
            }
        }
    }
}
