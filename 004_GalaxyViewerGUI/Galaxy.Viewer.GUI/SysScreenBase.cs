using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// Places and minimises the viewer's window on the desktop, through the SDL2 library that MonoGame loads.
	/// The window MonoGame draws to holds the GL context of the loop thread.
	/// </summary>
	public abstract class SysScreenBase
	{
		protected readonly int ScreenWidth;
		protected readonly int ScreenHeight;
		protected readonly int TaskBarHeight;
		protected readonly int TaskBarWidth;

		protected SysScreenBase(int screenWidth, int screenHeight, int taskBarHeight, int taskBarWidth)
		{
			ScreenWidth = screenWidth;
			ScreenHeight = screenHeight;
			TaskBarHeight = taskBarHeight;
			TaskBarWidth = taskBarWidth;
		}

		/// <summary>
		/// Moves the window to x, y of the main display, keeping it clear of the task bars (left and bottom).
		/// </summary>
		public void SetStartPosition(int x, int y)
		{
			Rectangle desktop;
			SDL2.SDL_GetDisplayBounds(0, out desktop);

			x = Math.Max(TaskBarWidth, Math.Min(x, desktop.Width - ScreenWidth));
			y = Math.Max(0, Math.Min(y, desktop.Height - TaskBarHeight - ScreenHeight));
			SDL2.SDL_SetWindowPosition(SDL2.SDL_GL_GetCurrentWindow(), desktop.X + x, desktop.Y + y);
		}

		public void SetWindowState(Enum_WindowState state)
		{
			IntPtr window = SDL2.SDL_GL_GetCurrentWindow();
			switch (state)
			{
				case Enum_WindowState.Minimized: SDL2.SDL_MinimizeWindow(window); break;
				case Enum_WindowState.Maximized: SDL2.SDL_MaximizeWindow(window); break;
				default: SDL2.SDL_RestoreWindow(window); break;
			}
		}
	}
}
