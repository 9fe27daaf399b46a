using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// Places and minimises the viewer's window on the desktop. Each system's class reaches its window
	/// through the SDL2 library that MonoGame loads there.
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
			IntPtr window = GetWindow();
			Rectangle desktop = GetDesktopBounds();

			x = Math.Max(TaskBarWidth, Math.Min(x, desktop.Width - ScreenWidth));
			y = Math.Max(0, Math.Min(y, desktop.Height - TaskBarHeight - ScreenHeight));
			MoveWindow(window, desktop.X + x, desktop.Y + y);
		}

		public void SetWindowState(Enum_WindowState state)
		{
			ChangeWindowState(GetWindow(), state);
		}

		protected abstract IntPtr GetWindow();
		protected abstract Rectangle GetDesktopBounds();
		protected abstract void MoveWindow(IntPtr window, int x, int y);
		protected abstract void ChangeWindowState(IntPtr window, Enum_WindowState state);
	}
}
