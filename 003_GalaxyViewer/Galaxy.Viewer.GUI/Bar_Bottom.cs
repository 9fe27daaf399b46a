/*
 * A bottom toolbar window as wide as the screen, holding a row of buttons that open and close
 * other forms. The constructor sizes and anchors the bar and builds its buttons. It then works out
 * the render area and background tiles, and leaves the bar hidden. RenderTiles_Generate repeats
 * the theme's bottom-bar clip across the width and then rebuilds each child control's tiles.
 * Button handlers fetch forms by name through Manager.GUI, toggle their visibility and bring them
 * to the front when shown. Friends and Groups share one contacts form and switch its panel rather
 * than hide it.
 */
using Galaxy.Common.Network;
using Galaxy.Viewer.Friends;
using Galaxy.Viewer.GUI.Controls;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Collections.Generic;

namespace Galaxy.Viewer.GUI
{
    internal class Bar_Bottom : UIWindow
    {
        internal static string form_name = "BarBot";

        internal Bar_Bottom() : base(false)
        {
            base.cName = form_name;

            base.cWidth = UIGlobals.ScreenWidth;
            base.cHeight = 45;

            base.cLeft = 0;
            base.cRight = 0;
            // Sits flush with the screen's bottom edge; for a 720-pixel screen the top is 720 - 45
            // = 675.
            base.cTop = UIGlobals.ScreenHeight - base.cHeight;
            base.cBottom = -1;

            bool anchor;
            base.cAnchorRight = 
                base.cAnchorBottom = 
                base.cAnchorLeft = anchor = true;

            base.WinZType = GUI_WinZType.win_general;

            // Buttons must exist before RenderTiles_Generate, because that method also regenerates
            // the tiles of every child in win_controls.
            this.Create_Buttons();

            this.CalculateRenderArea();
            this.RenderTiles_Generate();

            // Created hidden, so something else must set cVisible to show the bar.
            base.cVisible = false;
        }

        private void Create_Buttons()
        {
            int spacing = 10;
            int top = 5;
            int width = 100;



            // Buttons are laid out right to left, each offset from the right edge growing by width
            // + spacing: Events 10, Locations 120, Search 230, Inventory 340, Friends 450, Groups
            // 560, Chat 670.
            int current_right = spacing;
            // Events and Locations get no handler and are disabled.
            GUI_Button btnEvents = new GUI_Button("Events", ButtonType.standard, null);
            btnEvents.SetAnchorTop(top, 32);
            btnEvents.SetAnchorRight(current_right, width);
            btnEvents.cEnabled = false;


            current_right += width + spacing;
            GUI_Button btnLocations = new GUI_Button("Locations", ButtonType.standard, null);
            btnLocations.SetAnchorTop(top, 32);
            btnLocations.SetAnchorRight(current_right, width);
            btnLocations.cEnabled = false;



            current_right += width + spacing;
            GUI_Button btnSearch = new GUI_Button("Search", ButtonType.standard, new Delegate_ControlEvent(Button_Search));
            btnSearch.SetAnchorTop(top, 32);
            btnSearch.SetAnchorRight(current_right, width);

            current_right += width + spacing;
            GUI_Button btnInventory = new GUI_Button("Inventory", ButtonType.standard, new Delegate_ControlEvent(Button_Inventory));
            btnInventory.SetAnchorTop(top, 32);
            btnInventory.SetAnchorRight(current_right, width);

            current_right += width + spacing;
            GUI_Button btnFriends = new GUI_Button("Friends", ButtonType.standard, new Delegate_ControlEvent(Button_Friends));
            btnFriends.SetAnchorTop(top, 32);
            btnFriends.SetAnchorRight(current_right, width);

            current_right += width + spacing;
            GUI_Button btnGroups = new GUI_Button("Groups", ButtonType.standard, new Delegate_ControlEvent(Button_SocialGroups));
            btnGroups.SetAnchorTop(top, 32);
            btnGroups.SetAnchorRight(current_right, width);

            current_right += width + spacing;
            GUI_Button btnChat = new GUI_Button("Chat", ButtonType.standard, new Delegate_ControlEvent(Button_Chat));
            btnChat.SetAnchorTop(top, 32);
            btnChat.SetAnchorRight(current_right, width);

            // The order of adding differs from the layout order; placement comes from each
            // button's right-anchor offset.
            base.Controls_AddChild(btnInventory);
            base.Controls_AddChild(btnFriends);
            base.Controls_AddChild(btnGroups);
            base.Controls_AddChild(btnChat);

            base.Controls_AddChild(btnSearch);
            base.Controls_AddChild(btnLocations);
            base.Controls_AddChild(btnEvents);
        }

        public override void RenderTiles_Generate()
        {
            var tiles = new List<GUITextureTile>();

            // Counts how many tile_size units fit in the bar clip, so one tile covers the whole
            // clip; a 256-wide clip with tile_size 32 gives 8.
            int tile_clips = UIGlobals.UITheme.ClipManager.bot_bar.Width / UIGlobals.UITheme.ClipManager.tile_size;
            int width = base.cWidth;
            // Integer division plus one covers the remainder; a 1000-pixel bar with 256-pixel
            // tiles gives 1000 / 256 + 1 = 4 tiles.
            int tiles_width = width / (UIGlobals.UITheme.ClipManager.tile_size * tile_clips) + 1;

            for (int i = 0; i < tiles_width; i++)
            {
                var tile = UIUtils.GetTileTemplate();
                tile.TilePosLocal = new Rectangle(
                                        (UIGlobals.UITheme.ClipManager.tile_size * tile_clips) * i,
                                        0,
                                        UIGlobals.UITheme.ClipManager.tile_size * tile_clips,
                                        base.cHeight);

                tile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.bot_bar;
                // The source clip is cut to 32 rows while the tile is placed at the bar's full
                // cHeight of 45.
                tile.TileClipArea[0].Height = 32;

                if (i == tiles_width - 1)
                {
                    // The last tile is narrowed to the leftover width, for example 1000 % 256 =
                    // 232. A remainder of 2 or less leaves it at full width, so for 1024 the fifth
                    // tile stays 256 wide past the bar's end.
                    int odd_width = width % (UIGlobals.UITheme.ClipManager.tile_size * tile_clips);

                    if (odd_width > 2)
                    {
                        tile.TileClipArea[0].Width = odd_width;
                        tile.TilePosLocal.Width = odd_width;
                    }
                }
               

                tiles.Add(tile);
            }

            // Tiles and their count are stored before RenderTiles_Update uses them.
            base.RenderTiles = tiles.ToArray();
            base.cTileCount = tiles.Count;
            base.RenderTiles_Update(false);

            foreach (var ctrl in this.win_controls.Values)
            {
                ctrl.RenderTiles_Generate();
            }
        }

        private void Button_Chat(IUIControl source)
        {
            var form = Galaxy.Viewer.Manager.GUI.Form_GetInstance(Chat.Form_Chat.form_name);


            // Toggles the form; it is only raised to the front when this click opens it.
            form.cVisible = !form.cVisible;
            if (form.cVisible)
            {
                UIGlobals.EventManager.InvokeFormBringToFront(form);
            }
        }
        private void Button_Inventory(IUIControl source)
        {
            var form = Galaxy.Viewer.Manager.GUI.Form_GetInstance(Inventory.Form_Inventory.form_name);

            form.cVisible = !form.cVisible;
            if (form.cVisible)
            {
                UIGlobals.EventManager.InvokeFormBringToFront(form);
            }
        }
        private void Button_Search(IUIControl source)
        {
            var form = Galaxy.Viewer.Manager.GUI.Form_GetInstance(Search.Form_Search.form_name);

            form.cVisible = !form.cVisible;
            if (form.cVisible)
            {
                UIGlobals.EventManager.InvokeFormBringToFront(form);
            }
        }

        private void Button_Friends(IUIControl source)
        {
            ShowContacts(Enum_Service.Friends);
        }
        private void Button_SocialGroups(IUIControl source)
        {
            ShowContacts(Enum_Service.SocialGroups);
        }

        private void ShowContacts(Enum_Service enTargetPanel)
        {
            var frmContacts = Galaxy.Viewer.Manager.GUI.Form_GetInstance(Form_Contacts.form_name) as Form_Contacts;

            // The form toggles when it is hidden or already showing the requested panel. If it is
            // showing the other panel, it stays open and just switches: Groups pressed while
            // Friends is open moves to Groups instead of closing.
            if (Form_Contacts.Panel_Current == enTargetPanel || frmContacts.cVisible == false)
            {
                frmContacts.cVisible = !frmContacts.cVisible;
            }

            if (frmContacts.cVisible)
            {
                // Runs on every show, so the requested panel is selected even when the form was
                // just opened.
                frmContacts.ShowPanel(enTargetPanel);
                UIGlobals.EventManager.InvokeFormBringToFront(frmContacts);
            }
        }
    }
}
