/*
 * Builds the scene's right-click context menus and turns mouse picks in the 3D view into build,
 * inventory, avatar and social actions. InitSceneInput must run first. It creates six context
 * menus, registers each with the GUI manager, and keeps the items whose enabled state is
 * recomputed when a menu opens. Every handler reads the picker's current result through
 * GetPickResult at the moment it runs. Model dragging takes three calls in order.
 * Picker_ModelDragStart fixes three planes and click offsets through the selection.
 * Picker_ModelDragUpdate intersects each new mouse ray with those planes and moves or scales the
 * model through its open edit form. Picker_ModelDragEnd clears that state.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.Economy;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.User;
using Microsoft.Xna.Framework;
using System;

namespace Galaxy.Viewer.Input
{
    /// <summary>
    /// Holds the menu objects and the drag state shared by the picker methods. The menu fields stay
    /// null until InitSceneInput builds them, so it has to run before Picker_ContextMenu.
    /// </summary>
    internal class SceneInput
    {
        #region Local Variables

        /// <summary>
        /// There is one context menu per pick type, and Picker_ContextMenu opens the one matching
        /// the current pick.
        /// </summary>
        private GUI_ContextMenu ContextMenu_Land;
        private GUI_ContextMenu ContextMenu_Model;
        private GUI_ContextMenu ContextMenu_Seed;
        private GUI_ContextMenu ContextMenu_Self;
        private GUI_ContextMenu ContextMenu_Avatar;
        private GUI_ContextMenu ContextMenu_Attach;

        /// <summary>
        /// Only DragStart_Position sets this, and the update and end calls are skipped while it is
        /// false. So a drag that never started is ignored: either no edit form was open, or it was
        /// a scale drag on all axes.
        /// </summary>
        internal bool ModelDragActive = false;
        /// <summary>
        /// The pick captured at drag start. Updates read its model, axis and drag mode, so they
        /// keep acting on what was grabbed even if the picker's live result changes.
        /// </summary>
        private MousePickResult mDragPick = null;
        /// <summary>
        /// The dragged model's open edit form. Every position and scale change goes through it, and
        /// no drag starts without it.
        /// </summary>
        private Form_ModelEdit Drag_ModelForm;
        /// <summary>
        /// The selection position relative to the camera at drag start. All three drag planes pass
        /// through this point.
        /// </summary>
        private Vector3 Drag_StartCS;
        /// <summary>
        /// Bounds used to clamp camera-relative hit points. The box is symmetric around the camera
        /// and set once per drag.
        /// </summary>
        private Vector3 Drag_Max;
        private Vector3 Drag_Min;
        /// <summary>
        /// Planes through Drag_StartCS, with normals along the up, right and forward axes of the
        /// chosen rotation basis. Every update intersects the mouse ray with them.
        /// </summary>
        private Plane Drag_PlaneUp;
        private Plane Drag_PlaneRight;
        private Plane Drag_PlaneForward;
        /// <summary>
        /// The vector from where the first click hit each plane to the selection. Adding it back on
        /// update keeps the grab offset, so the model does not jump to the cursor.
        /// </summary>
        private Vector3 Drag_ClickOffsetUp;
        private Vector3 Drag_ClickOffsetRight;
        private Vector3 Drag_ClickOffsetForward;

        /// <summary>
        /// Kept as fields so MenuOpening_Model and MenuOpening_Seed can enable or disable these
        /// items each time their menu opens.
        /// </summary>
        private GUI_MenuItem mnuModel_TakeCopy;
        private GUI_MenuItem mnuModel_TakeOriginal;
        private GUI_MenuItem mnuModel_DeleteModel;
        private GUI_MenuItem mnuModel_DeleteSeed;
        private GUI_MenuItem mnuModel_Merge;

        #endregion Local Variables

        #region Control Events

        /// <summary>
        /// Creates and registers all six context menus. Picker_ContextMenu dereferences these
        /// fields, so this must run before it.
        /// </summary>
        internal void InitSceneInput()
        {
            BuildMenu_Land();
            BuildMenu_Model();
            BuildMenu_Seed();
            BuildMenu_Self();
            BuildMenu_Avatar();
            BuildMenu_Attach();
        }

        private void BuildMenu_Land()
        {
            // Context Menu Land
            ContextMenu_Land = new GUI_ContextMenu();
            Manager.GUI.ContextMenu_Add(ContextMenu_Land);
            // This item has no click handler; it only serves as the parent for the spawn submenu
            // added below.
            GUI_MenuItem menuSpawn_Land = new GUI_MenuItem("Spawn Shape", UIGlobals.UITheme.ClipManager.ico_model);

            ContextMenu_Land.Controls_AddChild(new GUI_MenuItem("Teleport Here", UIGlobals.UITheme.ClipManager.ico_landmark, MenuEvent_TeleportHere));
            ContextMenu_Land.Controls_AddChild(menuSpawn_Land);
            ContextMenu_Land.Controls_AddChild(new GUI_MenuItem("Say Location", Rectangle.Empty, MenuEvent_LandSayLocation));

            // The spawn submenu is attached before FinalizeMenuBuild, so finalizing sees the
            // complete item tree.
            BuildMenu_SpawnShapes(menuSpawn_Land);
            ContextMenu_Land.FinalizeMenuBuild();
        }

        private void BuildMenu_Model()
        {
            ContextMenu_Model = new GUI_ContextMenu();
            Manager.GUI.ContextMenu_Add(ContextMenu_Model);
            // Hooked so the take, delete and merge items are re-enabled from ownership and
            // permissions on every opening, not just once at build time.
            ContextMenu_Model.Event_MenuOpening += MenuOpening_Model;

            GUI_MenuItem menuSpawn_Model = new GUI_MenuItem("Spawn Shape", UIGlobals.UITheme.ClipManager.ico_model);
            // The copy, take, delete and merge items are stored in fields so MenuOpening_Model can
            // toggle them; the other items are always enabled.
            mnuModel_TakeCopy = new GUI_MenuItem("Copy Model", UIGlobals.UITheme.ClipManager.ico_inventory, MenuEvent_ModelTakeCopy);
            mnuModel_TakeOriginal = new GUI_MenuItem("Take Model", UIGlobals.UITheme.ClipManager.ico_inventory, MenuEvent_ModelTakeOriginal);
            mnuModel_DeleteModel = new GUI_MenuItem("Delete Model", UIGlobals.UITheme.ClipManager.ico_delete, MenuEvent_ModelDelete);
            mnuModel_Merge = new GUI_MenuItem("Merge With Selection", Rectangle.Empty, MenuEvent_ModelMerge);

            ContextMenu_Model.Controls_AddChild(new GUI_MenuItem("Edit Model", UIGlobals.UITheme.ClipManager.ico_model, MenuEvent_ModelEdit));
            ContextMenu_Model.Controls_AddChild(mnuModel_TakeCopy);
            ContextMenu_Model.Controls_AddChild(mnuModel_TakeOriginal);
            ContextMenu_Model.Controls_AddChild(mnuModel_DeleteModel);
            ContextMenu_Model.Controls_AddChild(mnuModel_Merge);
            ContextMenu_Model.Controls_AddChild(new GUI_MenuItem("Print Part UUID", Rectangle.Empty, MenuEvent_ModelPartUUID));
            ContextMenu_Model.Controls_AddChild(menuSpawn_Model);
            ContextMenu_Model.Controls_AddChild(new GUI_MenuItem("Teleport Here", UIGlobals.UITheme.ClipManager.ico_landmark, MenuEvent_TeleportHere));

            BuildMenu_SpawnShapes(menuSpawn_Model);
            ContextMenu_Model.FinalizeMenuBuild();
        }

        private void BuildMenu_Seed()
        {
            ContextMenu_Seed = new GUI_ContextMenu();
            Manager.GUI.ContextMenu_Add(ContextMenu_Seed);
            ContextMenu_Seed.Event_MenuOpening += MenuOpening_Seed;

            // This is a separate item from mnuModel_DeleteModel but uses the same handler.
            // MenuEvent_ModelDelete accepts both model and seed picks.
            mnuModel_DeleteSeed = new GUI_MenuItem("Delete Model", UIGlobals.UITheme.ClipManager.ico_delete, MenuEvent_ModelDelete);

            ContextMenu_Seed.Controls_AddChild(new GUI_MenuItem("Error Info", UIGlobals.UITheme.ClipManager.ico_debug, MenuEvent_SeedInfo));
            ContextMenu_Seed.Controls_AddChild(mnuModel_DeleteSeed);

            ContextMenu_Seed.FinalizeMenuBuild();
        }

        /// <summary>
        /// Runs once per parent menu, so the land and model menus each get their own submenu panel.
        /// Every item calls SpawnObject with a built-in default asset ID.
        /// </summary>
        private void BuildMenu_SpawnShapes(GUI_MenuItem parent)
        {
            GUI_MenuPanel SpawnMenu = new GUI_MenuPanel();
            parent.Controls_AddChild(SpawnMenu);
            SpawnMenu.Controls_AddChild(new GUI_MenuItem("Cube", Rectangle.Empty, MenuEvent_SpawnCube));
            SpawnMenu.Controls_AddChild(new GUI_MenuItem("Sphere", Rectangle.Empty, MenuEvent_SpawnSphere));
            SpawnMenu.Controls_AddChild(new GUI_MenuItem("Cylinder", Rectangle.Empty, MenuEvent_SpawnCylinder));
            SpawnMenu.Controls_AddChild(new GUI_MenuItem("Pyramid", Rectangle.Empty, MenuEvent_SpawnPyramid));
            SpawnMenu.Controls_AddChild(new GUI_MenuItem("Cone", Rectangle.Empty, MenuEvent_SpawnCone));
            SpawnMenu.Controls_AddChild(new GUI_MenuItem("Face", Rectangle.Empty, MenuEvent_SpawnFace));
            SpawnMenu.Controls_AddChild(new GUI_MenuItem("Avatar", Rectangle.Empty, MenuEvent_SpawnAvatar));
        }

        private void BuildMenu_Self()
        {
            // Context Menu Self
            ContextMenu_Self = new GUI_ContextMenu();
            Manager.GUI.ContextMenu_Add(ContextMenu_Self);
            // MenuEvent_SelfRig rewrites this item's text to name the next toggle action.
            ContextMenu_Self.Controls_AddChild(new GUI_MenuItem("Show Skeleton", UIGlobals.UITheme.ClipManager.ico_animation, MenuEvent_SelfRig));
            ContextMenu_Self.Controls_AddChild(new GUI_MenuItem("Edit Appearance", UIGlobals.UITheme.ClipManager.ico_skin, MenuEvent_AvatarEdit));
            ContextMenu_Self.FinalizeMenuBuild();
        }

        private void BuildMenu_Avatar()
        {
            // Context Menu Other Avatar
            ContextMenu_Avatar = new GUI_ContextMenu();
            Manager.GUI.ContextMenu_Add(ContextMenu_Avatar);
            ContextMenu_Avatar.Controls_AddChild(new GUI_MenuItem("Request Friendship", UIGlobals.UITheme.ClipManager.ico_friend_add, MenuEvent_AddFriend));
            ContextMenu_Avatar.Controls_AddChild(new GUI_MenuItem("Private Message", UIGlobals.UITheme.ClipManager.ico_mail, MenuEvent_SendPM));
            ContextMenu_Avatar.Controls_AddChild(new GUI_MenuItem("User Profile", UIGlobals.UITheme.ClipManager.ico_profile, MenuEvent_ShowUserProfile));
            ContextMenu_Avatar.Controls_AddChild(new GUI_MenuItem("Pay", UIGlobals.UITheme.ClipManager.ico_economy, MenuEvent_PayUser));
            ContextMenu_Avatar.FinalizeMenuBuild();
        }

        private void BuildMenu_Attach()
        {
            //Context Menu Self Attachment
            ContextMenu_Attach = new GUI_ContextMenu();
            Manager.GUI.ContextMenu_Add(ContextMenu_Attach);
            ContextMenu_Attach.Controls_AddChild(new GUI_MenuItem("Remove Attachment", Rectangle.Empty, MenuEvent_RemoveAttachment));
            ContextMenu_Attach.FinalizeMenuBuild();
        }
        #endregion Control Events

        #region Pickers

        /// <summary>
        /// Opens the menu for the current pick type at the mouse position. Any other pick type,
        /// such as PickModelSelected, opens no menu.
        /// </summary>
        internal void Picker_ContextMenu(Point MousePos)
        {
            if (GetPickResult.Pick_Type == Enum_MousePickType.PickLandscape)
            {
                ContextMenu_Land.OpenMenu(MousePos);
                return;
            }

            if (GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
            {
                ContextMenu_Model.OpenMenu(MousePos);
                return;
            }

            if (GetPickResult.Pick_Type == Enum_MousePickType.PickModelSeed)
            {
                ContextMenu_Seed.OpenMenu(MousePos);
                return;
            }

            if (GetPickResult.Pick_Type == Enum_MousePickType.PickAvatarRemote)
            {
                ContextMenu_Avatar.OpenMenu(MousePos);
                return;
            }

            if (GetPickResult.Pick_Type == Enum_MousePickType.PickAvatarSelf)
            {
                ContextMenu_Self.OpenMenu(MousePos);
                return;
            }

            if (GetPickResult.Pick_Type == Enum_MousePickType.PickAvatarAttach)
            {
                ContextMenu_Attach.OpenMenu(MousePos);
                return;
            }
        }

        /// <summary>
        /// Handles a drag-and-drop release over the scene. Only inventory tree view items are
        /// handled, and the result depends on both the pick type and the item's asset type.
        /// Combinations not listed below do nothing.
        /// </summary>
        internal void Picker_DropInventory()
        {
            if (UIGlobals.DDSource is GUI_TreeViewItem)
            {
                GUI_TreeViewItem sourceItem = UIGlobals.DDSource as GUI_TreeViewItem;
                InventoryItem item = Manager.Inventory.GetInventoryEntity<InventoryItem>(sourceItem.GetItemRef);
                // The drop is ignored if the tree reference resolves to no inventory item, or if
                // the item sits anywhere under the trash folder.
                if (item == null || sourceItem.CheckForUpstreamItem(Constants.FolderTrash))
                    return;

                if (GetPickResult.Pick_Type == Enum_MousePickType.PickLandscape || GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    if (item.InvType == Enum_AssetType.Model)
                    {
                        // Models dropped on land or on another model spawn at the hit point. The
                        // item's inventory ID is passed here, where SpawnObject passes Guid.Empty.
                        Manager.Build.Scene_SpawnModel(GetPickResult.Pick_QuadNode, item.InvID, item.AssetID, GetPickResult.Pick_Location, item.Name);
                        return;
                    }
                }
                else if (GetPickResult.Pick_Type == Enum_MousePickType.PickAvatarSelf)
                {
                    // Any item dropped on the user's own avatar goes to wearable activation; its
                    // asset type is not checked here.
                    Manager.Avatar.Wearable_ActivateFromInventory(item);
                    return;
                }
                else if (GetPickResult.Pick_Type == Enum_MousePickType.PickModelSelected)
                {
                    if (item.InvType == Enum_AssetType.Material)
                    {
                        // A material dropped on the selected model is applied to the part under
                        // the cursor, not to the whole model.
                        Manager.Build.Scene_DropMaterial(item, GetPickResult.Pick_Model, GetPickResult.Pick_Part);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the whole pick to the build manager, which decides what the click on the model
        /// does.
        /// </summary>
        internal void Picker_EditModelClicked()
        {
            Manager.Build.Scene_EditModelClicked(GetPickResult);
        }

        /// <summary>
        /// Looks up the model's edit form by form_name plus the model ID in "N" format, which is 32
        /// hex digits without dashes. If that form is not open, nothing is set up and
        /// ModelDragActive stays false.
        /// </summary>
        internal void Picker_ModelDragStart(Point mousePos)
        {
            mDragPick = GetPickResult;
            Drag_ModelForm = Manager.GUI.Form_GetInstance(Form_ModelEdit.form_name + mDragPick.Pick_Model.PropBasic.ModelID.ToString("N")) as Form_ModelEdit;
            if (Drag_ModelForm != null)
            {
                // The drag mode comes from the model's edit settings and selects between position
                // and scale setup. Any other mode starts nothing.
                if (mDragPick.Pick_Model.ConEditRef.DragMode == Enum_ModelDragAction.DragPosition)
                {
                    DragStart_Position(mousePos);
                    return;
                }

                if (mDragPick.Pick_Model.ConEditRef.DragMode == Enum_ModelDragAction.DragScale)
                {
                    DragStart_Scale(mousePos);
                    return;
                }
            }
        }

        /// <summary>
        /// The drag mode is read again from the captured model on each update. It picks the
        /// matching update, which uses the planes fixed at start.
        /// </summary>
        internal void Picker_ModelDragUpdate(Point mousePos)
        {
            if (ModelDragActive)
            {
                if (mDragPick.Pick_Model.ConEditRef.DragMode == Enum_ModelDragAction.DragPosition)
                {
                    DragUpdate_Position(mousePos);
                    return;
                }

                if (mDragPick.Pick_Model.ConEditRef.DragMode == Enum_ModelDragAction.DragScale)
                {
                    DragUpdate_Scale(mousePos);
                    return;
                }
            }
        }

        /// <summary>
        /// Releases the captured pick and form so the next drag starts fresh. Calling this when no
        /// drag is active does nothing.
        /// </summary>
        internal void Picker_ModelDragEnd()
        {
            if (ModelDragActive)
            {
                mDragPick = null;
                Drag_ModelForm = null;
                ModelDragActive = false;
            }
        }

        #endregion Pickers

        #region Build Mode

        /// <summary>
        /// Reads the mouse picker's result on every access; nothing is cached here. Menu handlers
        /// that test it for null skip their action when there is no pick.
        /// </summary>
        private static MousePickResult GetPickResult { get { return Manager.Input.GetMousePicker.GetPickResult; } }

        /// <summary>
        /// Sets up the drag bounds, the three planes through the selection and the click offsets,
        /// then marks the drag active.
        /// </summary>
        private void DragStart_Position(Point mousePos)
        {
            // Example: a bounding diagonal of 2 and a world scale of (1, 2, 1) give a limit of 60.
            // The clamp box then runs from (-60, -120, -60) to (60, 120, 60) around the camera.
            float limit = (mDragPick.Pick_Model.GroupBounding.BoundingDiagonal * 30);
            Drag_Max = new Vector3(limit) * Drag_ModelForm.Editor.ModelEdited.PropBasic.WorldScale;
            Drag_Min = Vector3.Negate(Drag_Max);

            // Converts the selection's zone position to absolute space using the planet position
            // and the build-zone anchor. It then subtracts the camera's absolute position. The
            // subtraction happens before the cast to Vector3, so the narrowed value is the small
            // camera-relative offset, not a full absolute position.
            Drag_StartCS = (Vector3)(GalaxyMathHelper.ZoneToAbs(
                Manager.Scene.CurrentPlanet.PositionS,
                mDragPick.Pick_Model.mBuildZone.AnchorPos,
                Drag_ModelForm.Editor.SelectionPosZS) - Manager.Cameras.GetCameraData.PositionS);
            // The planes follow the model's base rotation. In the model coordinate system the
            // world rotation is also applied, so drags run along the model's own axes.
            Matrix m = mDragPick.Pick_Model.RotationBaseMatrix;
            if (Drag_ModelForm.Editor.CoordinateSystem == Enum_CoordSystem.Model)
                m *= mDragPick.Pick_Model.WorldRotation;
            // D is the negative dot product of the normal and the start point, so each plane
            // passes through Drag_StartCS. Example: normal (0, 1, 0) and start (3, 5, 2) give D =
            // -5, and any point with Y = 5 satisfies 5 + (-5) = 0.
            float planeDXUp = (0 - Vector3.Dot(m.Up, Drag_StartCS));
            float planeDXRight = (0 - Vector3.Dot(m.Right, Drag_StartCS));
            float planeDXForward = (0 - Vector3.Dot(m.Forward, Drag_StartCS));

            Drag_PlaneUp = new Plane(m.Up, planeDXUp);
            Drag_PlaneRight = new Plane(m.Right, planeDXRight);
            Drag_PlaneForward = new Plane(m.Forward, planeDXForward);

            // Casts the click's ray through the mouse position and records where it hits each of
            // the three planes.
            Manager.Input.GetMousePicker.SetPickRay(mousePos.ToVector2());
            Vector3 clickPointUp = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneUp);
            Vector3 clickPointRight = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneRight);
            Vector3 clickPointForward = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneForward);
            Drag_ClickOffsetUp = Drag_StartCS - clickPointUp;
            Drag_ClickOffsetRight = Drag_StartCS - clickPointRight;
            Drag_ClickOffsetForward = Drag_StartCS - clickPointForward;

            // Set only after the planes and offsets exist, so Picker_ModelDragUpdate never runs
            // with an unfinished setup.
            ModelDragActive = true;
        }

        /// <summary>
        /// Intersects the new mouse ray with the start planes and uses one hit point for the
        /// dragged axis. It adds back the click offset, clamps, converts to zone space and writes
        /// only the dragged components.
        /// </summary>
        private void DragUpdate_Position(Point mousePos)
        {
            Manager.Input.GetMousePicker.SetPickRay(mousePos.ToVector2());
            Vector3 pointUp = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneUp);
            Vector3 pointRight = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneRight);
            Vector3 pointForward = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneForward);

            Vector3 pointMove;
            Vector3 pointOffset;
            // X moves on the Forward-normal plane, which contains the Right direction. Z and Y
            // both use the Right-normal plane, which contains Up and Forward. Every other axis
            // value, including All, uses the Up-normal plane, so the hit slides across a
            // horizontal-in-basis plane.
            if (mDragPick.Pick_Axis == Enum_Axis.X)
            {
                pointMove = pointForward;
                pointOffset = Drag_ClickOffsetForward;
            }
            else if (mDragPick.Pick_Axis == Enum_Axis.Z)
            {
                pointMove = pointRight;
                pointOffset = Drag_ClickOffsetRight;
            }
            else if (mDragPick.Pick_Axis == Enum_Axis.Y)
            {
                pointMove = pointRight;
                pointOffset = Drag_ClickOffsetRight;
            }
            else
            {
                pointMove = pointUp;
                pointOffset = Drag_ClickOffsetUp;
            }

            // A zero hit point is treated as no intersection, and the model stays where it is for
            // this update.
            if (pointMove != Vector3.Zero)
            {
                Vector3 newPosition = Drag_ModelForm.Editor.SelectionPosZS;
                // Adds the camera position back, turning the clamped camera-relative point into
                // absolute space. AbsToZone then maps it into the build zone's coordinates.
                DVector3 pointWorldAbs =
                    (Manager.Cameras.GetCameraData.PositionS + DVector3.Clamp(pointMove + pointOffset, Drag_Min, Drag_Max));
                Vector3 pointZone = GalaxyMathHelper.AbsToZone(
                Manager.Scene.CurrentPlanet.PositionS,
                mDragPick.Pick_Model.mBuildZone.AnchorPos, pointWorldAbs);

                // Only the dragged components are replaced, and the rest keep the current
                // selection position. For All, X and Z move while Y keeps the model's height.
                if (mDragPick.Pick_Axis == Enum_Axis.All)
                {
                    newPosition.X = pointZone.X;
                    newPosition.Z = pointZone.Z;
                }
                else if (mDragPick.Pick_Axis == Enum_Axis.X)
                {
                    newPosition.X = pointZone.X;
                }
                else if (mDragPick.Pick_Axis == Enum_Axis.Z)
                {
                    newPosition.Z = pointZone.Z;
                }
                else if (mDragPick.Pick_Axis == Enum_Axis.Y)
                {
                    newPosition.Y = pointZone.Y;
                }

                Drag_ModelForm.UpdatePosition(newPosition, false, true);
            }
        }

        /// <summary>
        /// Scaling reuses the position setup, including planes, offsets and ModelDragActive. With
        /// axis All nothing is set up, so the drag stays inactive and DragUpdate_Scale is never
        /// reached for it.
        /// </summary>
        private void DragStart_Scale(Point mousePos)
        {
            if (mDragPick.Pick_Axis != Enum_Axis.All)
            {
                DragStart_Position(mousePos);
            }
        }

        /// <summary>
        /// Uses the same plane choice as DragUpdate_Position, but measures how far the hit point
        /// lies from the selection in zone space. That distance times the model's unscaled bounding
        /// size becomes the new scale along the dragged axis.
        /// </summary>
        private void DragUpdate_Scale(Point mousePos)
        {
            Manager.Input.GetMousePicker.SetPickRay(mousePos.ToVector2());
            Vector3 pointUp = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneUp);
            Vector3 pointRight = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneRight);
            Vector3 pointForward = Manager.Input.GetMousePicker.GetRayPlaneIntersectionPoint(Drag_PlaneForward);

            Vector3 pointMove;
            Vector3 pointOffset;
            if (mDragPick.Pick_Axis == Enum_Axis.X)
            {
                pointMove = pointForward;
                pointOffset = Drag_ClickOffsetForward;
            }
            else if (mDragPick.Pick_Axis == Enum_Axis.Z)
            {
                pointMove = pointRight;
                pointOffset = Drag_ClickOffsetRight;
            }
            else if (mDragPick.Pick_Axis == Enum_Axis.Y)
            {
                pointMove = pointRight;
                pointOffset = Drag_ClickOffsetRight;
            }
            else
                throw new Exception("Drag scale update called on unknown axis");

            if (pointMove != Vector3.Zero)
            {
                DVector3 pointWorldAbs =
                    (Manager.Cameras.GetCameraData.PositionS + DVector3.Clamp(pointMove + pointOffset, Drag_Min, Drag_Max));
                // Subtracting the selection position turns the hit into an offset from the
                // selection. The Math.Abs calls below make dragging to either side scale alike.
                Vector3 pointZone = GalaxyMathHelper.AbsToZone(
                Manager.Scene.CurrentPlanet.PositionS,
                mDragPick.Pick_Model.mBuildZone.AnchorPos, pointWorldAbs) - Drag_ModelForm.Editor.SelectionPosZS;

                pointZone.X = Math.Abs(pointZone.X);
                pointZone.Y = Math.Abs(pointZone.Y);
                pointZone.Z = Math.Abs(pointZone.Z);

                // Example: original bounds from (-0.5, -0.5, -0.5) to (0.5, 0.5, 0.5) give a size
                // of (1, 1, 1). A hit 2 units from the selection along X then gives an X scale of
                // 1 × 2 = 2.
                Vector3 modelSize = (
                    Drag_ModelForm.Editor.ModelEdited.GroupBounding.Bounding_Original.Max -
                    Drag_ModelForm.Editor.ModelEdited.GroupBounding.Bounding_Original.Min);
                Vector3 newDims = modelSize * pointZone;
                // Starts from the current world scale, so only the dragged component changes and
                // the other two are kept.
                Vector3 newScale = Drag_ModelForm.Editor.ModelEdited.PropBasic.WorldScale;

                if (mDragPick.Pick_Axis == Enum_Axis.X)
                {
                    newScale.X = newDims.X;
                }
                else if (mDragPick.Pick_Axis == Enum_Axis.Z)
                {
                    newScale.Z = newDims.Z;
                }
                else if (mDragPick.Pick_Axis == Enum_Axis.Y)
                {
                    newScale.Y = newDims.Y;
                }

                Drag_ModelForm.UpdateScale(newScale, false);
            }
        }

        #endregion Build Mode

        #region Terrain Menu Events

        /// <summary>
        /// Each spawn item passes a built-in default asset ID and a display name to SpawnObject.
        /// </summary>
        private void MenuEvent_SpawnCube(IUIControl source) { SpawnObject(Manager.Assets.GetDefaultID.msh_cube, "Cube"); }
        private void MenuEvent_SpawnSphere(IUIControl source) { SpawnObject(Manager.Assets.GetDefaultID.msh_sphere, "Sphere"); }
        private void MenuEvent_SpawnCylinder(IUIControl source) { SpawnObject(Manager.Assets.GetDefaultID.msh_cylinder, "Cylinder"); }
        private void MenuEvent_SpawnPyramid(IUIControl source) { SpawnObject(Manager.Assets.GetDefaultID.msh_pyramid, "Pyramid"); }
        private void MenuEvent_SpawnCone(IUIControl source) { SpawnObject(Manager.Assets.GetDefaultID.msh_cone, "Cone"); }
        private void MenuEvent_SpawnFace(IUIControl source) { SpawnObject(Manager.Assets.GetDefaultID.msh_face, "Face"); }
        private void MenuEvent_SpawnAvatar(IUIControl source) { SpawnObject(Manager.Assets.GetDefaultID.Mod_Avatar_Female, "Test Avatar"); }

        /// <summary>
        /// Spawns only when the current pick is landscape or a model, using its quad node and
        /// location. Guid.Empty takes the place of the inventory ID that Picker_DropInventory
        /// passes for dropped items.
        /// </summary>
        private void SpawnObject(Guid modelID, string name)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickLandscape || GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    Manager.Build.Scene_SpawnModel(
                        GetPickResult.Pick_QuadNode,
                        Guid.Empty,
                        modelID,
                       GetPickResult.Pick_Location,
                        name);
                }
            }
        }

        /// <summary>
        /// Only acts on landscape picks. It copies the raw Pick_Location text to the clipboard and
        /// prints the same value in chat.
        /// </summary>
        private void MenuEvent_LandSayLocation(IUIControl source)
        {
            if (GetPickResult != null && GetPickResult.Pick_Type == Enum_MousePickType.PickLandscape)
            {
                string message = "Your click location in planet space has been copied to the clipboard and is " + GetPickResult.Pick_Location.ToString();
                UIGlobals.Clipboard.SetText(GetPickResult.Pick_Location.ToString());
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Info, message);
            }
        }

        #endregion Terrain Menu Events

        #region Model Menu Events

        /// <summary>
        /// Works from land and model picks. The target is the pick location minus the current
        /// planet's PositionS, and the avatar's FacingY is kept.
        /// </summary>
        private void MenuEvent_TeleportHere(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickLandscape || GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    Manager.Gatekeeper.AttemptTeleportLocal(GetPickResult.Pick_Location - Manager.Scene.CurrentPlanet.PositionS, Manager.Avatar.PlayerAvatar.FacingY, true);
                }
            }
        }

        /// <summary>
        /// Example: the owner of a model without effective copy sees Copy Model disabled, while
        /// Take and Delete stay enabled. A non-owner sees all four items disabled. If the pick is
        /// null or not a model, the items keep whatever state they last had.
        /// </summary>
        private void MenuOpening_Model(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    // Merge needs the Modify permission and copying needs EffectiveCopy, both read
                    // from the model's permission value.
                    Permissions perms = new Permissions(GetPickResult.Pick_Model.PropBasic.ModelPerms);
                    bool isOwner = (Manager.Users.GetUserAccount.UserID == GetPickResult.Pick_Model.PropBasic.ModelOwner);
                    mnuModel_TakeCopy.cEnabled = isOwner && perms.EffectiveCopy;
                    mnuModel_TakeOriginal.cEnabled = isOwner;
                    mnuModel_DeleteModel.cEnabled = isOwner;
                    mnuModel_Merge.cEnabled = isOwner && perms.Modify;
                }
            }
        }

        private void MenuEvent_ModelEdit(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    Manager.Build.Scene_ModelSelected(GetPickResult.Pick_Model);
                    return;
                }
            }
        }

        /// <summary>
        /// Copy and take differ only in the flag passed to Scene_TakeModelToInventory: false here,
        /// true for take original.
        /// </summary>
        private void MenuEvent_ModelTakeCopy(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    Manager.Build.Scene_TakeModelToInventory(GetPickResult.Pick_Model, false);
                    return;
                }
            }
        }

        private void MenuEvent_ModelTakeOriginal(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    Manager.Build.Scene_TakeModelToInventory(GetPickResult.Pick_Model, true);
                    return;
                }
            }
        }

        /// <summary>
        /// Shared by the model and seed menus, so either pick type deletes the picked model.
        /// </summary>
        private void MenuEvent_ModelDelete(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModel || GetPickResult.Pick_Type == Enum_MousePickType.PickModelSeed)
                {
                    Manager.Build.Scene_DeleteModel(GetPickResult.Pick_Model);
                    return;
                }
            }
        }

        private void MenuEvent_ModelMerge(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    Manager.Build.Scene_ModelMerge(GetPickResult.Pick_Model);
                    return;
                }
            }
        }

        /// <summary>
        /// Reports the IDs of the part under the cursor rather than the whole model.
        /// </summary>
        private void MenuEvent_ModelPartUUID(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModel)
                {
                    Temp_PartUUIDClipboard(GetPickResult.Pick_Part);
                }
            }
        }
        #endregion Model Menu Events

        #region Seed Menu Event

        /// <summary>
        /// Seeds only check ownership before enabling delete; no permission flags are consulted.
        /// </summary>
        private void MenuOpening_Seed(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModelSeed)
                {
                    bool isOwner = (Manager.Users.GetUserAccount.UserID == GetPickResult.Pick_Model.PropBasic.ModelOwner);
                    mnuModel_DeleteSeed.cEnabled = isOwner;
                }
            }
        }

        /// <summary>
        /// Hands the picked seed's model to the build manager to show its information.
        /// </summary>
        private void MenuEvent_SeedInfo(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickModelSeed)
                {
                    Manager.Build.Scene_ShowSeedInfo(GetPickResult.Pick_Model);
                    return;
                }
            }
        }
        #endregion Seed Menu Event

        #region Self Menu Events

        /// <summary>
        /// Produces the same ID report as the model menu, but for a part of the user's own avatar.
        /// </summary>
        private void MenuEvent_SelfPartUUID(IUIControl source)
        {
            if (GetPickResult != null)
            {
                if (GetPickResult.Pick_Type == Enum_MousePickType.PickAvatarSelf)
                {
                    Temp_PartUUIDClipboard(GetPickResult.Pick_Part);
                }
            }
        }

        /// <summary>
        /// Toggles the skeleton display and relabels the clicked item, so its text always names the
        /// action the next click will take.
        /// </summary>
        private void MenuEvent_SelfRig(IUIControl source)
        {
            if (!Manager.Avatar.PlayerAvatar.ShowSkeleton)
            {
                source.cText = "Hide Skeleton";
                Manager.Avatar.PlayerAvatar.ShowSkeleton = true;
            }
            else
            {
                source.cText = "Show Skeleton";
                Manager.Avatar.PlayerAvatar.ShowSkeleton = false;
            }
        }

        /// <summary>
        /// Shows a fixed pop note and nothing else.
        /// </summary>
        private void MenuEvent_DebugTest(IUIControl source)
        {
            Manager.GUI.PopNotes.Create("No Debug Code Set", UIGlobals.UITheme.ClipManager.ico_lrg_debug);
        }

        /// <summary>
        /// A new appearance editor form instance is created on every click.
        /// </summary>
        private void MenuEvent_AvatarEdit(IUIControl source)
        {
            Manager.GUI.Form_Open(new Form_AppearanceEditor());
        }
        #endregion Self Menu Events

        #region Avatar Menu Events

        /// <summary>
        /// These handlers check only that a pick exists, not its type. The avatar menu itself opens
        /// only for PickAvatarRemote picks.
        /// </summary>
        private void MenuEvent_AddFriend(IUIControl source)
        {
            if (GetPickResult != null)
            {
                Manager.Friends.FriendRequest_Initiate(GetPickResult.Pick_Avatar.UserID);
            }
        }

        private void MenuEvent_SendPM(IUIControl source)
        {
            if (GetPickResult != null)
            {
                Manager.Messenger.StartNewPM(GetPickResult.Pick_Avatar.UserID, GetPickResult.Pick_Avatar.UserName);
            }
        }

        private void MenuEvent_ShowUserProfile(IUIControl source)
        {
            if (GetPickResult != null)
            {
                Manager.GUI.Form_Open(new Form_UserProfile(GetPickResult.Pick_Avatar.UserID));
            }
        }

        private void MenuEvent_PayUser(IUIControl source)
        {
            if (GetPickResult != null)
            {
                Manager.GUI.Form_Open(new Form_PayUser(GetPickResult.Pick_Avatar.UserID));
            }
        }
        #endregion
        #region Attach Menu Events

        /// <summary>
        /// Requests removal of the picked attachment. This menu opens only for PickAvatarAttach
        /// picks.
        /// </summary>
        private void MenuEvent_RemoveAttachment(IUIControl source)
        {
            Manager.Avatar.Attachment_RequestRemove(GetPickResult.Pick_Attachment);
        }

        #endregion Attach Menu Events
        #region Utility

        /// <summary>
        /// Builds one line with the parent model's asset ID and the part's geometry and material
        /// IDs. It prints that line in chat and copies it to the clipboard.
        /// </summary>
        private void Temp_PartUUIDClipboard(BaseMeshPart meshPart)
        {
            Guid modelUUID = meshPart.ParentModel.Asset_Model.GetAssetID;
            Guid meshUUID = meshPart.GeometryRef;
            Guid materialUUID = meshPart.MaterialRef;
            string clipContent = string.Format("Model:{0}, Geometry:{1}, Texture:{2}", modelUUID, meshUUID, materialUUID);

            Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Info, "Copied UUID report to clipboard: " + clipContent);
            UIGlobals.Clipboard.SetText(clipContent);

            // The zone level line is only added when the parent is a WorldModel, whose mBuildZone
            // holds that level.
            if (meshPart.ParentModel is WorldModel)
            {
                WorldModel tempModel = (meshPart.ParentModel as WorldModel);
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Debug, "Zone Level: " + tempModel.mBuildZone.ZoneLevel);
            }
        }

        #endregion Utility
    }
}
