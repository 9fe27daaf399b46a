/*
 * Opens a window that previews an inventory texture item. It first shows a placeholder backdrop
 * and holds a wait cursor token while the texture asset loads. When the load completes, it resizes
 * the window to the image plus title bar and button panel, widens it to fit the title if needed,
 * centres the image and releases the token.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using System;

namespace Galaxy.Viewer.Inventory
{

    internal class Form_PreviewTexture : UIWindow
    {
        internal static string form_name = "PrevTex";
        private GUI_ImageBox UI_ImageBox;
        private readonly int preview_width;
        private readonly int preview_height;
        private readonly int BasePanelHeight;
        private readonly InventoryItem InvItem;
        private Asset_Texture AssetTexture;
        private Guid WaitToken;
        internal Form_PreviewTexture(InventoryItem invItem) : base(true)
        {
            // The asset ID in "N" format makes the name unique per texture, so windows for
            // different textures are told apart.
            cName = form_name + invItem.AssetID.ToString("N");
            cText = "Texture Preview - " + invItem.Name;
            WinShowTitleBar = WinSingleInstance = true;

            InvItem = invItem;
            cWidth = 500;
            cHeight = 500;
            BasePanelHeight = 50;

            // The image area is 500 wide and 500 minus cOffsetTop tall. The 50-pixel button panel
            // is then added below, making cHeight 550.
            preview_width = cWidth;
            preview_height = cHeight - cOffsetTop;
            cHeight += BasePanelHeight;
            cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
            cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);

            WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
        }

        private void Create_Controls()
        {

            GUI_Button Button_Ok = new GUI_Button("Close", ButtonType.standard, Window_CloseRequest);
            Button_Ok.SetAnchorRight(10, 100);
            Button_Ok.SetAnchorBottom(10, 32);

            // Placeholder image shown until the requested texture arrives.
            Asset_Texture tex = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_bdrop_import, Manager_Assets.PathData);
            UI_ImageBox = new GUI_ImageBox(tex.GetTexture, tex.GetTexture.Bounds, true, true);
            UI_ImageBox.SetAnchorDefault(0, 0, preview_width, preview_height);

            Controls_AddChild(Button_Ok);
            Controls_AddChild(UI_ImageBox);

            AssetTexture = Manager.Assets.GetAsset<Asset_Texture>(InvItem.AssetID, Event_AssetLoaded);
        }

        /// <summary>
        /// Closes through the GUI manager only, without calling the base implementation.
        /// </summary>
        public override void Window_CloseRequest(IUIControl source)
        {
            Manager.GUI.Form_Close(this);
        }

        private void Event_AssetLoaded(BaseTaskEventArgs e)
        {
            // Callbacks for other asset IDs are ignored.
            if (AssetTexture.GetAssetID == e.TaskID)
            {
                UI_ImageBox.SetTexture(AssetTexture.GetTexture, true, false);
                cHeight = UI_ImageBox.cHeight + BasePanelHeight + cOffsetTop;
                cWidth = UI_ImageBox.cWidth;

                float titleWidth = cFont.GetFont.MeasureString(cText).X;
                // Example: a 300-pixel title over a 200-pixel image gives a width of 364 (300 +
                // 64).
                if (cWidth < titleWidth)
                    cWidth = Convert.ToInt32(titleWidth) + 64;

                // Centres the image; with a width of 364 and an image 200 wide, cLeft becomes 82.
                UI_ImageBox.cLeft = (cWidth / 2) - (UI_ImageBox.cWidth / 2);

                CalculateRenderArea(true);
                RenderTiles_Generate();
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            }
        }
    }
}
