/*
 * Computes, once at construction, the pixel rectangles that locate every themed part, cursor and
 * icon inside one shared GUI texture. Calculate_Theme and Calculate_Icons turn grid coordinates
 * into rectangles, either as direct multiples of tile_size or through GetTileClipArea. The unit is
 * either tile_size or a 16-pixel half grid. Some clips are copies of others, shifted by half a
 * tile. All values are plain public fields, and changing tile_size after construction does not
 * recompute them.
 */
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Theme
{
	public class TextureClips
	{
		/// <summary>
		/// Grid unit in pixels. The field initializer runs before the constructor body, so both
		/// calculations see 32.
		/// </summary>
		public int tile_size = 32;

		//top bar
		public Rectangle wbar_close_hover;
		/// <summary>
		/// The window-bar close clips are 16-pixel cells. The bar pieces around them are on the
		/// tile_size grid.
		/// </summary>
		public Rectangle wbar_close_default;
		public Rectangle wbar_main;
		public Rectangle wbar_left;
		public Rectangle wbar_right;

		//Window
		//Window - Corners
		public Rectangle win_center;
		/// <summary>
		/// With win_center, these nine rectangles slice the 4 by 4 tile block at columns 0-3, rows
		/// 4-7 into four corners, four edges and a two-tile centre.
		/// </summary>
		public Rectangle border_r;
		public Rectangle border_l;
		public Rectangle border_t;
		public Rectangle border_b;
		public Rectangle corner_tl;
		public Rectangle corner_tr;
		public Rectangle corner_bl;
		public Rectangle corner_br;

		//Menu bar effect
		public Rectangle top_logo;
		/// <summary>
		/// Bar pieces are two tiles tall. The minimize and close clips are single 16-pixel cells.
		/// </summary>
		public Rectangle top_bar;
		public Rectangle top_bar_end;
		public Rectangle top_bevel_end;
		public Rectangle top_minimize_default;
		public Rectangle top_minimize_hover;
		public Rectangle top_close_default;
		public Rectangle top_close_hover;
		public Rectangle bot_bar;

		//Buttons
		public Rectangle fill_white;
		/// <summary>
		/// but_c has no cell of its own; Calculate_Theme derives it from but_l.
		/// </summary>
		public Rectangle but_l;
		public Rectangle but_r;
		public Rectangle but_c;
		public Rectangle mnu_hlight_l;
		public Rectangle mnu_hlight_c;
		public Rectangle mnu_hlight_r;
		public Rectangle mnu_sep_l;
		public Rectangle mnu_sep_c;
		public Rectangle mnu_sep_r;
		public Rectangle debug_fill;

		public Rectangle chk_deselect;
		public Rectangle chk_selected;

		public Rectangle cbo_updown_arrows;

		public Rectangle op_deselect;
		public Rectangle op_selected;

		public Rectangle txt_l;
		public Rectangle txt_c;
		public Rectangle txt_r;
		/// <summary>
		/// Trimmed to 2 pixels wide in Calculate_Theme.
		/// </summary>
		public Rectangle txt_carrot;

		public Rectangle scroll_bup;
		public Rectangle scroll_bdown;
		public Rectangle scroll_fill;
		public Rectangle scroll_bar;

		public Rectangle slider_l;
		public Rectangle slider_r;
		public Rectangle slider_c;
		public Rectangle slider_but;

		public Rectangle nums_up;
		public Rectangle nums_down;

		//Image tileset backgrounds
		public Rectangle transp_checker;

		//Contents - filled in sections
		public Rectangle con_center;
		/// <summary>
		/// Same nine-slice layout as the window pieces, shifted four tiles right to columns 4-7.
		/// </summary>
		public Rectangle con_border_l;
		public Rectangle con_border_r;
		public Rectangle con_border_t;
		public Rectangle con_border_b;
		public Rectangle con_corner_tl;
		public Rectangle con_corner_tr;
		public Rectangle con_corner_bl;
		public Rectangle con_corner_br;

		//Icon tiles
		public Rectangle ico_settings;
		/// <summary>
		/// Small icons are 16-pixel cells in half-grid columns 18, 19 and 26.
		/// </summary>
		public Rectangle ico_debug;
		public Rectangle ico_model;
		public Rectangle ico_texture;
		public Rectangle ico_material;

		public Rectangle ico_move;
		public Rectangle ico_rotate;
		public Rectangle ico_scale;

		public Rectangle ico_folder_open;
		public Rectangle ico_folder_close;

		public Rectangle ico_animation;
		public Rectangle ico_audio;
		public Rectangle ico_text;
		public Rectangle ico_inventory;
		public Rectangle ico_delete;

		public Rectangle ico_profile;
		public Rectangle ico_friend;
		public Rectangle ico_friend_add;
		public Rectangle ico_friend_remove;
		public Rectangle ico_group;
		public Rectangle ico_mail;
		public Rectangle ico_economy;

		public Rectangle ico_clock;
		public Rectangle ico_eye;
		public Rectangle ico_cloth_head;
		public Rectangle ico_cloth_upper;
		public Rectangle ico_cloth_lower;
		public Rectangle ico_skin;
		public Rectangle ico_landmark;
		public Rectangle ico_bone;
		public Rectangle ico_screenshot;
		public Rectangle ico_globe;
		public Rectangle ico_invert;
		public Rectangle ico_split;

		//Large icons
		public Rectangle ico_lrg_model;
		/// <summary>
		/// Large icons are whole tile_size cells in tile columns 8 to 12.
		/// </summary>
		public Rectangle ico_lrg_global;
		public Rectangle ico_lrg_texture;
		public Rectangle ico_lrg_material;
		public Rectangle ico_lrg_modifiers;
		public Rectangle ico_lrg_text;

		public Rectangle ico_lrg_debug;
		public Rectangle ico_lrg_animation;
		public Rectangle ico_lrg_economy;
		public Rectangle ico_lrg_group;
		public Rectangle ico_lrg_profile;
		public Rectangle ico_lrg_friend;
		public Rectangle ico_lrg_friend_on;
		public Rectangle ico_lrg_friend_off;

		public Rectangle ico_lrg_eye;
		public Rectangle ico_lrg_cloth_head;
		public Rectangle ico_lrg_cloth_upper;
		public Rectangle ico_lrg_cloth_lower;
		public Rectangle ico_lrg_skin;
		public Rectangle ico_lrg_landmark;
		public Rectangle ico_lrg_treeview;

		public Rectangle cursor_default;
		public Rectangle cursor_wait;
		public Rectangle cursor_dragdrop;

		public TextureClips()
		{
			// The two calculations are independent of each other and read only tile_size, so their
			// order does not matter.
			Calculate_Theme();
			Calculate_Icons();
		}

		private void Calculate_Theme()
		{
			// With tile_size 32: win_center is (32, 160, 64, 64), border_l is (0, 160, 32, 64) and
			// corner_br is (96, 224, 32, 32).
			win_center = new Rectangle(tile_size, tile_size * 5, tile_size * 2, tile_size * 2);
			border_l = new Rectangle(0, tile_size * 5, tile_size * 1, tile_size * 2);
			border_r = new Rectangle(tile_size * 3, tile_size * 5, tile_size * 1, tile_size * 2);
			border_t = new Rectangle(tile_size * 1, tile_size * 4, tile_size * 2, tile_size * 1);
			border_b = new Rectangle(tile_size * 1, tile_size * 7, tile_size * 2, tile_size * 1);
			corner_tl = new Rectangle(0, tile_size * 4, tile_size * 1, tile_size * 1);
			corner_tr = new Rectangle(tile_size * 3, tile_size * 4, tile_size * 1, tile_size * 1);
			corner_bl = new Rectangle(0, tile_size * 7, tile_size * 1, tile_size * 1);
			corner_br = new Rectangle(tile_size * 3, tile_size * 7, tile_size * 1, tile_size * 1);
			
			wbar_left = new Rectangle(0, tile_size * 3, tile_size * 1, tile_size * 1);
			wbar_main = new Rectangle(tile_size * 1, tile_size * 3, tile_size * 2, tile_size * 1);
			wbar_right = new Rectangle(tile_size * 3, tile_size * 3, tile_size * 1, tile_size * 1);
			// A unit of 16 addresses the half grid. (8, 5) gives (128, 80, 16, 16), which lies at
			// tile column 4, halfway down tile row 2.
			wbar_close_default = GetTileClipArea(8, 5, 1, 1, 16);
			wbar_close_hover = GetTileClipArea(9, 5, 1, 1, 16);

			// The top bar spans rows 0-1: logo in column 0, bar in columns 1-2, bevel end in
			// column 3 and bar end in column 4.
			top_logo = new Rectangle(tile_size * 0, tile_size * 0, tile_size * 1, tile_size * 2);
			top_bar = new Rectangle(tile_size * 1, tile_size * 0, tile_size * 2, tile_size * 2);
			top_bevel_end = new Rectangle(tile_size * 3, tile_size * 0, tile_size * 1, tile_size * 2);
			top_bar_end = new Rectangle(tile_size * 4, tile_size * 0, tile_size * 1, tile_size * 2);

			top_minimize_default = GetTileClipArea(10, 0, 1, 1, 16);
			top_minimize_hover = GetTileClipArea(11, 0, 1, 1, 16);
			top_close_default = GetTileClipArea(10, 1, 1, 1, 16);
			top_close_hover = GetTileClipArea(11, 1, 1, 1, 16);

			// A four-tile-wide strip on tile row 2.
			bot_bar = new Rectangle(tile_size * 0, tile_size * 2, tile_size * 4, tile_size * 1);

			// con_center is (160, 160, 64, 64), the window centre moved 128 pixels right.
			con_center = new Rectangle(tile_size * 5, tile_size * 5, tile_size * 2, tile_size * 2);
			con_border_l = new Rectangle(tile_size * 4, tile_size * 5, tile_size * 1, tile_size * 2);
			con_border_r = new Rectangle(tile_size * 7, tile_size * 5, tile_size * 1, tile_size * 2);
			con_border_b = new Rectangle(tile_size * 5, tile_size * 7, tile_size * 2, tile_size * 1);
			con_border_t = new Rectangle(tile_size * 5, tile_size * 4, tile_size * 2, tile_size * 1);
			con_corner_tl = new Rectangle(tile_size * 4, tile_size * 4, tile_size * 1, tile_size * 1);
			con_corner_tr = new Rectangle(7 * tile_size, 4 * tile_size, tile_size, tile_size);
			con_corner_bl = new Rectangle(tile_size * 4, tile_size * 7, tile_size * 1, tile_size * 1);
			con_corner_br = new Rectangle(7 * tile_size, 7 * tile_size, tile_size, tile_size);

			but_l = new Rectangle(6 * tile_size, 3 * tile_size, tile_size * 1, tile_size * 1);
			but_r = new Rectangle(7 * tile_size, 3 * tile_size, tile_size * 1, tile_size * 1);
			// Rectangle is a value type, so but_c is an independent copy, moved half a tile right.
			// but_l is (192, 96, 32, 32) and but_r is (224, 96, 32, 32). but_c becomes (208, 96,
			// 32, 32), a tile-wide slice across the seam between the two caps. It must come after
			// but_l is set.
			but_c = but_l;
			but_c.X += tile_size / 2;

			// The four-argument overload uses the tile_size grid: (192, 64, 32, 32). The centre is
			// shifted to x 208 the same way as but_c.
			mnu_hlight_l = GetTileClipArea(6, 2, 1, 1);
			mnu_hlight_r = GetTileClipArea(7, 2, 1, 1);
			mnu_hlight_c = mnu_hlight_l;
			mnu_hlight_c.X += tile_size / 2;
			// Width 2 on the half grid gives 32-by-16 clips: mnu_sep_l is (320, 224, 32, 16) and
			// mnu_sep_r is (352, 224, 32, 16). The centre starts half a tile into the left piece,
			// at x 336.
			mnu_sep_l = GetTileClipArea(20, 14, 2, 1, 16);
			mnu_sep_r = GetTileClipArea(22, 14, 2, 1, 16);
			mnu_sep_c = mnu_sep_l;
			mnu_sep_c.X += tile_size / 2;

			// Same layout one half row lower: slider_l is (320, 240, 32, 16), slider_r starts at x
			// 352 and slider_c at x 336.
			slider_l = GetTileClipArea(20, 15, 2, 1, 16);
			slider_r = GetTileClipArea(22, 15, 2, 1, 16);
			slider_c = slider_l;
			slider_c.X += tile_size / 2;
			slider_but = GetTileClipArea(19, 13, 1, 1, 16);

			//Huge selection boxes
			chk_selected = GetTileClipArea(13, 0, 1, 1, 16);
			chk_deselect = GetTileClipArea(12, 0, 1, 1, 16);

			// One half cell wide, two tall: (240, 32, 16, 32).
			cbo_updown_arrows = GetTileClipArea(15, 2, 1, 2, 16);

			//Huge selection boxes
			op_deselect = GetTileClipArea(12, 1, 1, 1, 16);
			op_selected = GetTileClipArea(13, 1, 1, 1, 16);

			// tile_size is passed explicitly, giving (128, 96, 32, 32). txt_c then starts at x
			// 144.
			txt_l = GetTileClipArea(4, 3, 1, 1, tile_size);
			txt_r = GetTileClipArea(5, 3, 1, 1, tile_size);
			txt_c = txt_l;
			txt_c.X += tile_size / 2;
			// (128, 64, 16, 16) is narrowed to (128, 64, 2, 16).
			txt_carrot = GetTileClipArea(8, 4, 1, 1, 16);
			txt_carrot.Width = 2;

			debug_fill = GetTileClipArea(8, 7, 1, 1);

			fill_white = GetTileClipArea(5, 2, 1, 1);

			//Scroll bar
			scroll_bup = GetTileClipArea(13, 2, 1, 1, 16);
			scroll_bdown = GetTileClipArea(13, 3, 1, 1, 16);
			// The fill and bar clips are two half cells tall: (192, 32, 16, 32) and (224, 32, 16,
			// 32).
			scroll_fill = GetTileClipArea(12, 2, 1, 2, 16);
			scroll_bar = GetTileClipArea(14, 2, 1, 2, 16);

			// nums_up is (224, 0, 32, 16). nums_down sits directly below it at y 16.
			nums_up = GetTileClipArea(14, 0, 2, 1, 16);
			nums_down = GetTileClipArea(14, 1, 2, 1, 16);

			// Cursors use the tile_size grid in column 8: x 256 at y 0, 32 and 64.
			cursor_default = GetTileClipArea(8, 0, 1, 1);
			cursor_wait = GetTileClipArea(8, 1, 1, 1);
			cursor_dragdrop = GetTileClipArea(8, 2, 1, 1);

			transp_checker = GetTileClipArea(9, 7, 1, 1);
		}

		private void Calculate_Icons()
		{

			//Small icons
			ico_model = GetTileClipArea(18, 0, 1, 1, 16);
			ico_texture = GetTileClipArea(18, 1, 1, 1, 16);
			ico_material = GetTileClipArea(26, 6, 1, 1, 16);

			ico_text = GetTileClipArea(26, 5, 1, 1, 16);
			ico_rotate = GetTileClipArea(18, 2, 1, 1, 16);
			ico_move = GetTileClipArea(18, 3, 1, 1, 16);
			ico_settings = GetTileClipArea(18, 4, 1, 1, 16);
			ico_debug = GetTileClipArea(18, 5, 1, 1, 16);
			ico_scale = GetTileClipArea(18, 6, 1, 1, 16);

			ico_folder_close = GetTileClipArea(18, 7, 1, 1, 16);
			ico_folder_open = GetTileClipArea(18, 8, 1, 1, 16);
			ico_animation = GetTileClipArea(18, 9, 1, 1, 16);
			ico_audio = GetTileClipArea(26, 1, 1, 1, 16);
			ico_inventory = GetTileClipArea(18, 10, 1, 1, 16);
			ico_delete = GetTileClipArea(18, 11, 1, 1, 16);
			ico_group = GetTileClipArea(26, 2, 1, 1, 16);
			ico_friend = GetTileClipArea(19, 0, 1, 1, 16);
			ico_friend_add = GetTileClipArea(19, 1, 1, 1, 16);
			ico_friend_remove = GetTileClipArea(19, 2, 1, 1, 16);
			ico_mail = GetTileClipArea(19, 3, 1, 1, 16);
			ico_economy = GetTileClipArea(19, 4, 1, 1, 16);

			ico_clock = GetTileClipArea(19, 5, 1, 1, 16);
			ico_eye = GetTileClipArea(19, 6, 1, 1, 16);
			ico_cloth_head = GetTileClipArea(19, 7, 1, 1, 16);
			ico_cloth_upper = GetTileClipArea(19, 8, 1, 1, 16);
			ico_cloth_lower = GetTileClipArea(19, 9, 1, 1, 16);
			ico_skin = GetTileClipArea(19, 10, 1, 1, 16);
			ico_landmark = GetTileClipArea(18, 12, 1, 1, 16);
			ico_bone = GetTileClipArea(19, 11, 1, 1, 16);
			ico_screenshot = GetTileClipArea(19, 12, 1, 1, 16);
			ico_globe = GetTileClipArea(18, 13, 1, 1, 16);
			ico_profile = GetTileClipArea(26, 0, 1, 1, 16);

			ico_invert = GetTileClipArea(26, 3, 1, 1, 16);
			ico_split = GetTileClipArea(26, 4, 1, 1, 16);

			//Large icons
			ico_lrg_model = GetTileClipArea(8, 3, 1, 1, tile_size);
			ico_lrg_texture = GetTileClipArea(8, 5, 1, 1, tile_size);
			ico_lrg_material = GetTileClipArea(12, 3, 1, 1, tile_size);
			ico_lrg_text = GetTileClipArea(12, 2, 1, 1, tile_size);
			ico_lrg_global = GetTileClipArea(8, 4, 1, 1, tile_size);
			ico_lrg_modifiers = GetTileClipArea(11, 5, 1, 1, tile_size);
			ico_lrg_debug = GetTileClipArea(10, 0, 1, 1, tile_size);
			ico_lrg_animation = GetTileClipArea(10, 1, 1, 1, tile_size);
			ico_lrg_economy = GetTileClipArea(10, 2, 1, 1, tile_size);
			ico_lrg_group = GetTileClipArea(12, 1, 1, 1, tile_size);
			ico_lrg_profile = GetTileClipArea(12, 0, 1, 1, tile_size);
			ico_lrg_friend = GetTileClipArea(10, 3, 1, 1, tile_size);
			ico_lrg_friend_off = GetTileClipArea(10, 4, 1, 1, tile_size);
			ico_lrg_friend_on = GetTileClipArea(10, 5, 1, 1, tile_size);
			ico_lrg_eye = GetTileClipArea(11, 0, 1, 1, tile_size);
			ico_lrg_cloth_head = GetTileClipArea(11, 1, 1, 1, tile_size);
			ico_lrg_cloth_upper = GetTileClipArea(10, 6, 1, 1, tile_size);
			ico_lrg_cloth_lower = GetTileClipArea(11, 6, 1, 1, tile_size);
			ico_lrg_skin = GetTileClipArea(11, 2, 1, 1, tile_size);
			ico_lrg_landmark = GetTileClipArea(11, 4, 1, 1, tile_size);
			ico_lrg_treeview = GetTileClipArea(11, 3, 1, 1, tile_size);
		}

		public Rectangle GetTileClipArea(int Col, int Row, int Width, int Height)
		{
			// Measures in tile_size units, read at call time.
			return GetTileClipArea(Col, Row, Width, Height, tile_size);
		}
		
		public static Rectangle GetTileClipArea(int Col, int Row, int Width, int Height, int UnitSize)
		{
			// Scales column, row, width and height by the same unit: (14, 0, 2, 1, 16) gives (224,
			// 0, 32, 16). Values outside the texture are returned unchanged.
			return new Rectangle(UnitSize * Col, UnitSize * Row, UnitSize * Width, UnitSize * Height);
		}

	}
}
