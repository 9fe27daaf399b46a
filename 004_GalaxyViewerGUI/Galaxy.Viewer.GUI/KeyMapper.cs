using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// Gives the characters of the shifted keys that differ between keyboard layouts (US by default, UK for en-GB).
	/// </summary>
	public class KeyMapper
	{
		private readonly Dictionary<Keys, string> ShiftedNumbers;
		private readonly Dictionary<Keys, string> ShiftedSymbols;

		public KeyMapper(string cultureName)
		{
			if (string.Equals(cultureName, "en-GB", StringComparison.OrdinalIgnoreCase))
			{
				ShiftedNumbers = new Dictionary<Keys, string> { { Keys.D2, "\"" }, { Keys.D3, "\u00A3" } };
				ShiftedSymbols = new Dictionary<Keys, string> { { Keys.OemQuotes, "@" }, { Keys.OemTilde, "\u00AC" }, { Keys.OemBackslash, "\u00AC" } };
			}
			else
			{
				ShiftedNumbers = new Dictionary<Keys, string> { { Keys.D2, "@" }, { Keys.D3, "#" } };
				ShiftedSymbols = new Dictionary<Keys, string> { { Keys.OemQuotes, "\"" }, { Keys.OemTilde, "~" }, { Keys.OemBackslash, "~" } };
			}
		}

		/// <summary>
		/// The character of the key pressed with shift; symbolKey tells a punctuation key from a number key.
		/// </summary>
		public string KeyMappedKey(Keys key, bool symbolKey)
		{
			string mapped;
			return (symbolKey ? ShiftedSymbols : ShiftedNumbers).TryGetValue(key, out mapped) ? mapped : string.Empty;
		}
	}
}
