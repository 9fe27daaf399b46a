/*
 * Shows a window listing the available model modifiers as items that can be dragged out. Its list
 * also accepts drops. When a modifier item is dragged in from another window, which is taken to be
 * a model edit form, that modifier is removed from that form. The constructor sets the window's
 * size and title and builds the controls. It then calculates the render area and tiles, and
 * finally fills the list.
 */
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.Building
{
    internal class Form_ModLibrary : UIWindow
    {
        private GUI_ListView ModifierListView;

        internal Form_ModLibrary() : base(true)
        {
            cWidth     = 400;
            cHeight    = 800;
            cTop       = 100;
            cLeft      = 50;
            cName      = "ModLibrary";
            cText      = "Model Modifier Library";
            WinShowTitleBar    = true;
            WinSingleInstance  = true;
            // Controls must exist before the render area and tiles are calculated, and
            // PopulateModifiersList needs ModifierListView, which is created here.
            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
            PopulateModifiersList();
        }

        private void Create_Controls()
        {
            GUI_Button button_Close = new GUI_Button("Close", ButtonType.standard, ButtonEvent_Close);
            button_Close.SetAnchorRight(20, 100);
            button_Close.SetAnchorBottom(10, 32);
            Controls_AddChild(button_Close);

            ModifierListView = new GUI_ListView(false);
            ModifierListView.SetAnchorLeftRight(1, 1);
            ModifierListView.SetAnchorTopBottom(1, 55);
            // Marking the list as a drop target is what lets DragDrop_DropAction fire when a
            // modifier item from an edit form is dropped here.
            ModifierListView.cDragType = Enum_DDType.Target;
            Controls_AddChild(ModifierListView);
            
        }

        private void PopulateModifiersList()
        {
            // Rebuilds the list from scratch with a fixed set of five modifier types; items are
            // added without updating, and the list is updated once after all of them are added.
            ModifierListView.List_Clear();
            AddModifier(new ModSub_DynamicPhysics());
            AddModifier(new ModSub_AvatarAttach());
            AddModifier(new ModSub_Inventory());
            AddModifier(new ModSub_Particles());
            AddModifier(new ModSub_HoverText());
            ModifierListView.List_Update();
        }

        private void AddModifier(ISubAssetModelMod modifier)
        {
            GUI_ListItemModelMod  item = new GUI_ListItemModelMod();
            ModifierListView.List_AddItem(item, false);
            // The tag keeps the modifier instance itself, so a drag target can read back which
            // modifier the item stands for.
            item.ListItemTag = modifier;
            item.Lab_ModName.cText = modifier.Name;
            item.Lab_ModDesc.cText = modifier.Description;
            item.CalculateRenderArea(true);
            // Library items are drag sources, so they can be dragged onto a model edit form.
            item.cDragType = Enum_DDType.Source;
            item.ImageIcon.SetTexture(UIGlobals.UITheme.Texture_GUI.GetTexture, UIGlobals.UITheme.ClipManager.ico_lrg_modifiers, false, false);
        }

        public override void DragDrop_DropAction(IUIControl source, IUIControl target)
        {
            // Drags that start and end in the same window are ignored, so nothing is removed when
            // an item is moved inside one window.
            if (source.cParentWindow == target.cParentWindow) return;

            if (source is GUI_ListItemModelMod)
            {
                // A modifier item coming from another window is treated as belonging to a
                // Form_ModelEdit; dropping it here removes that modifier from the edited model.
                Form_ModelEdit formSource      = source.cParentWindow as Form_ModelEdit;
                GUI_ListItemModelMod modCtrl   = source as GUI_ListItemModelMod;
                formSource.Modifier_Remove(modCtrl.ListItemTag as ISubAssetModelMod);
            }
        }

        public override void Window_CloseRequest(IUIControl source)
        {
            // Closing goes through the GUI manager; the Close button routes here as well.
            Manager.GUI.Form_Close(this);
        }

        private void ButtonEvent_Close(IUIControl source)
        {
            Window_CloseRequest(source);
        }



    }
}
