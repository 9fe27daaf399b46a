/*
 * Builds the window for editing one world model and passes each edit to a Controller_ModelEdit,
 * which holds the edited copy and the current selection. The window opens disabled behind a wait
 * cursor token, and Event_ExtraProps later fills the controls, points the model camera and enables
 * it. Scene clicks arrive through Event_ModelClicked and are mirrored into the bone tree. Tree
 * changes update Editor.Selection and repopulate the panels for the active select mode, and
 * EnableFormControls decides which inputs are live. Save queues a background task, while Cancel
 * and the title-bar close both end in Window_CloseRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Viewer;
using Microsoft.Xna.Framework;
using Galaxy.Common.Utils;
using Galaxy.Common.Network.Packets;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Utils;
using Galaxy.Viewer.Modifiers;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.Assets;

namespace Galaxy.Viewer.Building
{
    /// <summary>
    /// A UIWindow whose controls live in five tabbed panels and a top bar; field indentation
    /// mirrors the panel each control is placed in.
    /// </summary>
    internal class Form_ModelEdit : UIWindow
    {
        //Constants
        internal static string form_name = "ModEdit";

        //Controls
        private GUI_TabPanelGroup TabPanelGroup;

            /// <summary>
            /// Holds the select-mode, drag-mode and coordinate-system combos plus the
            /// Delete/Invert/Split image buttons, anchored across the top 77 pixels.
            /// </summary>
            private GUI_Panel gPanel_TopBar;

            private GUI_Panel gPanel_General;
                /// <summary>
                /// Shows the model name in model mode and the selected mesh's bone name in
                /// single-mesh mode; edits are committed on Return or lost focus.
                /// </summary>
                private GUI_TextBox Text_ModelName;
                private GUI_TextBox Text_ModelOwner;
                private GUI_TextBox Text_Created;
                private GUI_TextBox Text_Modified;
                private GUI_TextBox Text_PosX;
                private GUI_TextBox Text_PosY;
                private GUI_TextBox Text_PosZ;  
                private GUI_TextBox Text_RotX;
                private GUI_TextBox Text_RotY;
                private GUI_TextBox Text_RotZ;
                private GUI_TextBox Text_ScaleX;
                private GUI_TextBox Text_ScaleY;
                private GUI_TextBox Text_ScaleZ;
                private GUI_TextBox Text_OffsetU;
                private GUI_TextBox Text_OffsetV;
                private GUI_TextBox Text_ScaleU;
                private GUI_TextBox Text_ScaleV;
                /// <summary>
                /// Chooses the drag action (position, rotation or scale) sent to Editor.DragMode
                /// through SetDragMode.
                /// </summary>
                private GUI_ComboSelect Combo_DragMode;
                /// <summary>
                /// Chooses Editor.SelectMode; each option's OptionEnum is cast back to
                /// Enum_ModelEditMode in ComboChanged_SelectMode.
                /// </summary>
                private GUI_ComboSelect Combo_SelectMode;
                private GUI_ComboSelect Combo_DragCoordSystem;
                private GUI_ComboSelect Combo_PhysicsShape;
                /// <summary>
                /// Toggled manually in OnCheckChanged_PhysicsSource; its selected state also gates
                /// Combo_PhysicsShape for mesh selections in EnableFormControls.
                /// </summary>
                private GUI_CheckBox Check_PhysicsSource;
                /// <summary>
                /// These three show the current permissions and are created with no change handler,
                /// so they only display Perms.
                /// </summary>
                private GUI_CheckBox Check_PermCopy;
                private GUI_CheckBox Check_PermMod;
                private GUI_CheckBox Check_PermTrans;
                /// <summary>
                /// Next-owner permission boxes; all three share OnCheckChanged_Perms, which tells
                /// them apart by their label text.
                /// </summary>
                private GUI_CheckBox Check_PermNextCopy;
                private GUI_CheckBox Check_PermNextMod;
                private GUI_CheckBox Check_PermNextTrans;

            private GUI_Panel gPanel_World;

            private GUI_Panel gPanel_Materials;
                /// <summary>
                /// Rebuilt by Populate_MaterialsList from the material refs that match the current
                /// selection.
                /// </summary>
                private GUI_ListView MaterialListView;

            private GUI_Panel gPanel_BoneTree;
                /// <summary>
                /// Each tree item's OptionalTag is the BoneTreeEntry that links it to a bone, mesh
                /// or mesh part.
                /// </summary>
                private GUI_TreeView Tree_Bones;

            private GUI_Panel gPanel_Modifiers;
                /// <summary>
                /// Drop target for modifiers dragged from another window; its items carry the
                /// applied ISubAssetModelMod as ListItemTag.
                /// </summary>
                private GUI_ListView ModifierListView;
            /// <summary>
            /// Registered with the GUI manager in Create_Controls and removed again in
            /// Window_CloseRequest.
            /// </summary>
            private GUI_ContextMenu ContextMenu_Modifier;

        //Objects
        internal Controller_ModelEdit Editor;
        /// <summary>
        /// Maps each tree item's GetItemRef Guid to its BoneTreeEntry; it is replaced wholesale on
        /// every Populate_BoneTree call.
        /// </summary>
        private Dictionary<Guid, BoneTreeEntry> BoneTreeMap;

        //State
        private string OwnerName;
        /// <summary>
        /// Set from the server timestamps in Event_ExtraProps and shown in the General panel as
        /// long date, short time and a UTC suffix.
        /// </summary>
        private DateTime DateCreated;
        private DateTime DateModified;
        /// <summary>
        /// Fixed at construction by comparing the model owner with the signed-in user ID; every
        /// edit path checks it before acting.
        /// </summary>
        private readonly bool OwnedByUser;
        /// <summary>
        /// Loaded from the model's permission value; the next-owner fields are changed in place by
        /// OnCheckChanged_Perms and sent to the editor.
        /// </summary>
        internal Permissions Perms;
        /// <summary>
        /// Width passed to the tab group for its side buttons; the physics combo width in the World
        /// panel is derived from it.
        /// </summary>
        private readonly int SideButtonSize;
        /// <summary>
        /// Set only in Event_ExtraProps and passed to Editor.EditFormClosing, so a window closed
        /// before the extra properties arrive reports false.
        /// </summary>
        private bool EditLockAquired;

        //Threading
        private readonly DebugLogger Logger;
        /// <summary>
        /// Wait cursor token taken in the constructor and removed when loading finishes;
        /// FormEnabler replaces it when the controller disables the form.
        /// </summary>
        private Guid WaitToken_LoadUnload;
        /// <summary>
        /// New for each window instance and handed to the controller as its job ID.
        /// </summary>
        private Guid EditJobID;

        //Enums
        private enum Enum_EditFormEnable
        {
            /// <summary>
            /// Initial value, which also makes the first EnableFormControls call apply all enable
            /// flags; GetExpectedEnableMode also returns it for select modes it does not handle.
            /// </summary>
            NotSet,
            /// <summary>
            /// Takes precedence over every select mode when the user does not own the model.
            /// </summary>
            NotOwner,
            Model,
            /// <summary>
            /// The three Mesh values split SelectMesh mode by how many meshes are selected: zero,
            /// one, or more.
            /// </summary>
            MeshNone,
            MeshSingle,
            MeshMultiple,
            /// <summary>
            /// Same split as the Mesh values, counted over selected parts in SelectPart mode.
            /// </summary>
            PartNone,
            PartSingle,
            PartMultiple
        }
        /// <summary>
        /// Last state applied by EnableFormControls; comparing against it avoids rewriting every
        /// control's enable flag on each call.
        /// </summary>
        private Enum_EditFormEnable FormEnableState;

        /// <summary>
        /// Order matters: the controller must exist before Create_Controls, and layout is computed
        /// only after all controls are added.
        /// </summary>
        internal Form_ModelEdit(WorldModel wrlModel) : base(true)
        {
            SideButtonSize = 75;
            EditJobID = Guid.NewGuid();
            Logger = new DebugLogger(BaseUtils.AssemblyPath, "Edit_Model");

            // ToString("N") formats the Guid as 32 hex digits without hyphens, so each model gets
            // a distinct window name.
            base.cName = form_name + wrlModel.PropBasic.ModelID.ToString("N");
            base.cWidth = 500;
            base.cHeight = 550;
            // Places the window at the bottom right. With a 1080-pixel screen height the top is
            // 1080 - (550 + 55) = 475, and with a 1920 width the left is 1920 - (500 + 10) = 1410.
            base.cTop = UIGlobals.ScreenHeight - (base.cHeight + 55);
            base.cLeft = UIGlobals.ScreenWidth - (base.cWidth + 10);
            base.WinShowTitleBar = true;

            Editor = new Controller_ModelEdit(EditJobID, wrlModel, this, Logger);

            Create_Controls();
            CalculateRenderArea();
            RenderTiles_Generate();

            Perms = new Permissions(wrlModel.PropBasic.ModelPerms);
            OwnedByUser = wrlModel.PropBasic.ModelOwner == Manager.Users.GetUserAccount.UserID;
            FormEnableState = Enum_EditFormEnable.NotSet;

            // The form stays disabled with a wait cursor until Event_ExtraProps removes this token
            // and sets cEnabled.
            WaitToken_LoadUnload = Manager.GUI.Cursors.AddWaitCursorToken();
            cEnabled = false; //we enable when model info is loaded
        }

        public override void OnWindowOpen()
        {
            // Opening the window starts the controller's work; the form is filled later when
            // Event_ExtraProps is called.
            Editor.WindowOpen();
        }

        //=======================================================
        //Interface builders
        //=======================================================

        //Final set up
        internal void Event_ExtraProps(Net_ModelInfoExtra extraProps)
        {
            // Reaching this point marks the edit lock as held, so the controller is told about it
            // when the window closes.
            EditLockAquired = true;

            cText = "Edit " + extraProps.ModelName;

            // Placeholder shown until Event_NameResolved receives the owner's user record.
            OwnerName = "Resolving...";

            DateCreated = GalaxyTimeStamp.Date_FromTimestamp(extraProps.ModelCreated);
            DateModified = GalaxyTimeStamp.Date_FromTimestamp(extraProps.ModelModified);

            // The controller takes the extra properties before any populate call, because those
            // methods read Editor.ModelEdited and Editor.AssetEditMap.
            Editor.Event_ModelPropsExtra(extraProps);

            // The owner name is fetched asynchronously; Event_NameResolved fills the Owner box
            // when the reply arrives.
            Manager.Users.RequestUserInfo(Editor.ModelOriginal.PropBasic.ModelOwner, Event_NameResolved);

            PopulateOnSelect_Model();

            Populate_BoneTree();
            Populate_ModifierList();

            // Points the model camera at the edited model using its base rotation, world position
            // and bounding diagonal; OnWindowGainedFocus repeats this call.
            Manager.Cameras.SetModelPosition(Editor.ModelEdited.PropBasic.ModelID, Editor.ModelEdited.RotationBaseMatrix, Editor.ModelEdited.WorldPositionS, Editor.ModelEdited.GroupBounding.BoundingDiagonal);
            // Releases the token taken in the constructor, then enables the form as the last step
            // so no input arrives before the controls are filled.
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken_LoadUnload);
            cEnabled = true;
        }

        private void Create_Controls()
        {
            //Tabbed Panels
            TabPanelGroup = new GUI_TabPanelGroup(SideButtonSize, 85, 10, 0);
            // The tab group is added before the other children; each CreateNewPanel call returns a
            // panel that the matching CreatePanelControls method fills.
            Controls_AddChild(TabPanelGroup);

            gPanel_General = TabPanelGroup.CreateNewPanel("General", 40, UIGlobals.UITheme.ClipManager.ico_lrg_model);
            gPanel_World = TabPanelGroup.CreateNewPanel("World", 40, UIGlobals.UITheme.ClipManager.ico_lrg_global);
            gPanel_Materials = TabPanelGroup.CreateNewPanel("Materials", 40, UIGlobals.UITheme.ClipManager.ico_lrg_material);
            gPanel_BoneTree = TabPanelGroup.CreateNewPanel("Nodes", 40, UIGlobals.UITheme.ClipManager.ico_lrg_treeview);
            gPanel_Modifiers = TabPanelGroup.CreateNewPanel("Modifiers", 40, UIGlobals.UITheme.ClipManager.ico_lrg_modifiers);

            CreatePanelControls_General(gPanel_General);
            CreatePanelControls_World(gPanel_World);
            CreatePanelControls_Texture(gPanel_Materials);
            CreatePanelControls_Bones(gPanel_BoneTree);
            CreatePanelControls_Modifiers(gPanel_Modifiers);

            //Top Control
            Create_TopBar();

            //Start on the general pannel
            TabPanelGroup.SetPanelVisible(gPanel_General.cIndex);

            //Save / Cancel
            GUI_Button btnCancel = new GUI_Button("Cancel", ButtonType.standard, ButtonEvent_Cancel);
            // Cancel sits 120 pixels from the right edge and Save 10 pixels from it, both 100 wide
            // and 32 high on the bottom edge.
            GUI_Button btnSave = new GUI_Button("Save", ButtonType.standard, ButtonEvent_Save);

            btnCancel.SetAnchorRight(120, 100);
            btnCancel.SetAnchorBottom(10, 32);
            btnSave.SetAnchorRight(10, 100);
            btnSave.SetAnchorBottom(10, 32);

            // The title-bar close button runs the same handler as Cancel, so both paths disable
            // the form before closing.
            win_button_close.Event_OnClick = ButtonEvent_Cancel;

            Controls_AddChild(btnSave);
            Controls_AddChild(btnCancel);

            //Modifier context menu
            ContextMenu_Modifier = new GUI_ContextMenu();
            // The menu is registered with the GUI manager here and removed in Window_CloseRequest.
            Manager.GUI.ContextMenu_Add(ContextMenu_Modifier);
            GUI_MenuItem itmShowModLibrary = new GUI_MenuItem("Open Modifier Library", UIGlobals.UITheme.ClipManager.ico_model, ButtonEvent_ShowModLibrary);
            ContextMenu_Modifier.Controls_AddChild(itmShowModLibrary);
            ContextMenu_Modifier.FinalizeMenuBuild();

            // Right-clicking the modifier list opens this menu, which offers the modifier library.
            ModifierListView.ContextMenu = ContextMenu_Modifier;
        }

        private void Create_TopBar()
        {
            //Top bar
            gPanel_TopBar = new GUI_Panel(string.Empty, true);
            gPanel_TopBar.SetAnchorTop(0, 77);
            gPanel_TopBar.SetAnchorLeftRight(0, 0);
            Controls_AddChild(gPanel_TopBar);

            // Splits the window width into three equal combo slots. With cWidth 500,
            // Convert.ToInt32(166.67) gives 167, minus 2 is 165, so the combos start at x = 0, 165
            // and 330.
            int inAllowedWidth = Convert.ToInt32((cWidth / 3f)) - 2;

            //Combo boxes
            Combo_DragMode = new GUI_ComboSelect();
            Combo_SelectMode = new GUI_ComboSelect();
            Combo_DragCoordSystem = new GUI_ComboSelect();

            Combo_DragMode.SetAnchorDefault(0, 2, inAllowedWidth, 32);
            Combo_SelectMode.SetAnchorDefault(inAllowedWidth, 2, inAllowedWidth, 32);
            Combo_DragCoordSystem.SetAnchorDefault((inAllowedWidth * 2), 2, inAllowedWidth, 32);

            gPanel_TopBar.Controls_AddChild(Combo_DragMode);
            gPanel_TopBar.Controls_AddChild(Combo_SelectMode);
            gPanel_TopBar.Controls_AddChild(Combo_DragCoordSystem);

            // Each combo is also registered with the GUI manager, just like the physics combo in
            // the World panel.
            Manager.GUI.ComboMenu_Add(Combo_DragMode);
            Manager.GUI.ComboMenu_Add(Combo_SelectMode);
            Manager.GUI.ComboMenu_Add(Combo_DragCoordSystem);

            GUI_MenuItem _selModel = new GUI_MenuItem("Select Model", UIGlobals.UITheme.ClipManager.ico_model);
            GUI_MenuItem _selMesh = new GUI_MenuItem("Select Mesh", UIGlobals.UITheme.ClipManager.ico_model);
            GUI_MenuItem _selGeo = new GUI_MenuItem("Select Geometry", UIGlobals.UITheme.ClipManager.ico_model);
            // Triangle, line and vertex options have no icon; only the first three select modes
            // are handled by GetExpectedEnableMode.
            GUI_MenuItem _selTris = new GUI_MenuItem("Select Triangle", Rectangle.Empty);
            GUI_MenuItem _selLines = new GUI_MenuItem("Select Line", Rectangle.Empty);
            GUI_MenuItem _selVerts = new GUI_MenuItem("Select Vertex", Rectangle.Empty);
            GUI_MenuItem _dragP = new GUI_MenuItem("Drag Position", UIGlobals.UITheme.ClipManager.ico_move);
            GUI_MenuItem _dragR = new GUI_MenuItem("Drag Rotation", UIGlobals.UITheme.ClipManager.ico_rotate);
            GUI_MenuItem _dragS = new GUI_MenuItem("Drag Scale", UIGlobals.UITheme.ClipManager.ico_scale);
            GUI_MenuItem _coordW = new GUI_MenuItem("World Coords", UIGlobals.UITheme.ClipManager.ico_globe);
            GUI_MenuItem _coordM = new GUI_MenuItem("Model Coords", UIGlobals.UITheme.ClipManager.ico_model);

            // OptionEnum stores the enum as an int so the change handlers can cast it back into
            // the matching mode, action or coordinate system.
            _selModel.OptionEnum = Convert.ToInt32(Enum_ModelEditMode.SelectModel);
            _selMesh.OptionEnum = Convert.ToInt32(Enum_ModelEditMode.SelectMesh);
            _selGeo.OptionEnum = Convert.ToInt32(Enum_ModelEditMode.SelectPart);
            _selTris.OptionEnum = Convert.ToInt32(Enum_ModelEditMode.SelectTriangle);
            _selLines.OptionEnum = Convert.ToInt32(Enum_ModelEditMode.SelectLine);
            _selVerts.OptionEnum = Convert.ToInt32(Enum_ModelEditMode.SelectVertex);
            _dragP.OptionEnum = Convert.ToInt32(Enum_ModelDragAction.DragPosition);
            _dragR.OptionEnum = Convert.ToInt32(Enum_ModelDragAction.DragRotation);
            _dragS.OptionEnum = Convert.ToInt32(Enum_ModelDragAction.DragScale);
            _coordW.OptionEnum = Convert.ToInt32(Enum_CoordSystem.World);
            _coordM.OptionEnum = Convert.ToInt32(Enum_CoordSystem.Model);

            Combo_DragMode.AddComboOption(_dragP, ComboChanged_DragMode);
            Combo_DragMode.AddComboOption(_dragR, ComboChanged_DragMode);
            Combo_DragMode.AddComboOption(_dragS, ComboChanged_DragMode);

            Combo_SelectMode.AddComboOption(_selModel, ComboChanged_SelectMode);
            Combo_SelectMode.AddComboOption(_selMesh, ComboChanged_SelectMode);
            Combo_SelectMode.AddComboOption(_selGeo, ComboChanged_SelectMode);
            Combo_SelectMode.AddComboOption(_selTris, ComboChanged_SelectMode);
            Combo_SelectMode.AddComboOption(_selLines, ComboChanged_SelectMode);
            Combo_SelectMode.AddComboOption(_selVerts, ComboChanged_SelectMode);

            Combo_DragCoordSystem.AddComboOption(_coordW, ComboChanged_CoordSystem);
            Combo_DragCoordSystem.AddComboOption(_coordM, ComboChanged_CoordSystem);

            //Upper button links for update box
            GUI_ButtonBarImage barModelAction = new GUI_ButtonBarImage(32, 5, 5);
            // Each image button below has its own handler; all three check ownership and modify
            // permission before acting.
            gPanel_TopBar.Controls_AddChild(barModelAction);

            barModelAction.AddButton("Delete", UIGlobals.UITheme.ClipManager.ico_delete, ButtonEvent_DeleteBoneSelection);
            barModelAction.AddButton("Invert", UIGlobals.UITheme.ClipManager.ico_invert, ButtonEvent_InvertSelection);
            barModelAction.AddButton("Split", UIGlobals.UITheme.ClipManager.ico_split, ButtonEvent_SplitGeometry);

            // Each button's label link is registered as a hover label with the GUI manager.
            foreach (GUI_Label itm in barModelAction.ButtonLabelLinks.Values)
            {
                Manager.GUI.HoverLabel_Add(itm);
            }
        }

        private void CreatePanelControls_General(GUI_Panel panel)
        {
            // Rows step down by the theme tile size plus 5; each label is generated from its
            // textbox, and input boxes start 100 pixels from the left.
            int ypos = 10;
            int left = 100;

            //Name
            Text_ModelName = new GUI_TextBox("-");
            Text_ModelName.SetAnchorLeftRight(left, 10);
            Text_ModelName.SetAnchorTop(ypos, 32);
            // Return and lost focus both commit the name through TextboxChanged_ModelName.
            Text_ModelName.Event_OnReturn = TextboxChanged_ModelName;
            Text_ModelName.Event_OnLostFocus = TextboxChanged_ModelName;

            GUI_Label labName = Text_ModelName.GenerateLabel("Name");
            panel.Controls_AddChild(Text_ModelName);
            panel.Controls_AddChild(labName);

            //Owner
            ypos += UIGlobals.UITheme.ClipManager.tile_size + 5;

            Text_ModelOwner = new GUI_TextBox("-");
            Text_ModelOwner.SetAnchorLeftRight(left, 10);
            Text_ModelOwner.SetAnchorTop(ypos, 32);
            Text_ModelOwner.ReadOnly = true;

            GUI_Label labOwner = Text_ModelOwner.GenerateLabel("Owner");
            panel.Controls_AddChild(Text_ModelOwner);
            panel.Controls_AddChild(labOwner);

            //Created
            ypos += UIGlobals.UITheme.ClipManager.tile_size + 5;

            Text_Created = new GUI_TextBox("-");
            Text_Created.SetAnchorLeftRight(left, 10);
            Text_Created.SetAnchorTop(ypos, 32);
            Text_Created.ReadOnly = true;

            GUI_Label labCreated = Text_Created.GenerateLabel("Created");
            panel.Controls_AddChild(Text_Created);
            panel.Controls_AddChild(labCreated);

            //Modified
            ypos += UIGlobals.UITheme.ClipManager.tile_size + 5;

            Text_Modified = new GUI_TextBox("-");
            Text_Modified.SetAnchorLeftRight(left, 10);
            Text_Modified.SetAnchorTop(ypos, 32);
            Text_Modified.ReadOnly = true;

            GUI_Label labModified = Text_Modified.GenerateLabel("Modified");
            panel.Controls_AddChild(Text_Modified);
            panel.Controls_AddChild(labModified);

            //Permissions
            ypos += UIGlobals.UITheme.ClipManager.tile_size + 5;
            // The three boxes in a row sit at left, left + 10 + wid and left + 20 + 2 × wid, which
            // is 100, 185 and 270 pixels.
            int wid = 75;

            // A null handler leaves these current-permission boxes without a change callback.
            Check_PermCopy = new GUI_CheckBox("Copy", true, null);
            Check_PermMod = new GUI_CheckBox("Modify", true, null);
            Check_PermTrans = new GUI_CheckBox("Transfer", true, null);

            Check_PermCopy.SetAnchorDefault(left, ypos, wid, -1);
            Check_PermMod.SetAnchorDefault(left + 10 + wid, ypos, wid, -1);
            Check_PermTrans.SetAnchorDefault(left + 20 + (wid * 2), ypos, wid, -1);

            panel.Controls_AddChild(Check_PermCopy);
            panel.Controls_AddChild(Check_PermMod);
            panel.Controls_AddChild(Check_PermTrans);

            // The row labels are generated from Text_Modified and then moved to this row's ypos.
            GUI_Label labPerm = Text_Modified.GenerateLabel("Permissions");
            labPerm.cTop = ypos;
            panel.Controls_AddChild(labPerm);

            //Transfer actions
            ypos += UIGlobals.UITheme.ClipManager.tile_size + 5;

            // Only the next-owner row has a change handler; OnCheckChanged_Perms reads each box's
            // label text to decide which permission field to set.
            Check_PermNextCopy = new GUI_CheckBox("Copy", true, OnCheckChanged_Perms);
            Check_PermNextMod = new GUI_CheckBox("Modify", true, OnCheckChanged_Perms);
            Check_PermNextTrans = new GUI_CheckBox("Transfer", true, OnCheckChanged_Perms);

            Check_PermNextCopy.SetAnchorDefault(left, ypos, wid, -1);
            Check_PermNextMod.SetAnchorDefault(left + 10 + wid, ypos, wid, -1);
            Check_PermNextTrans.SetAnchorDefault(left + 20 + (wid * 2), ypos, wid, -1);

            panel.Controls_AddChild(Check_PermNextCopy);
            panel.Controls_AddChild(Check_PermNextMod);
            panel.Controls_AddChild(Check_PermNextTrans);

            GUI_Label labNextPerm = Text_Modified.GenerateLabel("Next Owner");
            labNextPerm.cTop = ypos;
            panel.Controls_AddChild(labNextPerm);
        }

        private void CreatePanelControls_World(GUI_Panel panel)
        {
            // Position boxes are 100 wide in the left column; wid later drops to 70 for the
            // rotation, scale and UV scale boxes in the middle and right columns.
            int wid = 100;

            int top_row = 25;
            int mid_row = 60;
            int bot_row = 95;

            // UV rows sit below the transform block; both texture labels sit at bot_row + 40 =
            // 135.
            int uv_top_row = 160;
            int uv_bot_row = 195;

            int left_col = 25;
            int mid_col = 160;
            int rht_col = 265;

            Text_PosX = new GUI_TextBox();
            Text_PosY = new GUI_TextBox();
            Text_PosZ = new GUI_TextBox();

            Text_PosX.SetAnchorDefault(left_col, 25, wid, 32);
            Text_PosY.SetAnchorDefault(left_col, 60, wid, 32);
            Text_PosZ.SetAnchorDefault(left_col, bot_row, wid, 32);

            // All three position boxes share one handler, which reads every box and sends an
            // absolute position.
            Text_PosX.Event_OnReturn = TextboxChanged_Position;
            Text_PosX.Event_OnLostFocus = TextboxChanged_Position;
            Text_PosY.Event_OnReturn = TextboxChanged_Position;
            Text_PosY.Event_OnLostFocus = TextboxChanged_Position;
            Text_PosZ.Event_OnReturn = TextboxChanged_Position;
            Text_PosZ.Event_OnLostFocus = TextboxChanged_Position;

            GUI_Label labPos = new GUI_Label("Position");
            labPos.SetAnchorDefault(left_col, 0, (wid + 27), 20);
            labPos.cTextHAlign = UICHorizontalAlign.Centre;
            panel.Controls_AddChild(labPos);

            GUI_Label labOffset = new GUI_Label("Texture Offset");
            labOffset.SetAnchorDefault(left_col, bot_row + 40, (wid + 27), 20);
            labOffset.cTextHAlign = UICHorizontalAlign.Centre;

            Text_OffsetU = new GUI_TextBox();
            Text_OffsetV = new GUI_TextBox();

            Text_OffsetU.SetAnchorDefault(left_col, uv_top_row, wid, 32);
            Text_OffsetV.SetAnchorDefault(left_col, uv_bot_row, wid, 32);

            // Texture offset and scale boxes commit the same way as the transform boxes, reading
            // both U and V on every change.
            Text_OffsetU.Event_OnReturn = TextboxChanged_UVOffset;
            Text_OffsetU.Event_OnLostFocus = TextboxChanged_UVOffset;
            Text_OffsetV.Event_OnReturn = TextboxChanged_UVOffset;
            Text_OffsetV.Event_OnLostFocus = TextboxChanged_UVOffset;

            panel.Controls_AddChild(labOffset);
            panel.Controls_AddChild(Text_OffsetU);
            panel.Controls_AddChild(Text_OffsetV);

            wid = 70;

            GUI_Label labScaleUV = new GUI_Label("Texture Scale");
            labScaleUV.SetAnchorDefault(rht_col, bot_row + 40, (wid + 27), 20);
            labScaleUV.cTextHAlign = UICHorizontalAlign.Centre;

            Text_ScaleU = new GUI_TextBox();
            Text_ScaleV = new GUI_TextBox();

            Text_ScaleU.SetAnchorDefault(rht_col, uv_top_row, wid, 32);
            Text_ScaleV.SetAnchorDefault(rht_col, uv_bot_row, wid, 32);

            Text_ScaleU.Event_OnReturn = TextboxChanged_UVScale;
            Text_ScaleU.Event_OnLostFocus = TextboxChanged_UVScale;
            Text_ScaleV.Event_OnReturn = TextboxChanged_UVScale;
            Text_ScaleV.Event_OnLostFocus = TextboxChanged_UVScale;

            panel.Controls_AddChild(labScaleUV);
            panel.Controls_AddChild(Text_ScaleU);
            panel.Controls_AddChild(Text_ScaleV);

            Text_RotX = new GUI_TextBox();
            Text_RotY = new GUI_TextBox();
            Text_RotZ = new GUI_TextBox();

            Text_RotX.SetAnchorDefault(mid_col, top_row, wid, 32);
            Text_RotY.SetAnchorDefault(mid_col, mid_row, wid, 32);
            Text_RotZ.SetAnchorDefault(mid_col, bot_row, wid, 32);

            Text_RotX.Event_OnReturn = TextboxChanged_Rotation;
            Text_RotX.Event_OnLostFocus = TextboxChanged_Rotation;
            Text_RotY.Event_OnReturn = TextboxChanged_Rotation;
            Text_RotY.Event_OnLostFocus = TextboxChanged_Rotation;
            Text_RotZ.Event_OnReturn = TextboxChanged_Rotation;
            Text_RotZ.Event_OnLostFocus = TextboxChanged_Rotation;

            GUI_Label labRot = new GUI_Label("Rotation");
            labRot.SetAnchorDefault(mid_col, 0, (wid + 27), 20);
            labRot.cTextHAlign = UICHorizontalAlign.Centre;
            panel.Controls_AddChild(labRot);

            Text_ScaleX = new GUI_TextBox();
            Text_ScaleY = new GUI_TextBox();
            Text_ScaleZ = new GUI_TextBox();

            Text_ScaleX.SetAnchorDefault(rht_col, top_row, wid, 32);
            Text_ScaleY.SetAnchorDefault(rht_col, mid_row, wid, 32);
            Text_ScaleZ.SetAnchorDefault(rht_col, bot_row, wid, 32);

            Text_ScaleX.Event_OnReturn = TextboxChanged_Scale;
            Text_ScaleX.Event_OnLostFocus = TextboxChanged_Scale;
            Text_ScaleY.Event_OnReturn = TextboxChanged_Scale;
            Text_ScaleY.Event_OnLostFocus = TextboxChanged_Scale;
            Text_ScaleZ.Event_OnReturn = TextboxChanged_Scale;
            Text_ScaleZ.Event_OnLostFocus = TextboxChanged_Scale;

            GUI_Label labScale = new GUI_Label("Scale");
            labScale.SetAnchorDefault(rht_col, 0, (wid + 27), 20);
            labScale.cTextHAlign = UICHorizontalAlign.Centre;
            panel.Controls_AddChild(labScale);

            //Extra labels
            GUI_Label labPosX = Text_PosX.GenerateLabel("X");
            GUI_Label labPosY = Text_PosY.GenerateLabel("Y");
            GUI_Label labPosZ = Text_PosZ.GenerateLabel("Z");

            GUI_Label labOffsU = Text_OffsetU.GenerateLabel("U");
            GUI_Label labOffsV = Text_OffsetV.GenerateLabel("V");

            // Every transform and UV box is marked NumericOnly because the handlers convert their
            // text with Convert.ToSingle.
            Text_PosX.NumericOnly = Text_PosY.NumericOnly = Text_PosZ.NumericOnly = true;
            Text_RotX.NumericOnly = Text_RotY.NumericOnly = Text_RotZ.NumericOnly = true;
            Text_ScaleX.NumericOnly = Text_ScaleY.NumericOnly = Text_ScaleZ.NumericOnly = true;
            Text_OffsetU.NumericOnly = Text_OffsetV.NumericOnly = true;
            Text_ScaleU.NumericOnly = Text_ScaleV.NumericOnly = true;

            panel.Controls_AddChild(labPosX);
            panel.Controls_AddChild(labPosY);
            panel.Controls_AddChild(labPosZ);

            panel.Controls_AddChild(labOffsU);
            panel.Controls_AddChild(labOffsV);

            //Add controls
            panel.Controls_AddChild(Text_PosX);
            panel.Controls_AddChild(Text_PosY);
            panel.Controls_AddChild(Text_PosZ);

            panel.Controls_AddChild(Text_RotX);
            panel.Controls_AddChild(Text_RotY);
            panel.Controls_AddChild(Text_RotZ);

            panel.Controls_AddChild(Text_ScaleX);
            panel.Controls_AddChild(Text_ScaleY);
            panel.Controls_AddChild(Text_ScaleZ);

            //Num up/down - doing them later so we can pass the position of the textboxes
            GUI_NumericScroll bumpPosX = new GUI_NumericScroll(NumericScroll_PosX);
            GUI_NumericScroll bumpPosY = new GUI_NumericScroll(NumericScroll_PosY);
            GUI_NumericScroll bumpPosZ = new GUI_NumericScroll(NumericScroll_PosZ);

            GUI_NumericScroll bumpRotX = new GUI_NumericScroll(NumericScroll_RotX);
            GUI_NumericScroll bumpRotY = new GUI_NumericScroll(NumericScroll_RotY);
            GUI_NumericScroll bumpRotZ = new GUI_NumericScroll(NumericScroll_RotZ);

            GUI_NumericScroll bumpScaleX = new GUI_NumericScroll(NumericScroll_ScaleX);
            GUI_NumericScroll bumpScaleY = new GUI_NumericScroll(NumericScroll_ScaleY);
            GUI_NumericScroll bumpScaleZ = new GUI_NumericScroll(NumericScroll_ScaleZ);

            GUI_NumericScroll bumpOffsetX = new GUI_NumericScroll(NumericScroll_OffsetU);
            GUI_NumericScroll bumpOffsetY = new GUI_NumericScroll(NumericScroll_OffsetV);

            GUI_NumericScroll bumpScaleU = new GUI_NumericScroll(NumericScroll_ScaleU);
            GUI_NumericScroll bumpScaleV = new GUI_NumericScroll(NumericScroll_ScaleV);

            bumpPosX.SetAnchorDefault(Text_PosX.cLeft + Text_PosX.cWidth - 5, Text_PosX.cTop, 0, 0);
            bumpPosY.SetAnchorDefault(Text_PosY.cLeft + Text_PosY.cWidth - 5, Text_PosY.cTop, 0, 0);
            bumpPosZ.SetAnchorDefault(Text_PosZ.cLeft + Text_PosZ.cWidth - 5, Text_PosZ.cTop, 0, 0);

            bumpRotX.SetAnchorDefault(Text_RotX.cLeft + Text_RotX.cWidth - 5, Text_RotX.cTop, 0, 0);
            bumpRotY.SetAnchorDefault(Text_RotY.cLeft + Text_RotY.cWidth - 5, Text_RotY.cTop, 0, 0);
            bumpRotZ.SetAnchorDefault(Text_RotZ.cLeft + Text_RotZ.cWidth - 5, Text_RotZ.cTop, 0, 0);

            bumpScaleX.SetAnchorDefault(Text_ScaleX.cLeft + Text_ScaleX.cWidth - 5, Text_ScaleX.cTop, 0, 0);
            bumpScaleY.SetAnchorDefault(Text_ScaleY.cLeft + Text_ScaleY.cWidth - 5, Text_ScaleY.cTop, 0, 0);
            bumpScaleZ.SetAnchorDefault(Text_ScaleZ.cLeft + Text_ScaleZ.cWidth - 5, Text_ScaleZ.cTop, 0, 0);

            bumpOffsetX.SetAnchorDefault(Text_OffsetU.cLeft + Text_OffsetU.cWidth - 5, Text_OffsetU.cTop, 0, 0);
            bumpOffsetY.SetAnchorDefault(Text_OffsetV.cLeft + Text_OffsetV.cWidth - 5, Text_OffsetV.cTop, 0, 0);

            bumpScaleU.SetAnchorDefault(Text_ScaleU.cLeft + Text_ScaleU.cWidth - 5, Text_ScaleU.cTop, 0, 0);
            bumpScaleV.SetAnchorDefault(Text_ScaleV.cLeft + Text_ScaleV.cWidth - 5, Text_ScaleV.cTop, 0, 0);

            // Rotation steps are in degrees and the scroll handlers turn them into radians, so one
            // step of 10 becomes about 0.1745 rad. UV steps are 0.1, and position and scale use
            // the scroller's default.
            bumpRotX.cIncrementValue = bumpRotY.cIncrementValue = bumpRotZ.cIncrementValue = 10.0f;
            bumpOffsetX.cIncrementValue = bumpOffsetY.cIncrementValue = 0.1f;
            bumpScaleU.cIncrementValue = bumpScaleV.cIncrementValue = 0.1f;

            panel.Controls_AddChild(bumpPosX);
            panel.Controls_AddChild(bumpPosY);
            panel.Controls_AddChild(bumpPosZ);
            panel.Controls_AddChild(bumpRotX);
            panel.Controls_AddChild(bumpRotY);
            panel.Controls_AddChild(bumpRotZ);
            panel.Controls_AddChild(bumpScaleX);
            panel.Controls_AddChild(bumpScaleY);
            panel.Controls_AddChild(bumpScaleZ);
            panel.Controls_AddChild(bumpOffsetX);
            panel.Controls_AddChild(bumpOffsetY);
            panel.Controls_AddChild(bumpScaleU);
            panel.Controls_AddChild(bumpScaleV);

            //Physics and collisions
            int ypos = uv_bot_row + 40;

            Check_PhysicsSource = new GUI_CheckBox("Physics Mesh Override", false, OnCheckChanged_PhysicsSource);
            Check_PhysicsSource.SetAnchorTop(ypos, 32);
            Check_PhysicsSource.SetAnchorLeftRight(25, 25);
            panel.Controls_AddChild(Check_PhysicsSource);
            ypos += 32;

            Combo_PhysicsShape = new GUI_ComboSelect();
            // The combo fills the rest of the panel: with cWidth 500 and side buttons 75 wide it
            // is 500 - 235 = 265 pixels wide.
            int w = cWidth - (SideButtonSize + 160);
            Combo_PhysicsShape.SetAnchorDefault(120, ypos, w, 32);
            panel.Controls_AddChild(Combo_PhysicsShape);

            GUI_Label labPhyShape = new GUI_Label("Physics Shape");
            labPhyShape.SetAnchorDefault(10, ypos + 5, 100, 20);  //offset the top by 5 to center it to the combo box
            ypos += 35;

            labPhyShape.cTextHAlign = UICHorizontalAlign.Right;
            panel.Controls_AddChild(labPhyShape);

            Manager.GUI.ComboMenu_Add(Combo_PhysicsShape);

            GUI_MenuItem itmNone = new GUI_MenuItem("No Physics", UIGlobals.UITheme.ClipManager.ico_model);
            GUI_MenuItem itmBox = new GUI_MenuItem("Bounding Box", UIGlobals.UITheme.ClipManager.ico_model);
            GUI_MenuItem itmSphere = new GUI_MenuItem("Bounding Sphere", UIGlobals.UITheme.ClipManager.ico_model);
            GUI_MenuItem itmBoxCustom = new GUI_MenuItem("Custom Box", UIGlobals.UITheme.ClipManager.ico_model);
            GUI_MenuItem itmSphereCustom = new GUI_MenuItem("Custom Sphere", UIGlobals.UITheme.ClipManager.ico_model);
            GUI_MenuItem itmCylinderCustom = new GUI_MenuItem("Custom Cylinder", UIGlobals.UITheme.ClipManager.ico_model);

            // Each option carries its Enum_PhysicsShape value; ComboChanged_PhysicsShape casts it
            // back through byte.
            itmNone.OptionEnum = (int)Enum_PhysicsShape.NoPhysics;
            itmBox.OptionEnum = (int)Enum_PhysicsShape.BoundingBox;
            itmSphere.OptionEnum = (int)Enum_PhysicsShape.BoundingSphere;
            itmBoxCustom.OptionEnum = (int)Enum_PhysicsShape.CustomBox;
            itmSphereCustom.OptionEnum = (int)Enum_PhysicsShape.CustomSphere;
            itmCylinderCustom.OptionEnum = (int)Enum_PhysicsShape.CustomCylinder;

            // These options are added with a third argument of false, unlike the top-bar combo
            // options.
            Combo_PhysicsShape.AddComboOption(itmNone, ComboChanged_PhysicsShape, false);
            Combo_PhysicsShape.AddComboOption(itmBox, ComboChanged_PhysicsShape, false);
            Combo_PhysicsShape.AddComboOption(itmSphere, ComboChanged_PhysicsShape, false);
            Combo_PhysicsShape.AddComboOption(itmBoxCustom, ComboChanged_PhysicsShape, false);
            Combo_PhysicsShape.AddComboOption(itmSphereCustom, ComboChanged_PhysicsShape, false);
            Combo_PhysicsShape.AddComboOption(itmCylinderCustom, ComboChanged_PhysicsShape, false);

            // Called once after all of the panel's combo boxes exist.
            panel.ShuntCombos();
        }

        private void CreatePanelControls_Texture(GUI_Panel panel)
        {
            MaterialListView = new GUI_ListView(false);
            MaterialListView.SetAnchorLeftRight(1, 1);
            MaterialListView.SetAnchorTopBottom(1, 1);

            panel.Controls_AddChild(MaterialListView);
        }

        private void CreatePanelControls_Bones(GUI_Panel panel)
        {
            // The tree is built later in Populate_BoneTree; user selection changes go to
            // Event_BoneTreeSelectionChanged.
            Tree_Bones = new GUI_TreeView(true);
            Tree_Bones.SetAnchorLeftRight(1, 1);
            Tree_Bones.SetAnchorTopBottom(1, 1);

            panel.Controls_AddChild(Tree_Bones);
            Tree_Bones.Event_SelectionUserChange = Event_BoneTreeSelectionChanged;
        }

        private void CreatePanelControls_Modifiers(GUI_Panel panel)
        {
            ModifierListView = new GUI_ListView(false);
            ModifierListView.SetAnchorLeftRight(1, 1);
            // The top 32 pixels are left free for the text button bar added below.
            ModifierListView.SetAnchorTopBottom(32, 1);  //we leave a gap at the top for the buttons to go in
            // Marking the list as a drop target lets DragDrop_DropAction receive modifiers dragged
            // from the library window.
            ModifierListView.cDragType = Enum_DDType.Target;
            panel.Controls_AddChild(ModifierListView);
            ModifierListView.SetEmptyListCaption = "Drop Modifiers From Library Here";

            GUI_ButtonBarText barmodact = new GUI_ButtonBarText(1, 1, 1);   //no anchors, this will also act to separate the panel from the modifier list
            panel.Controls_AddChild(barmodact);

            barmodact.AddButton("Open Library", ButtonEvent_ShowModLibrary);
            barmodact.AddButton("Remove Selected", ButtonEvent_RemoveModifier);
        }

        /// <summary>
        /// Only drops that come from a different window are handled, and only when the dragged item
        /// is a modifier list item.
        /// </summary>
        public override void DragDrop_DropAction(IUIControl source, IUIControl target)
        {
            //Drop from a different window?
            if (source.cParentWindow != target.cParentWindow)
            {
                if (source is GUI_ListItemModelMod)
                {
                    ISubAssetModelMod mods = (source as GUI_ListItemModelMod).ListItemTag as ISubAssetModelMod;
                    // A clone is added rather than the dragged item's own sub-asset object;
                    // Modifier_Add still checks ownership and permission.
                    Modifier_Add(mods.Clone());
                }
            }
        }

        /// <summary>
        /// Teardown order: drop input focus, leave the model camera, tell the controller whether
        /// the edit lock was held, unregister the context menu, release the wait token, then close
        /// the form.
        /// </summary>
        public override void Window_CloseRequest(IUIControl source)
        {
            WinInputFocus = null;
            Manager.Cameras.ExitModelCamera(Editor.ModelEdited.PropBasic.ModelID);
            Editor.EditFormClosing(EditLockAquired);
            Manager.GUI.ContextMenu_Remove(ContextMenu_Modifier);
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken_LoadUnload);
            Manager.GUI.Form_Close(this);
        }

        //==================================================
        //UI Events
        //==================================================
        #region UI_Events
        public override void OnWindowGainedFocus()
        {
            // The camera is reset only once the form is enabled, because before Event_ExtraProps
            // runs the model data for the camera call is not yet in place.
            base.OnWindowGainedFocus();

            //Reset camera position
            if (cEnabled) { Manager.Cameras.SetModelPosition(Editor.ModelEdited.PropBasic.ModelID, Editor.ModelEdited.RotationBaseMatrix, Editor.ModelEdited.WorldPositionS, Editor.ModelEdited.GroupBounding.BoundingDiagonal); }
        }

        /// <summary>
        /// Turns ownership, select mode and selection count into one state. Non-owners always get
        /// NotOwner, and select modes not handled by the switch give NotSet.
        /// </summary>
        private Enum_EditFormEnable GetExpectedEnableMode()
        {
            if (!OwnedByUser) { return Enum_EditFormEnable.NotOwner; }

            switch (Editor.SelectMode)
            {
                case Enum_ModelEditMode.SelectModel:
                    return Enum_EditFormEnable.Model;

                case Enum_ModelEditMode.SelectMesh:
                    // A mesh-mode selection of two meshes gives MeshMultiple, and no selected
                    // meshes gives MeshNone.
                    if (Editor.Selection.Meshes.Count == 0) { return Enum_EditFormEnable.MeshNone; }
                    if (Editor.Selection.Meshes.Count == 1) { return Enum_EditFormEnable.MeshSingle; }
                    return Enum_EditFormEnable.MeshMultiple;

                case Enum_ModelEditMode.SelectPart:
                    if (Editor.Selection.Parts.Count == 0) { return Enum_EditFormEnable.PartNone; }
                    if (Editor.Selection.Parts.Count == 1) { return Enum_EditFormEnable.PartSingle; }
                    return Enum_EditFormEnable.PartMultiple;
            }

            return Enum_EditFormEnable.NotSet;
        }

        /// <summary>
        /// Applies the enable flags for the state from GetExpectedEnableMode, but only when that
        /// state differs from FormEnableState.
        /// </summary>
        private void EnableFormControls()
        {
            Enum_EditFormEnable expectedEnum = GetExpectedEnableMode();
            // Single-mesh editing covers the whole model or exactly one mesh; multiple-mesh
            // editing adds selections of several meshes. Part states fall into neither.
            bool enableSingleMesh = expectedEnum == Enum_EditFormEnable.Model || expectedEnum == Enum_EditFormEnable.MeshSingle;
            bool enableMultipleMesh = enableSingleMesh || expectedEnum == Enum_EditFormEnable.MeshMultiple;

            //If its not same as the previous state, change all of these
            if (expectedEnum != FormEnableState)
            {
                FormEnableState = expectedEnum;

                // The coordinate-system combo is disabled only in Model state; every other state
                // leaves it enabled.
                Combo_DragCoordSystem.cEnabled = (expectedEnum != Enum_EditFormEnable.Model);
                Text_ModelName.cEnabled = enableSingleMesh;

                // Physics override and the UV boxes are enabled for any owned state, including
                // part selections.
                Check_PhysicsSource.cEnabled = (expectedEnum != Enum_EditFormEnable.NotOwner);
                Check_PermNextCopy.cEnabled = (expectedEnum == Enum_EditFormEnable.Model);
                Check_PermNextMod.cEnabled = (expectedEnum == Enum_EditFormEnable.Model);
                Check_PermNextTrans.cEnabled = (expectedEnum == Enum_EditFormEnable.Model);

                //Position / rotation bar
                Text_PosX.cEnabled = enableSingleMesh;
                Text_PosY.cEnabled = enableSingleMesh;
                Text_PosZ.cEnabled = enableSingleMesh;

                Text_RotX.cEnabled = enableSingleMesh;
                Text_RotY.cEnabled = enableSingleMesh;
                Text_RotZ.cEnabled = enableSingleMesh;

                Text_ScaleX.cEnabled = enableSingleMesh;
                Text_ScaleY.cEnabled = enableSingleMesh;
                Text_ScaleZ.cEnabled = enableSingleMesh;

                Text_OffsetU.cEnabled = (expectedEnum != Enum_EditFormEnable.NotOwner);
                Text_OffsetV.cEnabled = Text_OffsetU.cEnabled;

                Text_ScaleU.cEnabled = Text_OffsetU.cEnabled;
                Text_ScaleV.cEnabled = Text_OffsetU.cEnabled;

                // The next-owner boxes end up enabled only in Model state and only when the
                // matching current permission holds. If Perms.Copy is false, Next Copy stays
                // disabled even for the owner.
                Check_PermNextCopy.cEnabled = (expectedEnum == Enum_EditFormEnable.Model && Perms.Copy == true);
                Check_PermNextMod.cEnabled = (expectedEnum == Enum_EditFormEnable.Model && Perms.Modify == true);
                Check_PermNextTrans.cEnabled = (expectedEnum == Enum_EditFormEnable.Model && Perms.Transfer == true);
            }

            //These can change without the main state changing
            Combo_PhysicsShape.cEnabled = (expectedEnum == Enum_EditFormEnable.Model || (enableMultipleMesh && Check_PhysicsSource.cSelected));
        }
        #endregion

        //==================================================
        //UI Populators
        //==================================================
        #region Controls_Populate
        internal void SetSelectionMode(Enum_ModelEditMode enEditMode, bool force = false)
        {
            // The non-short-circuit | evaluates both sides; force reapplies a mode that is already
            // active.
            if (Editor.SelectMode != enEditMode | force)
            {
                Editor.SelectMode = enEditMode;
                // Clearing the tree also clears Editor.Selection, so each mode switch starts from
                // an empty selection.
                ClearTreeSelection();

                switch (Editor.SelectMode)
                {
                    case Enum_ModelEditMode.SelectModel:
                        PopulateOnSelect_Model();
                        break;

                    case Enum_ModelEditMode.SelectMesh:
                        // Mesh and part modes start with the first part of the first mesh selected
                        // through the same path as a scene click, which assumes the model has at
                        // least one mesh with one part.
                        BaseMesh msh1 = Editor.ModelEdited.GetMeshList[0];
                        Event_ModelClicked(msh1, msh1.GetParts[0]);
                        PopulateOnSelect_Mesh();
                        break;

                    case Enum_ModelEditMode.SelectPart:
                    case Enum_ModelEditMode.SelectTriangle:
                        BaseMesh msh2 = Editor.ModelEdited.GetMeshList[0];
                        Event_ModelClicked(msh2, msh2.GetParts[0]);
                        PopulateOnSelect_MeshPart();
                        break;
                }
            }
        }

        private void SetDragMode(Enum_ModelDragAction enDragAction)
        {
            if (Editor.DragMode != enDragAction)
            {
                Editor.DragMode = enDragAction;
                // Switching to scale dragging asks the selection to recalculate its offset before
                // any scale drag begins.
                if (enDragAction == Enum_ModelDragAction.DragScale) { Editor.Selection.RecalculateOffset(); }
            }
        }

        private void PopulateOnSelect_Model()
        {
            WorldModel mdl = Editor.ModelEdited;

            Text_ModelName.cText = mdl.PropExtra.ModelName;
            Text_ModelOwner.cText = OwnerName;
            // Shown as a long date, " at ", a short time and a " UTC" suffix, all in the current
            // culture's formats.
            Text_Created.cText = DateCreated.ToLongDateString() + " at " + DateCreated.ToShortTimeString() + " UTC";
            Text_Modified.cText = DateModified.ToLongDateString() + " at " + DateModified.ToShortTimeString() + " UTC";

            Check_PhysicsSource.cSelected = mdl.Asset_Model.PhysicsMeshOverride;
            // Model mode shows the physics settings stored on the model asset and resets the drag
            // coordinate system to World.
            Combo_PhysicsShape.SetSelected((int)mdl.Asset_Model.PhysicsShape, true);
            Combo_DragCoordSystem.SetSelected((int)Enum_CoordSystem.World, true);

            Check_PermCopy.cSelected = Perms.EffectiveCopy;
            Check_PermMod.cSelected = Perms.Modify;
            Check_PermTrans.cSelected = Perms.EffectiveTrans;
            Check_PermNextCopy.cSelected = Perms.CopyNext;
            Check_PermNextMod.cSelected = Perms.ModifyNext;
            Check_PermNextTrans.cSelected = Perms.TransNext;

            // In model mode, UV offset and scale come from the first part of the first mesh.
            Text_OffsetU.cText = mdl.GetMeshList[0].GetParts[0].AssetMeshPart.UV_Offset.X.ToString("#,##0.00");
            Text_OffsetV.cText = mdl.GetMeshList[0].GetParts[0].AssetMeshPart.UV_Offset.Y.ToString("#,##0.00");
            Text_ScaleU.cText = mdl.GetMeshList[0].GetParts[0].AssetMeshPart.UV_Scale.X.ToString("#,##0.00");
            Text_ScaleV.cText = mdl.GetMeshList[0].GetParts[0].AssetMeshPart.UV_Scale.Y.ToString("#,##0.00");

            // The transform boxes show the model's world position, rotation and scale from its
            // basic properties.
            Populate_PosRotScale(mdl.PropBasic.WorldPosition, mdl.PropBasic.WorldRotation, mdl.PropBasic.WorldScale);
            // The full material list is shown here; the mesh and part populators pass the current
            // selection to GetMaterialRefs.
            Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs());
            EnableFormControls();
        }

        private void PopulateOnSelect_Mesh()
        {
            WorldModel mdl = Editor.ModelEdited;

            // With several meshes selected only the name box changes, to "<Multiple>"; the
            // transform and UV boxes keep their last values.
            if (Editor.Selection.Meshes.Count > 1)
            {
                Text_ModelName.cText = "<Multiple>";
            }
            else if (Editor.Selection.Meshes.Count == 1)
            {
                SelectedMesh selmesh = Editor.Selection.Meshes[0];

                //Decompose the offset matrix to get the position, rotation and scale
                selmesh.Mesh.MeshOffset.Decompose(out Vector3 scale, out Quaternion rot, out Vector3 pos);

                Vector3 rotation = GalaxyMathHelper.ToEulerAngle(rot);
                Populate_PosRotScale(pos, rotation, scale);

                // For a single mesh the name box shows the name of the bone the mesh is attached
                // to, which TextboxChanged_ModelName can rename.
                Text_ModelName.cText = mdl.Asset_Model.GetBones[selmesh.Mesh.AssetMesh.MeshBone].bone_name;
                Combo_PhysicsShape.SetSelected((int)selmesh.Mesh.AssetMesh.PhysicsShape, true);

                Text_OffsetU.cText = selmesh.Mesh.GetParts[0].AssetMeshPart.UV_Offset.X.ToString("#,##0.00");
                Text_OffsetV.cText = selmesh.Mesh.GetParts[0].AssetMeshPart.UV_Offset.Y.ToString("#,##0.00");
                Text_ScaleU.cText = selmesh.Mesh.GetParts[0].AssetMeshPart.UV_Scale.X.ToString("#,##0.00");
                Text_ScaleV.cText = selmesh.Mesh.GetParts[0].AssetMeshPart.UV_Scale.Y.ToString("#,##0.00");
            }

            Combo_DragCoordSystem.SetSelected((int)Enum_CoordSystem.World, true);
            Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs(Editor.Selection.Meshes));
            EnableFormControls();
        }

        private void PopulateOnSelect_MeshPart()
        {
            // UV text is taken from the first selected part and is filled only when more than one
            // part is selected.
            if (Editor.Selection.Parts.Count > 1)
            {
                BaseMeshPart baseMeshPart = Editor.Selection.Parts[0].Part;
                Text_OffsetU.cText = baseMeshPart.AssetMeshPart.UV_Offset.X.ToString("#,##0.00");
                Text_OffsetV.cText = baseMeshPart.AssetMeshPart.UV_Offset.Y.ToString("#,##0.00");
                Text_ScaleU.cText = baseMeshPart.AssetMeshPart.UV_Scale.X.ToString("#,##0.00");
                Text_ScaleV.cText = baseMeshPart.AssetMeshPart.UV_Scale.Y.ToString("#,##0.00");
            }

            Combo_DragCoordSystem.SetSelected((int)Enum_CoordSystem.World, true);
            Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs(Editor.Selection.Parts));
            EnableFormControls();
        }

        /// <summary>
        /// Shows a transform as text with two decimals and group separators. 1234.5 becomes
        /// "1,234.50" in an English culture, and Convert.ToSingle reads that back because its parse
        /// accepts thousands separators.
        /// </summary>
        private void Populate_PosRotScale(Vector3 vPos, Vector3 vRot, Vector3 vScale)
        {
            // The rotation is converted by ToWrappedDegree before display; the rotation handlers
            // read the boxes back as degrees through MathHelper.ToRadians.
            Vector3 v = GalaxyMathHelper.ToWrappedDegree(vRot);

            Text_PosX.cText = vPos.X.ToString("#,##0.00");
            Text_PosY.cText = vPos.Y.ToString("#,##0.00");
            Text_PosZ.cText = vPos.Z.ToString("#,##0.00");
            Text_RotX.cText = v.X.ToString("#,##0.00");
            Text_RotY.cText = v.Y.ToString("#,##0.00");
            Text_RotZ.cText = v.Z.ToString("#,##0.00");
            Text_ScaleX.cText = vScale.X.ToString("#,##0.00");
            Text_ScaleY.cText = vScale.Y.ToString("#,##0.00");
            Text_ScaleZ.cText = vScale.Z.ToString("#,##0.00");
        }

        /// <summary>
        /// Clears the list and adds one item per material ref, each tagged with its AssetEditRef so
        /// ButtonEvent_MaterialEdit can find it. List_Update runs once after all items are added.
        /// </summary>
        private void Populate_MaterialsList(List<AssetEditRef> materials)
        {
            MaterialListView.List_Clear();

            foreach (AssetEditRef matRef in materials)
            {
                GUI_ListItemMaterial itm = new GUI_ListItemMaterial(matRef.AssetRef);
                MaterialListView.List_AddItem(itm, false);
                itm.ListItemTag = matRef;

                itm.But_Edit.Event_OnClick = ButtonEvent_MaterialEdit;
                // Each item shows the material's revised index and reference count along with its
                // texture preview.
                itm.Lab_MatIndex.cText = "Index: " + matRef.Index_Revised.ToString();
                itm.Lab_RefCount.cText = "References: " + matRef.RefCount.ToString();
                itm.ImagePreview.SetTexture(matRef.Texture.GetTexture, true, true);
            }

            MaterialListView.List_Update();
        }

        /// <summary>
        /// Rebuilt from the model's applied modifiers each time one is added or removed. Each
        /// item's tag is the modifier's sub-asset, which ButtonEvent_RemoveModifier passes back to
        /// Modifier_Remove.
        /// </summary>
        private void Populate_ModifierList()
        {
            ModifierListView.List_Clear();

            foreach (Mod_Base mods in Editor.ModelEdited.GetAppliedMods.Values)
            {
                GUI_ListItemModelMod itm = new GUI_ListItemModelMod();
                ModifierListView.List_AddItem(itm, false);
                itm.ListItemTag = mods.SubAsset;

                itm.But_Edit.Event_OnClick = ButtonEvent_ModifierEdit;
                itm.Lab_ModName.cText = mods.SubAsset.Name;
                itm.Lab_ModDesc.cText = mods.SubAsset.Description;
                // Items are drag sources, while the list itself is the drop target set up in
                // CreatePanelControls_Modifiers.
                itm.cDragType = Enum_DDType.Source;
                itm.CalculateRenderArea();
                itm.ImageIcon.SetTexture(UIGlobals.UITheme.Texture_GUI.GetTexture, UIGlobals.UITheme.ClipManager.ico_lrg_modifiers, false, false);
            }

            ModifierListView.List_Update();
        }

        /// <summary>
        /// Builds the tree in three passes: bones recursively from each root, then meshes and their
        /// parts attached to their bone's entry, then a styling pass. The last pass runs after
        /// every child exists so IsLeafNode is accurate.
        /// </summary>
        internal void Populate_BoneTree()
        {
            Tree_Bones.ClearTree();
            BoneTreeMap = new Dictionary<Guid, BoneTreeEntry>();

            //Add all model bones
            foreach (ModelBone bone in Editor.ModelEdited.GetBones)
            {
                if (bone.IsRoot) { BoneTree_AddBone(Tree_Bones, bone); }
            }

            //Add meshes and geometry
            foreach (BaseMesh msh in Editor.ModelEdited.GetMeshList)
            {
                // Meshes are attached to the bone entry whose index equals the mesh's MeshBone,
                // and the bone's icon changes to the model icon.
                BoneTreeEntry btEntry = GetBoneTreeEntry(msh.AssetMesh.MeshBone);
                btEntry.Mesh = msh;
                btEntry.TreeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_model);

                foreach (BaseMeshPart part in msh.GetParts)
                {
                    BoneTree_AddMeshPart(btEntry, part);
                }
            }

            foreach (BoneTreeEntry entry in BoneTreeMap.Values)
            {
                // TextStyle is given true for items that have children and false for leaves, and
                // each item's render area and tiles are regenerated.
                entry.TreeItem.TextStyle(!entry.TreeItem.IsLeafNode);
                entry.TreeItem.CalculateRenderArea();
                entry.TreeItem.RenderTiles_Generate();
            }

            Tree_Bones.RebuildItemHeights();
        }
        /// <summary>
        /// Linear scan of the map's values in enumeration order, returning the first entry whose
        /// Bone has the requested index.
        /// </summary>
        private BoneTreeEntry GetBoneTreeEntry(int boneIndex)
        {
            foreach (BoneTreeEntry entry in BoneTreeMap.Values)
            {
                if (entry.Bone.BoneIndex == boneIndex) { return entry; }
            }
            return null;
        }

        private void BoneTree_AddBone(IUIControl parent, ModelBone bone)
        {
            // Items are labelled with the bone index and name, so bone 3 named Spine reads "[3]
            // Spine".
            GUI_TreeViewItem itemx = new GUI_TreeViewItem(Tree_Bones, Guid.NewGuid(), $"[{ bone.BoneIndex }] {bone.Name}");
            BoneTreeEntry btEntry = new BoneTreeEntry(itemx, bone);
            itemx.OptionalTag = btEntry;

            // The entry is keyed by the new item's reference Guid before the children are added,
            // and each child is added to this item recursively.
            BoneTreeMap.Add(itemx.GetItemRef, btEntry);
            parent.Controls_AddChild(itemx);

            //Add all children
            foreach (ModelBone cBone in bone.Children)
            {
                BoneTree_AddBone(itemx, cBone);
            }

            // Root bones start expanded and all others collapsed.
            itemx.ItemOpen = bone.IsRoot;
            itemx.SetIcon(UIGlobals.UITheme.ClipManager.ico_bone);
        }

        private void BoneTree_AddMeshPart(BoneTreeEntry parent, BaseMeshPart part)
        {
            GUI_TreeViewItem itemx = new GUI_TreeViewItem(Tree_Bones, Guid.NewGuid(), $"Geometry {part.AssetMeshPart.PartIndex}");
            // Part entries have no bone, only the mesh part, and hang under the entry of the mesh
            // that owns them.
            BoneTreeEntry btEntry = new BoneTreeEntry(itemx, null) {MeshPart = part};
            itemx.OptionalTag = btEntry;

            BoneTreeMap.Add(itemx.GetItemRef, btEntry);
            parent.TreeItem.Controls_AddChild(itemx);

            itemx.SetIcon(UIGlobals.UITheme.ClipManager.ico_material);
        }

        #endregion

        //==================================================
        //Control events
        //==================================================
        #region Control_Events
        private void Event_BoneTreeSelectionChanged(IUIControl source)
        {
            // Keeps tree selection in line with the select mode: items of the wrong kind are
            // deselected again, and items of the right kind update Editor.Selection.
            BoneTreeEntry btEntry = (source as GUI_TreeViewItem).OptionalTag as BoneTreeEntry;

            switch (Editor.SelectMode)
            {
                case Enum_ModelEditMode.SelectModel:
                    // In model mode, mesh and part items are deselected straight away, while
                    // bone-only items may stay selected.
                    if (btEntry.Mesh != null || btEntry.MeshPart != null) { Tree_Bones.SelectItem(btEntry.TreeItem, false, false); }
                    break;

                case Enum_ModelEditMode.SelectMesh:
                    if (btEntry.Mesh != null)
                    {
                        // The item's selected flag decides whether the mesh is added to or removed
                        // from the selection, and the panel is then repopulated for the new count.
                        if (btEntry.TreeItem.cSelected) { Editor.Selection.AddMesh(btEntry.Mesh); }
                        else { Editor.Selection.RemoveMesh(btEntry.Mesh); }
                        PopulateOnSelect_Mesh();
                    }
                    else { Tree_Bones.SelectItem(btEntry.TreeItem, false, false); }
                    break;

                case Enum_ModelEditMode.SelectPart:
                // Triangle mode shares the part handling, so the tree tracks the parts that
                // contain selected triangles.
                case Enum_ModelEditMode.SelectTriangle:
                    if (btEntry.MeshPart != null)
                    {
                        if (btEntry.TreeItem.cSelected) { Editor.Selection.AddPart(btEntry.MeshPart); }
                        else { Editor.Selection.RemovePart(btEntry.MeshPart); }
                        PopulateOnSelect_MeshPart();
                    }
                    else { Tree_Bones.SelectItem(btEntry.TreeItem, false, false); }
                    break;

                default:
                    // Line, vertex and any other modes reject every tree selection.
                    Tree_Bones.SelectItem(btEntry.TreeItem, false, false);
                    break;
            }
        }

        /// <summary>
        /// Deselects each selected tree item, then clears the controller's selection so both sides
        /// stay in step.
        /// </summary>
        private void ClearTreeSelection()
        {
            foreach (BoneTreeEntry btEntry in BoneTreeMap.Values)
            {
                if (btEntry.TreeItem.cSelected) { Tree_Bones.SelectItem(btEntry.TreeItem, false, true); }
            }
            Editor.Selection.DeselectAll();
        }

        //----------------------------
        //Buttons
        //----------------------------
        private void ButtonEvent_Save(IUIControl source)
        {
            // The form is disabled and the wait cursor shown before the save starts.
            cEnabled = false;
            Manager.GUI.Cursors.AddWaitCursorToken(WaitToken_LoadUnload);

            if (OwnedByUser)
            {
                WinInputFocus = null;
                // Input focus and selection are cleared before Editor.Event_EditSave is queued as
                // a background task.
                Editor.Selection.DeselectAll();
                Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(Editor.Event_EditSave));
            }
            else
            {
                // A user who does not own the model has nothing to save, so Save simply closes the
                // window.
                Window_CloseRequest(source);
            }
        }

        private void ButtonEvent_Cancel(IUIControl source)
        {
            // Disabled first so no input reaches the form during teardown.
            cEnabled = false;
            Manager.GUI.Cursors.AddWaitCursorToken(WaitToken_LoadUnload);
            Window_CloseRequest(source);
        }

        private void ButtonEvent_MaterialEdit(IUIControl source)
        {
            if (OwnedByUser && Perms.Modify)
            {
                // The edit button's parent is the material list item, whose tag is the
                // AssetEditRef; the picker starts with the blank material as its default choice.
                Form_PickerTexMat picker = new Form_PickerTexMat((source.cParent as GUI_ListItemMaterial).ListItemTag as AssetEditRef, false)
                {

                    DefaultAssetRef = Manager.Assets.GetDefaultID.mat_blank
                };
                // The picker's close request comes back to Event_MaterialSelected, which applies
                // the choice.
                picker.Event_OnCloseRequest += Event_MaterialSelected;
                Manager.GUI.Form_Open(picker);
            }
        }

        /// <summary>
        /// The edit button on each modifier item has this handler, which does nothing.
        /// </summary>
        private void ButtonEvent_ModifierEdit(IUIControl source)
        {
        }

        private void ButtonEvent_RemoveModifier(IUIControl source)
        {
            if (OwnedByUser && Perms.Modify)
            {
                // The selected items are copied into a separate list first, because each removal
                // rebuilds ModifierListView, which would otherwise change the collection being
                // enumerated.
                List<IUIListViewItem> lstRemove = new List<IUIListViewItem>(from IUIListViewItem o in ModifierListView.ListItems.Values where o.cSelected select o);
                foreach (IUIListViewItem item in lstRemove)
                {
                    Modifier_Remove(item.ListItemTag as ISubAssetModelMod);
                }
            }
        }

        private void ButtonEvent_ShowModLibrary(IUIControl source)
        {
            if (OwnedByUser && Perms.Modify)
            {
                Manager.GUI.Form_Open(new Form_ModLibrary());
            }
        }

        private void ButtonEvent_DeleteBoneSelection(IUIControl source)
        {
            if (OwnedByUser && Perms.Modify)
            {
                // Counts the valid selected items and returns a word for them in extra, which is
                // used in the confirmation text; nothing is asked when the count is zero.
                int selected = Editor.Selection_ValidCount(out string extra, false);
                if (selected > 0)
                {
                    // The delete itself runs only if the user answers Yes, in
                    // Event_MsgBoxDeleteSelection.
                    Form_MessageBox msg = new Form_MessageBox("Delete Selected", $"Are you sure you want to delete the selected {selected.ToString()} {extra}?", Enum_MsgBoxButtons.YesNo, Event_MsgBoxDeleteSelection);
                    msg.Show();
                }
            }
        }

        private void ButtonEvent_SplitGeometry(IUIControl source)
        {
            // Split is offered only in triangle select mode with at least one valid selected item.
            if (OwnedByUser && Perms.Modify && Editor.SelectMode == Enum_ModelEditMode.SelectTriangle && Editor.Selection_ValidCount(out _, false) > 0)
            {
                Form_MessageBox msg = new Form_MessageBox("Split Selected", "Are you sure you want to split the geometry up based on the selected triangles?", Enum_MsgBoxButtons.YesNo, Event_MsgBoxSplitSelection);
                msg.Show();
            }
        }

        private void ButtonEvent_InvertSelection(IUIControl source)
        {
            if (OwnedByUser && Perms.Modify)
            {
                // Same confirmation flow as delete, except Selection_ValidCount is called with
                // true here.
                int selected = Editor.Selection_ValidCount(out string extra, true);
                if (selected > 0)
                {
                    Form_MessageBox msg = new Form_MessageBox("Invert Selected", $"Are you sure you want to invert the selected {selected.ToString()} {extra}?", Enum_MsgBoxButtons.YesNo, Event_MsgBoxInvertSelection);
                    msg.Show();
                }
            }
        }

        //----------------------------
        //Numeric scroll
        //----------------------------
        private void NumericScroll_PosX(IUIControl source, float increment) { UpdatePosition(new Vector3(increment, 0.0f, 0.0f), true); }
        /// <summary>
        /// Each scroller handler builds a delta on one axis and applies it with addition set to
        /// true, so the value changes relative to its current state.
        /// </summary>
        private void NumericScroll_PosY(IUIControl source, float increment) { UpdatePosition(new Vector3(0.0f, increment, 0.0f), true); }
        private void NumericScroll_PosZ(IUIControl source, float increment) { UpdatePosition(new Vector3(0.0f, 0.0f, increment), true); }
        /// <summary>
        /// Rotation deltas arrive in degrees and are converted to radians before reaching the
        /// controller.
        /// </summary>
        private void NumericScroll_RotX(IUIControl source, float increment) { UpdateRotation(new Vector3(MathHelper.ToRadians(increment), 0.0f, 0.0f), true); }
        private void NumericScroll_RotY(IUIControl source, float increment) { UpdateRotation(new Vector3(0.0f, MathHelper.ToRadians(increment), 0.0f), true); }
        private void NumericScroll_RotZ(IUIControl source, float increment) { UpdateRotation(new Vector3(0.0f, 0.0f, MathHelper.ToRadians(increment)), true); }
        private void NumericScroll_ScaleX(IUIControl source, float increment) { UpdateScale(new Vector3(increment, 0.0f, 0.0f), true); }
        private void NumericScroll_ScaleY(IUIControl source, float increment) { UpdateScale(new Vector3(0.0f, increment, 0.0f), true); }
        private void NumericScroll_ScaleZ(IUIControl source, float increment) { UpdateScale(new Vector3(0.0f, 0.0f, increment), true); }

        /// <summary>
        /// UV scrollers go through the same update methods as the textboxes, so they also need
        /// Perms.Modify.
        /// </summary>
        private void NumericScroll_OffsetU(IUIControl source, float increment) { UpdateUVOffset(new Vector2(increment, 0.0f), true); }
        private void NumericScroll_OffsetV(IUIControl source, float increment) { UpdateUVOffset(new Vector2(0.0f, increment), true); }
        private void NumericScroll_ScaleU(IUIControl source, float increment) { UpdateUVScale(new Vector2(increment, 0.0f), true); }
        private void NumericScroll_ScaleV(IUIControl source, float increment) { UpdateUVScale(new Vector2(0.0f, increment), true); }

        #endregion

        //==================================================
        //Interface Events
        //==================================================
        #region Interface_Events
        private void Event_MaterialSelected(IUIControl source)
        {
            // Runs when the picker closes. A default-material choice takes priority over an
            // inventory pick, and if neither was chosen the method returns with nothing changed.
            Form_PickerTexMat picker = source as Form_PickerTexMat;

            if (picker.DefaultSelected)
            {
                Logger.AddSectionHeader("Material Change Started");
                Logger.AddLine("Default Material Ref: " + picker.DefaultSelected.ToString());
                // The material is changed by the ref's original index, using the picker's default
                // asset ref.
                Editor.Change_Material(picker.MatEditRef.Index_Original, picker.DefaultAssetRef);
            }
            else if (picker.SelectedInventory != Guid.Empty)
            {
                Logger.AddSectionHeader("Material Change Started");
                Logger.AddLine("Inventory Item Ref: " + picker.SelectedInventory.ToString());
                // The inventory item is looked up by the picked Guid and applied at the same
                // original index.
                InventoryItem inventory = Manager.Inventory.GetInventoryEntity<InventoryItem>(picker.SelectedInventory);
                Editor.Change_Material(picker.MatEditRef.Index_Original, inventory);
            }
            else { return; } //User just closed it out

            //Update form
            if (Editor.SelectMode == Enum_ModelEditMode.SelectModel) { Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs()); }
            else if (Editor.SelectMode == Enum_ModelEditMode.SelectMesh) { Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs(Editor.Selection.Meshes)); }
            else if (Editor.SelectMode == Enum_ModelEditMode.SelectPart) { Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs(Editor.Selection.Parts)); }
        }

        private void Event_NameResolved(BaseTaskEventArgs e)
        {
            // The reply is ignored unless it is for this model's owner. The name is stored so
            // later model-mode populates show it as well.
            Net_UserData user = e.RequestObject as Net_UserData;
            if (user.UserID == Editor.ModelEdited.PropBasic.ModelOwner)
            {
                OwnerName = user.UserName;
                Text_ModelOwner.cText = OwnerName;
            }
        }

        /// <summary>
        /// Called with the mesh and part that were clicked, and a triangle index when one is known
        /// (-1 otherwise). Only mesh, part and triangle select modes react.
        /// </summary>
        internal void Event_ModelClicked(BaseMesh mesh, BaseMeshPart part, int triangleIndex = -1)
        {
            //Mesh does some initial checks and calls us
            //If we're not selecting, discard the event
            if (Editor.SelectMode == Enum_ModelEditMode.SelectMesh)
            {
                foreach (BoneTreeEntry btEntry in BoneTreeMap.Values)
                {
                    if (btEntry.Mesh != null)
                    {
                        // Meshes are matched by MeshIndex and the matching tree item's selection
                        // is toggled; the first match ends the search.
                        if (mesh.AssetMesh.MeshIndex == btEntry.Mesh.AssetMesh.MeshIndex)
                        {
                            Tree_Bones.SelectItem(btEntry.TreeItem, !btEntry.TreeItem.cSelected, true);
                            return;
                        }
                    }
                }
            }
            else if (Editor.SelectMode == Enum_ModelEditMode.SelectPart | Editor.SelectMode == Enum_ModelEditMode.SelectTriangle)
            {
                //As we're just getting basemeshpart passed, we'll have to work out the indexes ourselves
                MeshPartIndex partIndex = part.CalculatePartIndex;
                foreach (BoneTreeEntry btEntry in BoneTreeMap.Values)
                {
                    if (btEntry.MeshPart != null)
                    {
                        if (btEntry.MeshPart.CalculatePartIndex == partIndex)
                        {
                            //Do not deselect in triangle selection mode
                            if ((Editor.SelectMode == Enum_ModelEditMode.SelectPart) || !btEntry.TreeItem.cSelected)
                            {
                                Tree_Bones.SelectItem(btEntry.TreeItem, !btEntry.TreeItem.cSelected, true);
                            }

                            //If we're in triangle mode, get the actual triangle
                            if (Editor.SelectMode == Enum_ModelEditMode.SelectTriangle && triangleIndex > -1)
                            {
                                // The triangle toggle happens only in triangle mode and only when
                                // a real index (0 or more) was given.
                                part.PolyEditor.ToggleSelectTriangle(triangleIndex);
                            }
                            return;
                        }
                    }
                }
            }
        }

        private void Event_MsgBoxDeleteSelection(MessageBoxArgs e)
        {
            // Each confirmation handler acts only on a Yes answer; any other result does nothing.
            if (e.MessageBoxResult == Enum_MsgBoxResult.Yes) { Editor.Selection_Delete(); }
        }

        private void Event_MsgBoxInvertSelection(MessageBoxArgs e)
        {
            if (e.MessageBoxResult == Enum_MsgBoxResult.Yes) { Editor.Selection_Invert(); }
        }

        private void Event_MsgBoxSplitSelection(MessageBoxArgs e)
        {
            if (e.MessageBoxResult == Enum_MsgBoxResult.Yes) { Editor.Selection_Split(); }
        }

        //This assists full actions from controller_modeledit to ensure we pause the user from
        //doing anything while the model is being loaded
        internal void FormEnabler(bool enabled)
        {
            // Disabling takes a new wait token and stores it so that a later call with true
            // removes that same token.
            cEnabled = enabled;
            if (enabled) { Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken_LoadUnload); }
            else { WaitToken_LoadUnload = Manager.GUI.Cursors.AddWaitCursorToken(); }
        }

        #endregion

        //==================================================
        //Form Snapper
        //==================================================
        #region Forms_Inputs
        private void TextboxChanged_ModelName(IUIControl source)
        {
            // The trimmed text is applied according to mode; in modes other than model or
            // single-mesh the change is ignored.
            string sval = Text_ModelName.cText.Trim();

            if (Editor.SelectMode == Enum_ModelEditMode.SelectModel)
            {
                // An empty name is refused and the box goes back to the stored model name.
                if (String.IsNullOrEmpty(sval)) { Text_ModelName.cText = Editor.ModelEdited.PropExtra.ModelName; }
                else { Editor.ModelEdited.PropExtra.ModelName = sval; }
            }
            else if (Editor.SelectMode == Enum_ModelEditMode.SelectMesh && Editor.Selection.Meshes.Count == 1)
            {
                if (String.IsNullOrEmpty(sval))
                {
                    // In single-mesh mode an empty name restores the bone name; a non-empty one
                    // renames the bone.
                    Text_ModelName.cText = Editor.ModelEdited.Asset_Model.GetBones[Editor.Selection.Meshes[0].Mesh.AssetMesh.MeshBone].bone_name;
                }
                else
                {
                    //Set text in main window and tree
                    int bindex = Editor.Selection.Meshes[0].Mesh.AssetMesh.MeshBone;
                    BoneTreeEntry btree = GetBoneTreeEntry(bindex);
                    // The tree label is rebuilt in the same "[index] name" form, so renaming bone
                    // 4 to Arm shows "[4] Arm", and the tree is marked for redraw.
                    btree.TreeItem.cText = $"[{btree.Bone.BoneIndex}] {sval}";
                    Tree_Bones.RedrawNeeded = true;

                    //Set actual json asset - it should still be a copy from the main asset so this should be safe
                    Editor.ModelEdited.Asset_Model.GetBones[btree.Bone.BoneIndex].bone_name = sval;
                }
            }
        }

        private void TextboxChanged_Position(IUIControl source)
        {
            // All three boxes are read and sent with addition false, which sets an absolute
            // position. Empty or unparsable text makes Convert.ToSingle throw a FormatException.
            Vector3 position = new Vector3(Convert.ToSingle(Text_PosX.cText), Convert.ToSingle(Text_PosY.cText), Convert.ToSingle(Text_PosZ.cText));
            UpdatePosition(position, false);
        }

        private void TextboxChanged_Rotation(IUIControl source)
        {
            // Degrees typed in the boxes are turned into radians, matching the conversion the
            // rotation scrollers use.
            Vector3 rotation = new Vector3(MathHelper.ToRadians(Convert.ToSingle(Text_RotX.cText)), MathHelper.ToRadians(Convert.ToSingle(Text_RotY.cText)), MathHelper.ToRadians(Convert.ToSingle(Text_RotZ.cText)));
            UpdateRotation(rotation, false);
        }

        private void TextboxChanged_Scale(IUIControl source)
        {
            Vector3 scale = new Vector3(Convert.ToSingle(Text_ScaleX.cText), Convert.ToSingle(Text_ScaleY.cText), Convert.ToSingle(Text_ScaleZ.cText));
            UpdateScale(scale, false);
        }

        private void TextboxChanged_UVOffset(IUIControl source)
        {
            Vector2 newval = new Vector2(Convert.ToSingle(Text_OffsetU.cText), Convert.ToSingle(Text_OffsetV.cText));
            UpdateUVOffset(newval, false);
        }

        private void TextboxChanged_UVScale(IUIControl source)
        {
            Vector2 newval = new Vector2(Convert.ToSingle(Text_ScaleU.cText), Convert.ToSingle(Text_ScaleV.cText));
            UpdateUVScale(newval, false);
        }

        private void OnCheckChanged_PhysicsSource(IUIControl source)
        {
            //Check control is responsible for its own state - just toggle, update then close down
            Check_PhysicsSource.cSelected = !Check_PhysicsSource.cSelected;
            // The controller is told of the new override state, then EnableFormControls reruns so
            // the physics shape combo follows the checkbox.
            Editor.Model_PhysicsMeshOverride(Check_PhysicsSource.cSelected);
            EnableFormControls();
        }

        private void OnCheckChanged_Perms(IUIControl source)
        {
            GUI_CheckBox chk = source as GUI_CheckBox;
            // Clicks are ignored while a box is disabled; otherwise the box flips its own state,
            // as the physics checkbox does.
            if (chk.cEnabled)
            {
                chk.cSelected = !chk.cSelected;
                // Tells the boxes apart by their label text, so the labels must stay exactly
                // "Copy", "Modify" and "Transfer".
                switch (chk.cText)
                {
                    case "Copy":
                        Perms.CopyNext = chk.cSelected;
                        break;

                    case "Modify":
                        Perms.ModifyNext = chk.cSelected;
                        break;

                    case "Transfer":
                        Perms.TransNext = chk.cSelected;
                        break;
                }

                // The whole Permissions object, with the updated next-owner fields, is passed to
                // the controller.
                Editor.Model_UpdateNextPerms(Perms);
            }
        }

        private void ComboChanged_SelectMode(IUIControl source)
        {
            GUI_MenuItem itm = source as GUI_MenuItem;
            // The selected menu item's OptionEnum is cast back into an edit mode; SetSelectionMode
            // ignores it if that mode is already active.
            SetSelectionMode((Enum_ModelEditMode)itm.OptionEnum);
        }

        private void ComboChanged_DragMode(IUIControl source)
        {
            GUI_MenuItem itm = source as GUI_MenuItem;
            SetDragMode((Enum_ModelDragAction)itm.OptionEnum);
        }

        private void ComboChanged_CoordSystem(IUIControl source)
        {
            GUI_MenuItem itm = source as GUI_MenuItem;
            // Only the controller's setting is changed; the populate methods reset this combo to
            // World on each repopulate.
            Editor.CoordinateSystem = (Enum_CoordSystem)itm.OptionEnum;
        }

        private void ComboChanged_PhysicsShape(IUIControl source)
        {
            // Reads the combo's selected option rather than the source control, and casts it
            // through byte to Enum_PhysicsShape.
            Editor.Selection_PhysicsShape((Enum_PhysicsShape)(byte)(Combo_PhysicsShape.SelectedOption.OptionEnum));
        }
        #endregion

        //==================================================
        //Form Updaters
        //==================================================
        #region Form_Update
        internal void UpdatePosition(Vector3 vUpdate, bool addition, bool dragAction = false)
        {
            // The boxes are rewritten only when the controller reports success, and then show the
            // value it returns. addition chooses between a relative step and an absolute value,
            // and dragAction is passed through unchanged.
            if (OwnedByUser && Editor.Selection_UpdatePosition(vUpdate, addition, dragAction, out Vector3 newpos))
            {
                Text_PosX.cText = newpos.X.ToString("#,##0.00");
                Text_PosY.cText = newpos.Y.ToString("#,##0.00");
                Text_PosZ.cText = newpos.Z.ToString("#,##0.00");
            }
        }

        internal void UpdateRotation(Vector3 vUpdate, bool addition = true)
        {
            // Rotation and scale follow the same pattern as position; these two need only
            // ownership, while the UV updates also need Perms.Modify.
            if (OwnedByUser && Editor.Selection_UpdateRotation(vUpdate, addition, out Vector3 newrot))
            {
                Text_RotX.cText = newrot.X.ToString("#,##0.00");
                Text_RotY.cText = newrot.Y.ToString("#,##0.00");
                Text_RotZ.cText = newrot.Z.ToString("#,##0.00");
            }
        }

        internal void UpdateScale(Vector3 vUpdate, bool addition = true)
        {
            if (OwnedByUser && Editor.Selection_UpdateScale(vUpdate, addition, out Vector3 newsca))
            {
                Text_ScaleX.cText = newsca.X.ToString("#,##0.00");
                Text_ScaleY.cText = newsca.Y.ToString("#,##0.00");
                Text_ScaleZ.cText = newsca.Z.ToString("#,##0.00");
            }
        }

        private void UpdateUVOffset(Vector2 vUpdate, bool addition)
        {
            // The UV boxes show the offset the controller returns, which may differ from the value
            // that was typed.
            if (OwnedByUser && Perms.Modify && Editor.Selection_UVOffset(vUpdate, addition, out Vector2 newval))
            {
                Text_OffsetU.cText = newval.X.ToString("#,##0.00");
                Text_OffsetV.cText = newval.Y.ToString("#,##0.00");
            }
        }

        private void UpdateUVScale(Vector2 vUpdate, bool addition)
        {
            if (OwnedByUser && Perms.Modify && Editor.Selection_UVScale(vUpdate, addition, out Vector2 newval))
            {
                Text_ScaleU.cText = newval.X.ToString("#,##0.00");
                Text_ScaleV.cText = newval.Y.ToString("#,##0.00");
            }
        }

        internal void UpdateMaterial(BaseMeshPart part, InventoryItem inventory)
        {
            if (OwnedByUser && Perms.Modify)
            {
                // The clicked part's index is turned into its active material index before the
                // material is swapped, and the list is then refreshed for the current mode.
                int active_index = Editor.AssetEditMap.GetActiveMaterialIndex(part.CalculatePartIndex);
                Editor.Change_Material(active_index, inventory);

                //Update form
                if (Editor.SelectMode == Enum_ModelEditMode.SelectModel) { Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs()); }
                else if (Editor.SelectMode == Enum_ModelEditMode.SelectMesh) { Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs(Editor.Selection.Meshes)); }
                else if (Editor.SelectMode == Enum_ModelEditMode.SelectPart) { Populate_MaterialsList(Editor.AssetEditMap.GetMaterialRefs(Editor.Selection.Parts)); }
            }
        }

        internal void Modifier_Remove(ISubAssetModelMod subModifier)
        {
            // The modifier list is rebuilt only when the controller reports that it removed the
            // modifier; Modifier_Add below follows the same rule for adding.
            if (OwnedByUser && Perms.Modify && Editor.Model_ModifierRemove(subModifier)) { Populate_ModifierList(); }
        }

        internal void Modifier_Add(ISubAssetModelMod subModifier)
        {
            if (OwnedByUser && Perms.Modify && Editor.Model_ModifierAdd(subModifier)) { Populate_ModifierList(); }
        }
        #endregion
    }
}
