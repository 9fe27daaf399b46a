/*
 * Builds the viewer's full-width top bar: a title, a UTC clock, a bank-balance label, minimize and
 * close buttons, and a menu bar with File, Edit, View, Avatar, Location, Debug and Help panels.
 * The constructor lays out the controls, subscribes to the economy's balance event, builds the
 * menus and then generates the background tiles. Most top-level menu items start disabled, and
 * Enable_StartWorldPresets switches them on together. Update refreshes the clock on minute
 * boundaries, and the menu handlers open forms, toggle forms that already exist, or forward to
 * Manager services.
 */
using System;
using System.Collections.Generic;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Search;
using Galaxy.Viewer.Settings;
using Galaxy.Viewer.User;
using Microsoft.Xna.Framework;
using static Galaxy.Viewer.Manager;

namespace Galaxy.Viewer.GUI
{
	internal class Bar_Top : UIWindow
	{
		internal static string form_name = "BarTop";

		/// <summary>
		/// Milliseconds left until the next clock refresh. Starting at zero makes the first Update
		/// with any elapsed time write the clock text.
		/// </summary>
		private double ClockUpdateCount = 0;
		/// <summary>
		/// Length of one minute in milliseconds, set to 60000 in the constructor and used to line
		/// up clock refreshes with the start of each minute.
		/// </summary>
		private readonly double MilliMinute;

		private GUI_MenuBar mMenu_Main;
		private GUI_MenuItem mFile_ImportMain;
		private GUI_MenuItem mFile_CreateMain;
		private GUI_MenuItem mFile_Search;
		private GUI_MenuItem mFile_TestOp;
		private GUI_MenuItem mnu_EditProfile;
		private GUI_MenuItem mView_CameraControl;
		private GUI_MenuItem mView_Camera3RD;
		private GUI_MenuItem mView_Camera1ST;
		private GUI_MenuItem mView_Screenshot;
		private GUI_MenuItem mnu_ShowDebug;
		private GUI_MenuItem mAvatar_Fly;
		private GUI_MenuItem mAvatar_Walk;
		private GUI_MenuItem mAvatar_EditAppearance;
		private GUI_MenuItem mAvatar_Rebake;
		private GUI_MenuItem mLocation_CreateLandmark;
		private GUI_MenuItem mLocation_PlanetSettings;
		private readonly GUI_LabelIcon Label_BBalance;
		private readonly GUI_LabelIcon Label_Clock;

		internal Bar_Top()
			: base(false)
		{
			MilliMinute = 60000;

			cName = form_name;
			cWidth = UIGlobals.ScreenWidth;
			// The bar is two theme tiles high, which matches the tile rectangles built in
			// RenderTiles_Generate.
			cHeight = UIGlobals.UITheme.ClipManager.tile_size * 2;

			cLeft = cRight = cTop = cBottom = 0;
			cAnchorRight = cAnchorLeft = true;
			WinZType = GUI_WinZType.win_bar;

			// create elements
			var add_label = new GUI_Label("Galaxy Project Alpha");
			add_label.SetAnchorDefault(35, 5, 200, 20);
			Controls_AddChild(add_label);

			//... clock
			Label_Clock = new GUI_LabelIcon("00:00 UTC", UIGlobals.UITheme.ClipManager.ico_clock);
			// The label width comes from measuring the placeholder text "00:00 UTC" in the regular
			// font, plus 10 pixels of padding.
			var txt_Size = UIGlobals.UITheme.Font_Regular.GetFont.MeasureString(Label_Clock.cText);
			Label_Clock.SetAnchorRight(20, Convert.ToInt32(txt_Size.X) + 10);
			Label_Clock.SetAnchorTop(44, 16);
			Label_Clock.cTextHAlign = UICHorizontalAlign.Centre;
			Controls_AddChild(Label_Clock);

			//... balance
			Label_BBalance = new GUI_LabelIcon(string.Empty, UIGlobals.UITheme.ClipManager.ico_economy);
			// The right offset is the clock's width plus 75, so the balance sits to the left of
			// the clock on the same row.
			Label_BBalance.SetAnchorRight(Label_Clock.cWidth + 75, 100);
			Label_BBalance.SetAnchorTop(44, 16);
			Label_BBalance.cTextHAlign = UICHorizontalAlign.Centre;
			Controls_AddChild(Label_BBalance);
			// The handler replaces the label text with the economy's display string and makes the
			// label visible.
			Manager.Economy.Event_BankBalanceChanged += OnBankBalanceChanged;

			// ... buttons
			BuildMenu();
			var cmd_Min = new GUI_Button(string.Empty, ButtonType.bar_min, Window_Minimize);
			var cmd_Close = new GUI_Button(string.Empty, ButtonType.bar_close, Window_CloseRequest);
			cmd_Min.SetAnchorTop(8, 16);
			cmd_Min.SetAnchorRight(48, 16);
			cmd_Min.cEnabled = true;
			cmd_Close.SetAnchorTop(8, 16);
			cmd_Close.SetAnchorRight(16, 16);
			cmd_Close.cEnabled = true;

			// The balance stays hidden until the first balance-changed event arrives.
			Label_BBalance.cVisible = false;

			Controls_AddChild(cmd_Min);
			Controls_AddChild(cmd_Close);

			// ... Build textures
			CalculateRenderArea(true);
			RenderTiles_Generate();
		}

		public override void RenderTiles_Generate()
		{
			// Build the layout
			List<GUITextureTile> created_tiles = new List<GUITextureTile>();

			int tile_single = 2;
			// Width left for the middle strip after reserving one tile on the left for the logo
			// and three on the right for the end caps.
			int totalwidth = cWidth - UIGlobals.UITheme.ClipManager.tile_size * 4;
			// Each middle tile spans two tile widths. Integer division plus one adds a tile for
			// any remainder. With tile_size 32 and cWidth 1300: totalwidth = 1172 and 1172 / 64 =
			// 18, so there are 19 tiles.
			int tiles_count = totalwidth / (UIGlobals.UITheme.ClipManager.tile_size * tile_single) + 1;

			//... middle panel
			for (int i = 0; i < tiles_count; i++)
			{
				var new_tile = UIUtils.GetTileTemplate();
				// Middle tiles start one tile in, after the logo, and step by two tile widths. In
				// the example, tile 18 starts at 32 + 64 * 18 = 1184.
				new_tile.TilePosLocal = new Rectangle(UIGlobals.UITheme.ClipManager.tile_size + UIGlobals.UITheme.ClipManager.tile_size * tile_single * i, 0,
					UIGlobals.UITheme.ClipManager.tile_size * tile_single, UIGlobals.UITheme.ClipManager.tile_size * 2);
				new_tile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.top_bar;

				// last tile, may cover less space
				if (i == tiles_count - 1)
				{
					// In the example, 1172 % 64 = 20, so the last tile shrinks to 20 pixels and
					// ends at 1204. That is where the first right cap starts (1300 - 96). If the
					// remainder is 2 or less, the last tile keeps its full width.
					int lastsize = totalwidth % (UIGlobals.UITheme.ClipManager.tile_size * tile_single);
					if (lastsize > 2)
					{
						// Rectangle is a value type, so narrowing this width changes only this
						// tile's copy of the clip area and not the theme's top_bar.
						new_tile.TileClipArea[0].Width = lastsize;
						new_tile.TilePosLocal.Width = lastsize;
					}
				}

				// add
				created_tiles.Add(new_tile);
			}

			//... left panel
			GUITextureTile tileLeft = UIUtils.GetTileTemplate();
			tileLeft.TilePosLocal = new Rectangle(0, 0,
				UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size * 2);
			tileLeft.TileClipArea[0] = UIGlobals.UITheme.ClipManager.top_logo;

			//... right panel 1
			GUITextureTile tileRight1 = UIUtils.GetTileTemplate();
			// First right cap: one tile wide, placed three tiles from the right edge.
			tileRight1.TilePosLocal = new Rectangle(cWidth - (UIGlobals.UITheme.ClipManager.tile_size * 3), 0,
				UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size * 2);
			tileRight1.TileClipArea[0] = UIGlobals.UITheme.ClipManager.top_bevel_end;

			//... right panel 2
			GUITextureTile tileRight2 = UIUtils.GetTileTemplate();
			// Second right cap: two tiles wide, filling the last two tile widths up to cWidth.
			tileRight2.TilePosLocal = new Rectangle(cWidth - (UIGlobals.UITheme.ClipManager.tile_size * 2), 0,
				UIGlobals.UITheme.ClipManager.tile_size * 2, UIGlobals.UITheme.ClipManager.tile_size * 2);
			tileRight2.TileClipArea[0] = UIGlobals.UITheme.ClipManager.top_bar_end;

			//... cap
			created_tiles.Add(tileLeft);
			created_tiles.Add(tileRight1);
			created_tiles.Add(tileRight2);

			// save
			RenderTiles = created_tiles.ToArray();
			// cTileCount is kept equal to the length of the RenderTiles array.
			cTileCount = created_tiles.Count;
			RenderTiles_Update(false);

			// Each child control also rebuilds its own tiles as part of this call.
			foreach (var item in win_controls.Values) item.RenderTiles_Generate();
		}

		private void BuildMenu()
		{
			// MENU
			mMenu_Main = new GUI_MenuBar(40, 32, 0, 32);
			Controls_AddChild(mMenu_Main);

			//... "File"
			var file_Panel = mMenu_Main.AddMenuPanel("File");
			BuildMenu_File(file_Panel);

			//... "Edit"
			var edit_Panel = mMenu_Main.AddMenuPanel("Edit");
			BuildMenu_Edit(edit_Panel);

			//... "View"
			var view_Panel = mMenu_Main.AddMenuPanel("View");
			BuildMenu_View(view_Panel);

			//... Avatar
			var avi_Panel = mMenu_Main.AddMenuPanel("Avatar");
			BuildMenu_Avatar(avi_Panel);

			//... Location
			var loc_Panel = mMenu_Main.AddMenuPanel("Location");
			BuildMenu_Location(loc_Panel);

			//... Debug
			var dbg_Panel = mMenu_Main.AddMenuPanel("Debug");
			BuildMenu_Debug(dbg_Panel);

			//... Help
			var help_Panel = mMenu_Main.AddMenuPanel("Help");
			BuildMenu_Help(help_Panel);

		}

		private void BuildMenu_File(GUI_MenuPanel panel)
		{

			// Import and Create are parent items that have no handler of their own. Each opens a
			// submenu panel, and both stay disabled until Enable_StartWorldPresets runs.
			mFile_ImportMain = new GUI_MenuItem("Import", Rectangle.Empty);
			mFile_ImportMain.cEnabled = false;
			panel.Controls_AddChild(mFile_ImportMain);

			mFile_CreateMain = new GUI_MenuItem("Create", Rectangle.Empty);
			mFile_CreateMain.cEnabled = false;
			panel.Controls_AddChild(mFile_CreateMain);

			var panel_Import = new GUI_MenuPanel();
			mFile_ImportMain.Controls_AddChild(panel_Import);

			var panel_Create = new GUI_MenuPanel();
			mFile_CreateMain.Controls_AddChild(panel_Create);

			// controls to import stuff
			var imp_T = new GUI_MenuItem("Import Texture", UIGlobals.UITheme.ClipManager.ico_texture, Menu_ImportTexture);
			panel_Import.Controls_AddChild(imp_T);
			var imp_M = new GUI_MenuItem("Import Model", UIGlobals.UITheme.ClipManager.ico_model, Menu_ImportModel);
			panel_Import.Controls_AddChild(imp_M);
			var imp_A = new GUI_MenuItem("Import Animation", UIGlobals.UITheme.ClipManager.ico_animation, Menu_ImportAnimation);
			panel_Import.Controls_AddChild(imp_A);

			// controls to create stuff
			var cr_C = new GUI_MenuItem("Create Clothing", UIGlobals.UITheme.ClipManager.ico_cloth_upper, Menu_CreateClothing);
			panel_Create.Controls_AddChild(cr_C);
			var cr_T = new GUI_MenuItem("Create Text", UIGlobals.UITheme.ClipManager.ico_text, Menu_CreateText);
			panel_Create.Controls_AddChild(cr_T);
			var cr_M = new GUI_MenuItem("Create Material", UIGlobals.UITheme.ClipManager.ico_material, Menu_CreateMaterial);
			panel_Create.Controls_AddChild(cr_M);

			// search
			mFile_Search = new GUI_MenuItem("Search", Rectangle.Empty, Menu_Search);
			mFile_Search.cEnabled = false;
			panel.Controls_AddChild(mFile_Search);

			// Test Option and Exit are enabled from the start. Exit shares Window_CloseRequest
			// with the close button.
			mFile_TestOp = new GUI_MenuItem("Test Option", Rectangle.Empty, Menu_TestOption);
			panel.Controls_AddChild(mFile_TestOp);

			// quit
			var _spacer = new GUI_MenuSpacer();
			panel.Controls_AddChild(_spacer);
			var exitItem = new GUI_MenuItem("Exit", Rectangle.Empty, Window_CloseRequest);
			panel.Controls_AddChild(exitItem);
		}

		private void BuildMenu_Edit(GUI_MenuPanel panel)
		{
			// settings
			var bm_OpenSettings = new GUI_MenuItem("Settings", UIGlobals.UITheme.ClipManager.ico_settings, Menu_ShowSettings);
			panel.Controls_AddChild(bm_OpenSettings);

			// profile
			mnu_EditProfile = new GUI_MenuItem("Edit Profile", UIGlobals.UITheme.ClipManager.ico_profile, Menu_EditProfile);
			// Edit Profile starts disabled, while Settings is always available.
			mnu_EditProfile.cEnabled = false;
			panel.Controls_AddChild(mnu_EditProfile);
		}

		private void BuildMenu_View(GUI_MenuPanel panel)
		{
			// camera 
			mView_CameraControl = new GUI_MenuItem("Camera Control", Rectangle.Empty, Menu_CameraControl);
			// All camera and screenshot items start disabled and are enabled in
			// Enable_StartWorldPresets.
			mView_CameraControl.cEnabled = false;
			panel.Controls_AddChild(mView_CameraControl);
			mView_Camera3RD = new GUI_MenuItem("Third Person", Rectangle.Empty, Menu_Cam3P);
			mView_Camera3RD.cEnabled = false;
			panel.Controls_AddChild(mView_Camera3RD);
			mView_Camera1ST = new GUI_MenuItem("First Person", Rectangle.Empty, Menu_Cam1P);
			mView_Camera1ST.cEnabled = false;
			panel.Controls_AddChild(mView_Camera1ST);

			// screenshot
			var vcam_Spacer = new GUI_MenuSpacer();
			panel.Controls_AddChild(vcam_Spacer);
			mView_Screenshot = new GUI_MenuItem("Take Screenshot", UIGlobals.UITheme.ClipManager.ico_screenshot, Menu_Screenshot);
			mView_Screenshot.cEnabled = false;
			panel.Controls_AddChild(mView_Screenshot);
		}

		private void BuildMenu_Avatar(GUI_MenuPanel panel)
		{
			// avatar
			mAvatar_Walk = new GUI_MenuItem("Walk", Rectangle.Empty, Menu_Walk);
			// Walk and Fly work as a pair: Menu_Walk and Menu_Fly each disable the item just
			// chosen and enable the other one.
			mAvatar_Walk.cEnabled = false;
			panel.Controls_AddChild(mAvatar_Walk);
			mAvatar_Fly = new GUI_MenuItem("Fly", Rectangle.Empty, Menu_Fly);
			mAvatar_Fly.cEnabled = false;
			panel.Controls_AddChild(mAvatar_Fly);

			// appearance
			var append_Spacer = new GUI_MenuSpacer();
			panel.Controls_AddChild(append_Spacer);
			mAvatar_EditAppearance = new GUI_MenuItem("Edit Appearance", UIGlobals.UITheme.ClipManager.ico_skin, Menu_AppearanceEdit);
			mAvatar_EditAppearance.cEnabled = false;
			panel.Controls_AddChild(mAvatar_EditAppearance);
			mAvatar_Rebake = new GUI_MenuItem("Rebake Textures", UIGlobals.UITheme.ClipManager.ico_skin, Menu_RebakeAvatar);
			mAvatar_Rebake.cEnabled = false;
			panel.Controls_AddChild(mAvatar_Rebake);
		}

		private void BuildMenu_Location(GUI_MenuPanel panel)
		{
			// Both location items start disabled and are enabled in Enable_StartWorldPresets.
			mLocation_CreateLandmark = new GUI_MenuItem("Create Landmark", UIGlobals.UITheme.ClipManager.ico_landmark, Menu_CreateLandmark);
			mLocation_CreateLandmark.cEnabled = false;
			panel.Controls_AddChild(mLocation_CreateLandmark);
			mLocation_PlanetSettings = new GUI_MenuItem("Planet Settings", UIGlobals.UITheme.ClipManager.ico_globe, Menu_PlanetSettings);
			mLocation_PlanetSettings.cEnabled = false;
			panel.Controls_AddChild(mLocation_PlanetSettings);
		}

		private void BuildMenu_Debug(GUI_MenuPanel panel)
		{
			// Show Debug starts disabled and is enabled in Enable_StartWorldPresets.
			mnu_ShowDebug = new GUI_MenuItem("Show Debug", UIGlobals.UITheme.ClipManager.ico_debug, Menu_ShowDebug);
			mnu_ShowDebug.cEnabled = false;
			panel.Controls_AddChild(mnu_ShowDebug);
		}

		private void BuildMenu_Help(GUI_MenuPanel panel)
		{
			// Online Help is always enabled.
			var h_HelpItem = new GUI_MenuItem("Online Help", Rectangle.Empty, Menu_OnlineHelp);
			panel.Controls_AddChild(h_HelpItem);
		}

		public override void Update(GameTime gTime)
		{
			// update clock
			ClockUpdateCount -= gTime.ElapsedGameTime.TotalMilliseconds;

			// Once the countdown passes zero, the clock text is rewritten as two-digit hour and
			// minute in UTC.
			if (ClockUpdateCount < 0)
			{
				var rightNow = DateTime.UtcNow;
				Label_Clock.cText = rightNow.Hour.ToString("00") + ":" + rightNow.Minute.ToString("00") + " UTC";
				// The next refresh is timed to the next whole minute. At 12:34:56.250 the count
				// becomes 60000 - 56000 - 250 = 3750 ms, so the clock changes at 12:35:00.
				ClockUpdateCount = MilliMinute - (1000 * rightNow.Second) - rightNow.Millisecond;
			}

			// The base update runs after the clock text is set, every frame.
			base.Update(gTime);
		}

		private void OnBankBalanceChanged(uint prevBalance, uint newBalance, string display)
		{
			// Only the preformatted display string is shown. The numeric previous and new balances
			// are not used here.
			Label_BBalance.cText = display;
			Label_BBalance.cVisible = true;
		}

		public override void Window_CloseRequest(IUIControl source)
		{
			// Ends the whole program, not just this window.
			Galaxy.Viewer.Program.GameCore.Exit();
		}

		private void Window_Minimize(IUIControl source)
		{
			UIGlobals.Screen.SetWindowState(Enum_WindowState.Minimized);
		}

		/// <summary>
		/// Turns on every top-level item that starts disabled, except Walk. Walk stays disabled
		/// with Fly enabled, which matches the state Menu_Walk leaves behind.
		/// </summary>
		internal void Enable_StartWorldPresets()
		{
			// menu "file"
			mFile_ImportMain.cEnabled = true;
			mFile_CreateMain.cEnabled = true;

			// menu "edit"
			mnu_EditProfile.cEnabled = true;

			// menu "view"
			mView_CameraControl.cEnabled = true;
			mView_Camera3RD.cEnabled = true;
			mView_Camera1ST.cEnabled = true;
			mView_Screenshot.cEnabled = true;

			// menu "avatar" 
			mAvatar_Fly.cEnabled = true;
			mAvatar_EditAppearance.cEnabled = true;
			mAvatar_Rebake.cEnabled = true;

			// menu "location" 
			mLocation_CreateLandmark.cEnabled = true;
			mLocation_PlanetSettings.cEnabled = true;

			// menu "debug" 
			mnu_ShowDebug.cEnabled = true;

			// file->search
			mFile_Search.cEnabled = true;

			// Finishes by enabling the menu bar as a whole.
			Enable_MenuBar(true);
		}

		internal void Enable_MenuBar(bool IsEnabled)
		{
			// Enables or disables the whole menu bar at once. Individual item states are left as
			// they are.
			mMenu_Main.cEnabled = IsEnabled;
		}

		#region Events

		private void Menu_ShowSettings(IUIControl source)
		{
			// if the settings form already open, bring it to front
			var cCheck = Manager.GUI.Form_GetInstance(Form_Settings.form_name);

			if (cCheck == null)
				Manager.GUI.Form_Open(new Form_Settings());            // generate
			else
			{
				cCheck.cVisible = true;
				UIGlobals.EventManager.InvokeFormBringToFront(cCheck);
			}
		}

		private void Menu_EditProfile(IUIControl source)
		{
			// Each click opens a new profile form. There is no check for one that is already open.
			Manager.GUI.Form_Open(new Form_UserProfile());
		}

		#region Import

		private void Menu_ImportModel(IUIControl source)
		{
			Manager.GUI.Form_Open(new Form_ImportModel());
		}

		private void Menu_ImportTexture(IUIControl source)
		{
			Manager.GUI.Form_Open(new Form_ImportTexture());
		}

		private void Menu_ImportAnimation(IUIControl source)
		{
			Manager.GUI.Form_Open(new Form_ImportAnimation());
		}

		#endregion

		#region Create

		private void Menu_CreateClothing(IUIControl source)
		{
			Manager.GUI.Form_Open(new Form_CreateClothing());
		}

		private void Menu_CreateText(IUIControl source)
		{
			// Each of the import and create handlers opens a new form on every click.
			Manager.GUI.Form_Open(new Form_EditText(null));
		}

		private void Menu_CreateMaterial(IUIControl source)
		{
			Manager.GUI.Form_Open(new Form_EditMaterial());
		}

		#endregion

		private void Menu_Search(IUIControl source)
		{
			// toggle the search form, bring it to front when shown
			var cCheck = Manager.GUI.Form_GetInstance(Form_Search.form_name);
			cCheck.cVisible = !cCheck.cVisible;

			if (cCheck.cVisible)
			{
				UIGlobals.EventManager.InvokeFormBringToFront(cCheck);
			}
		}

		private void Menu_TestOption(IUIControl source)
		{
			// Only shows a pop-up note. No test action is performed.
			Manager.GUI.PopNotes.Create("No Test Set", UIGlobals.UITheme.ClipManager.ico_lrg_debug);
		}

		private void Menu_ShowDebug(IUIControl source)
		{
			// Delegates entirely to the developer service.
			Manager.Developer.ShowDebug();
		}

		private void Menu_CameraControl(IUIControl source)
		{
			// toggle the camera form, bring it to front when shown
			var cCheck = Manager.GUI.Form_GetInstance(Form_Camera.form_name);
			cCheck.cVisible = !cCheck.cVisible;

			if (cCheck.cVisible)
			{
				UIGlobals.EventManager.InvokeFormBringToFront(cCheck);
			}
		}

		private void Menu_Cam1P(IUIControl source)
		{
			Manager.Cameras.CameraMode = Enum_CameraMode.FirstPerson;
		}

		private void Menu_Cam3P(IUIControl source)
		{
			// The "Third Person" item maps to the avatar-chase camera mode.
			Manager.Cameras.CameraMode = Enum_CameraMode.AvatarChase;
		}

		private void Menu_Screenshot(IUIControl source)
		{
			Manager.GUI.Form_Open(new Form_Screenshot());
		}

		#region Avatars

		private void Menu_Walk(IUIControl source)
		{
			// Switches the avatar to the walking capsule, then makes Fly the only selectable
			// movement item.
			Manager.Scene.SceneAvatars.ChangeAvatarInputMode(Common.Utils.Enum_AvatarInputMode.WalkingCapsule);
			mAvatar_Fly.cEnabled = true;
			mAvatar_Walk.cEnabled = false;
		}

		private void Menu_Fly(IUIControl source)
		{
			// Switches to the free camera, then makes Walk the only selectable movement item.
			Manager.Scene.SceneAvatars.ChangeAvatarInputMode(Common.Utils.Enum_AvatarInputMode.FreeCamera);
			mAvatar_Fly.cEnabled = false;
			mAvatar_Walk.cEnabled = true;
		}

		private void Menu_AppearanceEdit(IUIControl source)
		{
			// if the editor already open, bring it to front
			var cCheck = Manager.GUI.Form_GetInstance(Form_AppearanceEditor.form_name);

			if (cCheck == null)
				Manager.GUI.Form_Open(new Form_AppearanceEditor());            // generate
			else
			{
				cCheck.cVisible = true;
				UIGlobals.EventManager.InvokeFormBringToFront(cCheck);
			}
		}

		private void Menu_RebakeAvatar(IUIControl source)
		{
			// Forwards to the avatar service's rebake-all call.
			Manager.Avatar.DebugRebakeAll();
		}

		#endregion

		#region World Locations

		private void Menu_CreateLandmark(IUIControl source)
		{
			Manager.GUI.Form_Open(new Form_ImportLandmark());
		}

		private void Menu_PlanetSettings(IUIControl source)
		{
			// if the planet settings form already open, bring it to front
			var cCheck = Manager.GUI.Form_GetInstance(Form_PlanetSettings.form_name);

			if (cCheck == null)
				Manager.GUI.Form_Open(new Form_PlanetSettings(Manager.Scene.CurrentPlanet));
			else
			{
				cCheck.cVisible = true;
				UIGlobals.EventManager.InvokeFormBringToFront(cCheck);
			}
		}

		#endregion
		#endregion

		#region Help

		private void Menu_OnlineHelp(IUIControl source)
		{
			// Only shows a pop-up note saying online help is not available yet.
			Manager.GUI.PopNotes.Create("Online help is not yet available", UIGlobals.UITheme.ClipManager.ico_lrg_debug);
		}

		#endregion

	}
}
