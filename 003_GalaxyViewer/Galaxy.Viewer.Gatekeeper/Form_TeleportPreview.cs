/*
 * Shows a preview of a teleport destination, taken either from a landmark inventory item or from a
 * planet search result, and teleports there on request. Both public constructors chain to the Guid
 * constructor. It names the window after the source ID, disables it, takes a wait-cursor token and
 * builds the controls. OnWindowOpen then either enables the window at once for planet data, or
 * requests the landmark asset, whose callback may in turn request the landmark's image texture.
 * The wait token is released and the window enabled at the end of whichever branch of that chain
 * finishes.
 */
using System;
using Microsoft.Xna.Framework;
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;

namespace Galaxy.Viewer.Gatekeeper
{
    internal class Form_TeleportPreview : UIWindow
    {
        /// <summary>
        /// Joined with the source ID in "N" format to form cName, so each source gets its own
        /// window name.
        /// </summary>
        internal static string form_name = "PrevTp";

        private enum Enum_DataSource
        {
            Landmark,
            PlanetSearch
        }

        private GUI_ImageBox UI_ImageBox;
        private GUI_TextBox Text_Name;
        private GUI_TextBox Text_Description;

        private const int ImageWidth = 400;
        private const int ImageHeight = 300;

        private readonly Enum_DataSource DataSource;
        private readonly InventoryItem InvItem;
        private Asset_Landmark AssetLandmark;
        private readonly NetData_PlanetMeta PlanetMeta;
        private Asset_Texture AssetTexture;
        private Guid WaitToken;

        internal Form_TeleportPreview(InventoryItem invItem) : this(invItem.AssetID)
        {
            InvItem = invItem;
            cText = "Landmark Preview";
            DataSource = Enum_DataSource.Landmark;
        }

        /// <summary>
        /// The chained constructor runs first, so Text_Name already exists when it is set below.
        /// </summary>
        internal Form_TeleportPreview(NetData_PlanetMeta planet) : this(planet.PlanetID)
        {
            PlanetMeta = planet;
            cText = $"Planet - {PlanetMeta.Name}";
            DataSource = Enum_DataSource.PlanetSearch;
            Text_Name.cText = PlanetMeta.Name;
        }

        internal Form_TeleportPreview(Guid sourceID) : base(true)
        {
            cName = $"{form_name}{sourceID:N}";
            WinShowTitleBar = WinSingleInstance = true;
            cWidth = 440;
            cHeight = 600;

            // For a 1080-pixel screen, top is 540 - 300 = 240. The 220 subtracted from the left is
            // half the 440 width, which centres the window horizontally.
            cTop = UIGlobals.ScreenHalfHeight - ImageHeight;
            cLeft = UIGlobals.ScreenHalfWidth - 220;
            // Stays disabled until the destination data is loaded, so Teleport cannot be pressed
            // before AssetLandmark is available.
            cEnabled = false;
            WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
        }

        private void Create_Controls()
        {
            GUI_Button BT_Close = new GUI_Button("Close", ButtonType.standard, Window_CloseRequest);
            GUI_Button BT_Teleport = new GUI_Button("Teleport", ButtonType.standard, OnButtonTeleport);
            BT_Close.SetAnchorRight(120, 100);
            BT_Close.SetAnchorBottom(10, 32);
            BT_Teleport.SetAnchorRight(10, 100);
            BT_Teleport.SetAnchorBottom(10, 32);

            // A default backdrop texture fills the image box until a landmark image arrives, or
            // for good if there is none.
            Asset_Texture t = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_bdrop_import, Assets.Manager_Assets.PathData);
            UI_ImageBox = new GUI_ImageBox(t.GetTexture, t.GetTexture.Bounds, true);
            UI_ImageBox.SetAnchorDefault(20, 20, ImageWidth, ImageHeight);

            Text_Name = new GUI_TextBox();
            Text_Description = new GUI_TextBox();
            Text_Name.SetAnchorLeftRight(20, 20);
            // The image spans from 20 to 320 vertically, so the name sits at 340 and the
            // description at 380, below it.
            Text_Name.SetAnchorTop(340, 20);
            Text_Description.SetAnchorLeftRight(20, 20);
            Text_Description.SetAnchorTop(380, 20);

            Text_Name.ReadOnly = Text_Description.ReadOnly = true;

            Controls_AddChild(BT_Close);
            Controls_AddChild(BT_Teleport);
            Controls_AddChild(UI_ImageBox);
            Controls_AddChild(Text_Name);
            Controls_AddChild(Text_Description);
        }

        public override void OnWindowOpen()
        {
            // Landmark data must be loaded asynchronously. Planet metadata is already complete, so
            // the window is enabled immediately.
            if (DataSource == Enum_DataSource.Landmark)
                AssetLandmark = Manager.Assets.GetAsset<Asset_Landmark>(InvItem.AssetID, OnLandmarkReady);
            else
            {
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
                cEnabled = true;
            }
        }

        public override void Window_CloseRequest(IUIControl source)
        {
            Manager.GUI.Form_Close(this);
        }

        private void OnButtonTeleport(IUIControl source)
        {
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(PerformTeleport));
        }

        private void PerformTeleport(BaseTaskEventArgs e)
        {
            // A planet search result has no stored spot, so the teleport uses a zero position and
            // zero rotation.
            if (DataSource == Enum_DataSource.Landmark)
                Manager.Gatekeeper.AttemptTeleport(AssetLandmark.PlanetID, AssetLandmark.PositionP, AssetLandmark.Rotation);
            else
                Manager.Gatekeeper.AttemptTeleport(PlanetMeta.PlanetID, DVector3.Zero, 0.0f);

            Manager.GUI.Form_Close(this);
        }

        private void OnLandmarkReady(BaseTaskEventArgs e)
        {
            Text_Name.cText = AssetLandmark.Name;
            Text_Description.cText = AssetLandmark.Description;
            // Without an image ID the placeholder stays and loading is finished here.
            if (System.Guid.Empty != AssetLandmark.ImageID)
            {
                AssetTexture = Manager.Assets.GetAsset<Asset_Texture>(AssetLandmark.ImageID, OnTextureReady);
            }
            else
            {
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
                cEnabled = true;
            }
        }

        private void OnTextureReady(BaseTaskEventArgs e)
        {
            // The texture is applied, and the window enabled, only when the completed task's ID
            // matches the requested texture's asset ID.
            if (AssetTexture.GetAssetID == e.TaskID)
            {
                UI_ImageBox.SetTexture(AssetTexture.GetTexture, true, false);
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
                cEnabled = true;
            }
        }
    }
}
