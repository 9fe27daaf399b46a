/*
 * Static state shared by every window and control: theme, event manager, clipboard, key map,
 * sprite batches, render and blend states, screen size, modifier keys, and the drag-and-drop state
 * that UIControl.InputTest_Click writes on a press and reads on a release.
 */
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI.Theme;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI
{
	public static class UIGlobals
	{
		public static UIEventManager EventManager;	//This class is here to make cross window referencing easier.
		public static IClipboard Clipboard;
		public static SysScreenBase Screen;
		public static KeyMapper KeyMap;
		public static GUI_Theme UITheme;

		public static SpriteBatch SpriteBatchAlpha;
		public static SpriteBatch SpriteBatchText;

		public static int ScreenWidth;
		public static int ScreenHeight;
		public static int ScreenHalfWidth;
		public static int ScreenHalfHeight;
		public static int scr_y_max;
		public static int scr_y_min;

		public static bool HoverTaken;
		public static bool DragOrResize;

		public static SamplerState Sampler_Point;
		public static bool KeyShift;
		public static bool KeyCtrl;
		public static bool KeyCapsLock;
		public static bool KeyJump = false;	//Used to force text cursor to the end.

		public static RasterizerState Rasterizer_Wire;
		public static RasterizerState Rasterizer_RevserseCull;
		public static RasterizerState Rasterizer_Standard;
		public static RasterizerState Rasterizer_Overlay;
		public static RasterizerState Rasterizer_WireOverlay;
		public static DepthStencilState DepthState_SelTri;

		public static RasterizerState Rasterizer_Current;
		public static BlendState Blend_Alpha;
		public static BlendState Blend_Text;

		/// <summary>
		/// Set together on a left press over a drag source; DDStart is later compared with the
		/// release location, and a drop needs more than 20 pixels between them.
		/// </summary>
		public static bool DDActive;
		public static IUIControl DDSource;
		public static Point DDStart;

		public static GraphicsDevice GFXDivice;

		/// <summary>
		/// Background sprites and text use separate batches with their own blend states; pass the
		/// same SkipText to SpriteBatch_End, since ending a batch that was never begun throws.
		/// </summary>
		public static void SpriteBatch_Begin(bool SkipText =  false)
		{
			SpriteBatchAlpha.Begin(SpriteSortMode.Deferred, Blend_Alpha, Sampler_Point, DepthStencilState.None, null);
			if (!SkipText) { SpriteBatchText.Begin(SpriteSortMode.Deferred, Blend_Text, Sampler_Point, DepthStencilState.None, null); }
		}
		public static void SpriteBatch_End(bool SkipText = false)
		{
			UIGlobals.SpriteBatchAlpha.End();
			if (!SkipText) { UIGlobals.SpriteBatchText.End(); }
		}
	}
}
