using System;
using System.Runtime.InteropServices;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// The system clipboard, through the SDL2 library that MonoGame loads.
	/// </summary>
	public abstract class SysClipboardBase : IClipboard
	{
		public void SetText(string text)
		{
			SDL2.SDL_SetClipboardText(text ?? string.Empty);
		}

		public string GetText()
		{
			IntPtr text = SDL2.SDL_GetClipboardText();
			string result = Marshal.PtrToStringUTF8(text) ?? string.Empty;
			SDL2.SDL_free(text);
			return result;
		}
	}
}
