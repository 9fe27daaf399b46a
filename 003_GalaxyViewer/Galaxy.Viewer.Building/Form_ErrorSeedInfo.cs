/*
 * Shows the name, owner and dates of a world model in a window and lets that model's owner delete
 * it. Opening the window sends a ModelEditInfo request. Event_ExtraProps fills in the fields and
 * asks for the owner's user name. Event_NameResolved completes loading. Until that name comes
 * back, the window is disabled and a wait-cursor token is held. Closing tells the build manager to
 * end the model edit only if the server has already answered.
 */
using System;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.Building
{
    internal class Form_ErrorSeedInfo : UIWindow
    {
        internal static string form_name = "ErSeed";

        private readonly  WorldModel  Model;

        /// <summary>
        /// Set once extra properties arrive. Window_CloseRequest uses it to decide whether the
        /// build manager has an edit session to close.
        /// </summary>
        private bool OpenAccepted;
        private readonly bool OwnedByUser;

        private DateTime DateCreated;
        private DateTime DateModified;

        private Guid WaitToken_LoadUnload;

        private GUI_Button  Button_DeleteModel;
        private GUI_TextBox Text_ModelName;
        private GUI_TextBox Text_ModelOwner;
        private GUI_TextBox Text_Created;
        private GUI_TextBox Text_Modified;

        internal Form_ErrorSeedInfo(WorldModel wrlModel) : base(true)
        {
            this.Model = wrlModel;

            // Adds the model ID as 32 hex digits without hyphens to the form name, so each model
            // gets its own window name.
            this.cName = form_name + wrlModel.PropBasic.ModelID.ToString("N");
            this.cText = "Broken Model";
            this.cWidth = 400;
            this.cHeight = 300;
            this.cBottom = this.cRight = 50;
            // Places the window near the bottom-right corner. For a 1080-pixel screen and a tile
            // size of 32, cTop = 1080 - (300 + 50 + 32) = 698.
            this.cTop = UIGlobals.ScreenHeight - (cHeight + cRight + UIGlobals.UITheme.ClipManager.tile_size);
            this.cLeft = UIGlobals.ScreenWidth - (cWidth + cRight);

            this.WinShowTitleBar = true;
            this.WinSingleInstance = true;

            this.OwnedByUser =
                wrlModel.PropBasic.ModelOwner ==
                Manager.Users.GetUserAccount.UserID;

            this.Create_Controls();

            this.CalculateRenderArea();
            this.RenderTiles_Generate();

            // Held until Event_NameResolved removes it, so the wait cursor shows while both
            // network replies are pending.
            this.WaitToken_LoadUnload =
                Manager.GUI.Cursors.AddWaitCursorToken();

            // The window stays unusable until the owner name resolves.
            this.cEnabled = false;
        }

        #region Init & Reset
        private void Create_Controls()
        {
            int vpos = 10;
            int hpos = 100;

            this.Text_ModelName       = new GUI_TextBox("-");
            this.Text_ModelName.SetAnchorLeftRight(hpos, 10);
            this.Text_ModelName.SetAnchorTop(vpos, 32);
            GUI_Label label_name = Text_ModelName.GenerateLabel("Name");

            this.Controls_AddChild(this.Text_ModelName);
            this.Controls_AddChild(label_name);

            vpos += UIGlobals.UITheme.ClipManager.tile_size + 5;

            this.Text_ModelOwner      = new GUI_TextBox("Resolving...");
            this.Text_ModelOwner.SetAnchorLeftRight(hpos, 10);
            this.Text_ModelOwner.SetAnchorTop(vpos, 32);
            this.Text_ModelOwner.ReadOnly = true;
            GUI_Label label_owner = Text_ModelOwner.GenerateLabel("Owner");

            this.Controls_AddChild(this.Text_ModelOwner);
            this.Controls_AddChild(label_owner);

            vpos += UIGlobals.UITheme.ClipManager.tile_size + 5;

            this.Text_Created         = new GUI_TextBox("-");
            this.Text_Created.SetAnchorLeftRight(hpos, 10);
            this.Text_Created.SetAnchorTop(vpos, 32);
            this.Text_Created.ReadOnly = true;
            GUI_Label label_Created = Text_Created.GenerateLabel("Created");

            this.Controls_AddChild(this.Text_Created);
            this.Controls_AddChild(label_Created);

            vpos += UIGlobals.UITheme.ClipManager.tile_size + 5;

            this.Text_Modified        = new GUI_TextBox("-");
            this.Text_Modified.SetAnchorLeftRight(hpos, 10);
            this.Text_Modified.SetAnchorTop(vpos, 32);
            this.Text_Modified.ReadOnly = true;
            GUI_Label label_Modified = Text_Modified.GenerateLabel("Modified");

            this.Controls_AddChild(this.Text_Modified);
            this.Controls_AddChild(label_Modified);

            vpos += UIGlobals.UITheme.ClipManager.tile_size + 5;

            this.Button_DeleteModel = new GUI_Button("Delete Model", ButtonType.standard, this.OnClick_DeleteModel);
            this.Button_DeleteModel.SetAnchorDefault(hpos, vpos, 150, 32);
            // Enabled in Event_NameResolved only when the current user owns the model.
            this.Button_DeleteModel.cEnabled = false;

            this.Controls_AddChild(this.Button_DeleteModel);
        }
        #endregion

        #region Events
        /// <summary>
        /// The answer to this request is expected to arrive through Event_ExtraProps.
        /// </summary>
        public override void OnWindowOpen()
        {
            NetRequest_Generic request = new NetRequest_Generic(Model.PropBasic.ModelID);
            Manager.Network.Planet_Send(Manager.Build.PacketEncoder.BuildRequest_Generic(Enum_Service.Building, (byte)Enum_PackBuilding.ModelEditInfo, request), false);
        }
        #endregion

        #region Network
        internal void Event_ExtraProps(Net_ModelInfoExtra extraProps)
        {
            this.OpenAccepted = true;

            // Both timestamps are converted by GalaxyTimeStamp, and the text below labels them
            // UTC.
            this.DateCreated = GalaxyTimeStamp.Date_FromTimestamp(extraProps.ModelCreated);
            this.DateModified = GalaxyTimeStamp.Date_FromTimestamp(extraProps.ModelModified);

            this.Text_ModelName.cText = extraProps.ModelName;
            this.Text_Created.cText = this.DateCreated.ToLongDateString() + " at " + DateCreated.ToShortTimeString() + " UTC";
            this.Text_Modified.cText = this.DateModified.ToLongDateString() + " at " + DateModified.ToShortTimeString() + " UTC";

            // The owner name is requested only after edit info arrives, which chains the two
            // replies in order.
            Manager.Users.RequestUserInfo(this.Model.PropBasic.ModelOwner, this.Event_NameResolved);
        }
        private void Event_NameResolved(BaseTaskEventArgs e)
        {
            Net_UserData req_object = e.RequestObject as Net_UserData;

            // A reply for any other user ID is ignored. The window then stays disabled and keeps
            // its wait cursor.
            if (req_object.UserID == this.Model.PropBasic.ModelOwner)
            {
                this.Text_ModelOwner.cText = req_object.UserName;
                this.Button_DeleteModel.cEnabled = this.OwnedByUser;

                Manager.GUI.Cursors.RemoveWaitCursorToken(this.WaitToken_LoadUnload);
                this.cEnabled = true;
            }
        }

        #endregion

        #region Control Events
        public override void Window_CloseRequest(IUIControl source)
        {
            // The build manager is told to close the edit only if Event_ExtraProps has run,
            // meaning the server answered the open request.
            if (this.OpenAccepted)
            {
                Manager.Build.ModelEdit_CloseWindow(this.Model.PropBasic);
            }
            Manager.GUI.Form_Close(this);
        }
        private void OnClick_DeleteModel(IUIControl source)
        {
            // The window closes first, which ends any accepted edit session, and only then is the
            // model deleted.
            this.Window_CloseRequest(this);
            Manager.Build.Scene_DeleteModel(this.Model);
        }
        #endregion
    }
}
