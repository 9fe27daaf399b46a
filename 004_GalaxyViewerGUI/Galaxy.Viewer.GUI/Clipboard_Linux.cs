using System;
using System.Runtime.InteropServices;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// The system clipboard, through the SDL2 library that MonoGame loads.
	/// </summary>
	public class Clipboard_Linux : IClipboard
	{
		private const string SDL = "libSDL2-2.0.so.0";

		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern int SDL_SetClipboardText([MarshalAs(UnmanagedType.LPUTF8Str)] string text);
		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SDL_GetClipboardText();
		[DllImport(SDL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SDL_free(IntPtr memory);

		public void SetText(string text)
		{
			SDL_SetClipboardText(text ?? string.Empty);
		}

		public string GetText()
		{
			IntPtr text = SDL_GetClipboardText();
			string result = Marshal.PtrToStringUTF8(text) ?? string.Empty;
			SDL_free(text);
			return result;
		}
	}
}
