/*
 * Declares the SDL2 functions for window placement, window state and the clipboard, and maps the
 * import name "SDL2" to the file each operating system ships. The static constructor installs that
 * resolver for this whole assembly, and it runs before the first call into any of these functions,
 * so every import here goes through it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// The SDL2 calls the screen and clipboard classes make, into the SDL2 library MonoGame loads on each system.
	/// </summary>
	internal static class SDL2
	{
		private const string Library = "SDL2";

		static SDL2()
		{
			NativeLibrary.SetDllImportResolver(typeof(SDL2).Assembly, Resolve);
		}

		private static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? searchPath)
		{
			// Returning zero tells the runtime to use its own search, so imports of other
			// libraries are left alone.
			if (name != Library) return IntPtr.Zero;
			// Any system that is neither Windows nor macOS gets the Linux file name.
			string file = OperatingSystem.IsWindows() ? "SDL2.dll" : OperatingSystem.IsMacOS() ? "libSDL2-2.0.0.dylib" : "libSDL2-2.0.so.0";
			// This overload throws when the file cannot be loaded, rather than returning zero.
			return NativeLibrary.Load(file, assembly, searchPath);
		}

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr SDL_GL_GetCurrentWindow();
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int SDL_GetDisplayBounds(int displayIndex, out Rectangle rect);
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void SDL_SetWindowPosition(IntPtr window, int x, int y);
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void SDL_MinimizeWindow(IntPtr window);
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void SDL_MaximizeWindow(IntPtr window);
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void SDL_RestoreWindow(IntPtr window);
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int SDL_SetClipboardText([MarshalAs(UnmanagedType.LPUTF8Str)] string text);
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr SDL_GetClipboardText();
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void SDL_free(IntPtr memory);
	}
}
