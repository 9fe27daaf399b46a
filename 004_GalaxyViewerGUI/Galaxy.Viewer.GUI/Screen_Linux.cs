using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI
{
	public class Screen_Linux : SysScreenBase
	{
		private const string SDL = "libSDL2-2.0.so.0";

		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SDL_GL_GetCurrentWindow();
		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern int SDL_GetDisplayBounds(int displayIndex, out Rectangle rect);
		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SDL_SetWindowPosition(IntPtr window, int x, int y);
		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SDL_MinimizeWindow(IntPtr window);
		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SDL_MaximizeWindow(IntPtr window);
		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SDL_RestoreWindow(IntPtr window);

		public Screen_Linux(int screenWidth, int screenHeight, int taskBarHeight, int taskBarWidth) : base(screenWidth, screenHeight, taskBarHeight, taskBarWidth)
		{
		}

		//The window MonoGame draws to holds the GL context of the loop thread
		protected override IntPtr GetWindow()
		{
			return SDL_GL_GetCurrentWindow();
		}

		protected override Rectangle GetDesktopBounds()
		{
			Rectangle bounds;
			SDL_GetDisplayBounds(0, out bounds);
			return bounds;
		}

		protected override void MoveWindow(IntPtr window, int x, int y)
		{
			SDL_SetWindowPosition(window, x, y);
		}

		protected override void ChangeWindowState(IntPtr window, Enum_WindowState state)
		{
			switch (state)
			{
				case Enum_WindowState.Minimized: SDL_MinimizeWindow(window); break;
				case Enum_WindowState.Maximized: SDL_MaximizeWindow(window); break;
				default: SDL_RestoreWindow(window); break;
			}
		}
	}
}
