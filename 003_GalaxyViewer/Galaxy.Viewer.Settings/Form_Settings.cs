/*
 * Lets the user edit viewer settings in a modal, screen-centred window with tabs, and applies them
 * only when Apply is pressed. The constructor copies the manager's general and debug settings into
 * local struct values, builds the tabs from those copies, and each radio or checkbox handler edits
 * a copy and raises a per-group changed flag. Button_Save writes back only the groups whose flag
 * is set and fires the settings-changed event once if either changed. Cancel and the window close
 * request close the form without writing anything back, so unapplied edits are lost.
 */
using System;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;

using static Galaxy.Viewer.GUI.UIGlobals;

namespace Galaxy.Viewer.Settings
{
    internal class Form_Settings : UIWindow
    {
        internal static string form_name = "Settings";

        /// <summary>
        /// Set by any handler in the matching group and never cleared; Button_Save uses them to
        /// decide which copies to write back and whether to raise the change event.
        /// </summary>
        bool sChanged_General; bool sChanged_Debug;

        /// <summary>
        /// Working copies of the settings. SetGeneral and SetDebug are structs, so edits here leave
        /// Manager.Settings unchanged until Button_Save assigns them back.
        /// </summary>
        SetGeneral STemp_General;
        SetDebug STemp_Debug;

        GUI_TabPanelGroup TabPanelGroup;

        //Fly Speed Mult
        int RadOp_Ped;
        /// <summary>
        /// Option ids returned by AddOption, kept so the change handlers can compare them with
        /// GetSelected.
        /// </summary>
        int RadOp_Run;
        int RadOp_Car;
        int RadOp_Jet;
        int RadOp_Space;
        int RadOp_Silly;
        int RadOp_Custom;

        int RadOp_SideStep;
        int RadOp_Rotate;


        internal Form_Settings() : base(true)
        {
            cName = form_name;
            cText = "Settings";

            cWidth = 700;
            cHeight = 500;

            // Centres the window: with a height of 500 the top edge sits 250 pixels above the
            // screen's vertical midpoint, and the left edge likewise uses half of 700.
            cTop = ScreenHalfHeight - (cHeight / 2);
            cLeft = ScreenHalfWidth - (cWidth / 2);


            WinShowTitleBar = true;
            WinZType = GUI_WinZType.win_modal;

            // These copies must be taken before Create_Controls, because the Populate methods read
            // them to set each control's starting state.
            STemp_General = Manager.Settings.Set_General;
            STemp_Debug = Manager.Settings.Set_Debug;

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
        }

        void Create_Controls()
        {
            TabPanelGroup = new GUI_TabPanelGroup(75, 20, 20, 0);
            Controls_AddChild(TabPanelGroup);

            // The Social tab is created but gets no controls, so it shows as an empty panel.
            GUI_Panel panel_General = TabPanelGroup.CreateNewPanel("General", 0, UITheme.ClipManager.ico_lrg_global, -1);
            TabPanelGroup.CreateNewPanel("Social", 0, UITheme.ClipManager.ico_lrg_friend, -1);
            GUI_Panel panel_Graphics = TabPanelGroup.CreateNewPanel("Graphics", 0, UITheme.ClipManager.ico_lrg_model, -1);
            GUI_Panel panel_Debug = TabPanelGroup.CreateNewPanel("Debug", 0, UITheme.ClipManager.ico_lrg_debug, -1);

            PopulatePanel_General(panel_General);
            PopulatePanel_Graphics(panel_Graphics);
            PopulatePanel_Debug(panel_Debug);

            // Makes General the tab shown when the window opens.
            TabPanelGroup.SetPanelVisible(panel_General.cIndex);


            // Apply goes through Button_Save, while Cancel reuses the close-request handler and so
            // discards the working copies.
            GUI_Button btn_Apply = new GUI_Button("Apply", ButtonType.standard, Button_Save);
            btn_Apply.SetAnchorRight(10, 100);
            btn_Apply.SetAnchorBottom(10, 32);

            GUI_Button btn_Cancel = new GUI_Button("Cancel", ButtonType.standard, Window_CloseRequest);
            btn_Cancel.SetAnchorRight(120, 100);
            btn_Cancel.SetAnchorBottom(10, 32);

            Controls_AddChild(btn_Apply);
            Controls_AddChild(btn_Cancel);
        }

        void PopulatePanel_General(GUI_Panel panel)
        {
            GUI_RadioCheckGroup rGroup_FlyMult = new GUI_RadioCheckGroup("Fly Speed Multiplier", OptionChange_FlySpeed);
            rGroup_FlyMult.SetAnchorDefault(0, 0, -1, -1);
            panel.Controls_AddChild(rGroup_FlyMult);

            RadOp_Ped = rGroup_FlyMult.AddOption(String.Format("Pedestrian ({0} mps)", Manager_Settings.Speed_Walk.ToString("#,##0.#")));
            RadOp_Run = rGroup_FlyMult.AddOption(String.Format("Running ({0} mps)", Manager_Settings.Speed_Run.ToString("#,##0.#")));
            RadOp_Car = rGroup_FlyMult.AddOption(String.Format("Car ({0} mps)", Manager_Settings.Speed_Car.ToString("#,##0")));
            RadOp_Jet = rGroup_FlyMult.AddOption(String.Format("Fighter Jet ({0} mps)", Manager_Settings.Speed_Jet.ToString("#,##0")));
            RadOp_Space = rGroup_FlyMult.AddOption(String.Format("Space Shuttle ({0} mps)", Manager_Settings.Speed_Space.ToString("#,##0")));
            RadOp_Silly = rGroup_FlyMult.AddOption(String.Format("Silly Fast ({0} mps)", Manager_Settings.Speed_Silly.ToString("#,##0")));
            RadOp_Custom = rGroup_FlyMult.AddOption("Custom");

            // Picks the first preset whose speed plus 1 is above the current speed. For example
            // 6.4 is below 7.4 and selects Pedestrian, while 10.26 fails that test and is below
            // 11.26, so it selects Running. Any speed of at least Speed_Silly + 1 selects Custom.
            if (STemp_General.CameraFlySpeedPerSecond < Manager_Settings.Speed_Walk + 1) rGroup_FlyMult.SetOption(RadOp_Ped);
            else if (STemp_General.CameraFlySpeedPerSecond < Manager_Settings.Speed_Run + 1) rGroup_FlyMult.SetOption(RadOp_Run);
            else if (STemp_General.CameraFlySpeedPerSecond < Manager_Settings.Speed_Car + 1) rGroup_FlyMult.SetOption(RadOp_Car);
            else if (STemp_General.CameraFlySpeedPerSecond < Manager_Settings.Speed_Jet + 1) rGroup_FlyMult.SetOption(RadOp_Jet);
            else if (STemp_General.CameraFlySpeedPerSecond < Manager_Settings.Speed_Space + 1) rGroup_FlyMult.SetOption(RadOp_Space);
            else if (STemp_General.CameraFlySpeedPerSecond < Manager_Settings.Speed_Silly + 1) rGroup_FlyMult.SetOption(RadOp_Silly);
            else rGroup_FlyMult.SetOption(RadOp_Custom);


            GUI_RadioCheckGroup rGroup_UseSideStep = new GUI_RadioCheckGroup("Left Right Arrows", OptionChange_LeftRightArrows);
            // Places this group 20 pixels below the fly-speed group. Its height is read only after
            // all seven options have been added.
            rGroup_UseSideStep.SetAnchorDefault(0, rGroup_FlyMult.cHeight + 20, -1, -1);
            panel.Controls_AddChild(rGroup_UseSideStep);

            RadOp_SideStep = rGroup_UseSideStep.AddOption("Side Step");
            RadOp_Rotate = rGroup_UseSideStep.AddOption("Rotate");

            // The two options are exclusive, so the boolean maps directly to one of them.
            rGroup_UseSideStep.SetOption(STemp_General.UseSideStep ? RadOp_SideStep : RadOp_Rotate);
        }

        void PopulatePanel_Graphics(GUI_Panel panel)
        {
            GUI_Button btn_ClearCache = new GUI_Button("Clear Cache", ButtonType.standard, Button_ClearCache);
            btn_ClearCache.SetAnchorDefault(20, 20, 150, 32);
            panel.Controls_AddChild(btn_ClearCache);
        }

        void PopulatePanel_Debug(GUI_Panel panel)
        {
            // Stacks the checkboxes vertically, one theme tile height apart.
            int yIter = 0;
            // Each checkbox is created unchecked and then synced to the working copy. Its handler
            // toggles the copy instead of reading the control, so the two must start in step.
            GUI_CheckBox cB_LandWireframe = new GUI_CheckBox("Mesh Wireframe Only", false, CheckChange_LandWireframe);
            cB_LandWireframe.SetAnchorDefault(0, yIter, -1, -1);
            cB_LandWireframe.cSelected = STemp_Debug.DrawWireframe;
            yIter += UITheme.ClipManager.tile_size;

            GUI_CheckBox cB_LandUpdate = new GUI_CheckBox("Landscape LOD Update", false, CheckChange_LandUpdate);
            cB_LandUpdate.SetAnchorDefault(0, yIter, -1, -1);
            cB_LandUpdate.cSelected = STemp_Debug.EnableTerrainLOD;
            yIter += UITheme.ClipManager.tile_size;

            GUI_CheckBox cB_LandBounding = new GUI_CheckBox("Landscape Bounding Boxes", false, CheckChange_LandBounding);
            cB_LandBounding.SetAnchorDefault(0, yIter, -1, -1);
            cB_LandBounding.cSelected = STemp_Debug.TerrainBoundingBoxes;
            yIter += UITheme.ClipManager.tile_size;

            GUI_CheckBox cb_ModelClickBounding = new GUI_CheckBox("Model Click Bounding Boxes", false, CheckChange_ModelClickBounding);
            cb_ModelClickBounding.SetAnchorDefault(0, yIter, -1, -1);
            cb_ModelClickBounding.cSelected = STemp_Debug.ModelClickBoundingBoxes;
            yIter += UITheme.ClipManager.tile_size;

            GUI_CheckBox cB_RenderWaterMesh = new GUI_CheckBox("Render Water Mesh", false, CheckChange_RenderWaterMesh);
            cB_RenderWaterMesh.SetAnchorDefault(0, yIter, -1, -1);
            cB_RenderWaterMesh.cSelected = STemp_Debug.EnableWaterMesh;
            yIter += UITheme.ClipManager.tile_size;

            GUI_CheckBox cB_ShowHoverMap = new GUI_CheckBox("Display Mouse Hover Map", false, CheckChange_ShowHoverMap);
            cB_ShowHoverMap.SetAnchorDefault(0, yIter, -1, -1);
            cB_ShowHoverMap.cSelected = STemp_Debug.ShowHoverMap;


            panel.Controls_AddChild(cB_LandWireframe);
            panel.Controls_AddChild(cB_LandUpdate);
            panel.Controls_AddChild(cB_LandBounding);
            panel.Controls_AddChild(cb_ModelClickBounding);

            panel.Controls_AddChild(cB_RenderWaterMesh);
            panel.Controls_AddChild(cB_ShowHoverMap);
        }


        void Button_Save(IUIControl source)
        {
            // Assigning the struct replaces the whole group, so every field in a changed group is
            // written, including fields the form does not show.
            if (sChanged_Debug) Manager.Settings.Set_Debug = STemp_Debug;
            if (sChanged_General) Manager.Settings.Set_General = STemp_General;

            if(sChanged_Debug || sChanged_General) Manager.Settings.TriggerChangedEvent();

            // Closes the form whether or not anything changed.
            Manager.GUI.Form_Close(this);
        }

        void Button_ClearCache(IUIControl source)
        {
            // The request is only flagged for shutdown, and the note appears only the first time.
            // Cancel does not undo it, because the flag is set on the asset manager right away.
            if (!Manager.Assets.ClearCacheOnShutdown)
            {
                Manager.GUI.PopNotes.Create("Viewer cache will be cleared on exit", UITheme.ClipManager.ico_lrg_debug);
                Manager.Assets.ClearCacheOnShutdown = true;
            }
        }

        public override void Window_CloseRequest(IUIControl source)
        {
            Manager.GUI.Form_Close(this);
        }

        void OptionChange_LeftRightArrows(IUIControl source)
        {
            GUI_RadioCheckGroup rdo = source as GUI_RadioCheckGroup;

            // Any selection other than Side Step, which can only be Rotate, sets the flag to
            // false.
            STemp_General.UseSideStep = rdo.GetSelected == RadOp_SideStep;
            sChanged_General = true;
        }

        void OptionChange_FlySpeed(IUIControl source)
        {
            GUI_RadioCheckGroup rdo = source as GUI_RadioCheckGroup;

            // Custom matches none of these branches, so choosing it keeps the current speed but
            // still marks the general group as changed.
            if (rdo.GetSelected == RadOp_Ped) STemp_General.CameraFlySpeedPerSecond = Manager_Settings.Speed_Walk;
            else if (rdo.GetSelected == RadOp_Run) STemp_General.CameraFlySpeedPerSecond = Manager_Settings.Speed_Run;
            else if (rdo.GetSelected == RadOp_Car) STemp_General.CameraFlySpeedPerSecond = Manager_Settings.Speed_Car;
            else if (rdo.GetSelected == RadOp_Jet) STemp_General.CameraFlySpeedPerSecond = Manager_Settings.Speed_Jet;
            else if (rdo.GetSelected == RadOp_Space) STemp_General.CameraFlySpeedPerSecond = Manager_Settings.Speed_Space;
            else if (rdo.GetSelected == RadOp_Silly) STemp_General.CameraFlySpeedPerSecond = Manager_Settings.Speed_Silly;

            sChanged_General = true;
        }

        void CheckChange_LandWireframe(IUIControl source)
        {
            sChanged_Debug = true;
            // Toggles the working copy and then pushes the new value back onto the checkbox, so
            // the control always shows the stored state.
            STemp_Debug.DrawWireframe = !STemp_Debug.DrawWireframe;
            source.cSelected = STemp_Debug.DrawWireframe;
        }

        void CheckChange_LandUpdate(IUIControl source)
        {
            sChanged_Debug = true;
            STemp_Debug.EnableTerrainLOD = !STemp_Debug.EnableTerrainLOD;
            source.cSelected = STemp_Debug.EnableTerrainLOD;
        }

        void CheckChange_LandBounding(IUIControl source)
        {
            sChanged_Debug = true;
            STemp_Debug.TerrainBoundingBoxes = !STemp_Debug.TerrainBoundingBoxes;
            source.cSelected = STemp_Debug.TerrainBoundingBoxes;
        }

        void CheckChange_ModelClickBounding(IUIControl source)
        {
            sChanged_Debug = true;
            STemp_Debug.ModelClickBoundingBoxes = !STemp_Debug.ModelClickBoundingBoxes;
            source.cSelected = STemp_Debug.ModelClickBoundingBoxes;
        }

        void CheckChange_RenderWaterMesh(IUIControl source)
        {
            sChanged_Debug = true;
            STemp_Debug.EnableWaterMesh = !STemp_Debug.EnableWaterMesh;
            source.cSelected = STemp_Debug.EnableWaterMesh;
        }

        void CheckChange_ShowHoverMap(IUIControl source)
        {
            sChanged_Debug = true;
            STemp_Debug.ShowHoverMap = !STemp_Debug.ShowHoverMap;
            source.cSelected = STemp_Debug.ShowHoverMap;
        }
    }
}
