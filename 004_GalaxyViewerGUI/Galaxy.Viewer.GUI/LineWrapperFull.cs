using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// Word-wraps a control's text to the control's width; a word wider than the control is broken between its characters.
	/// </summary>
	public class LineWrapperFull : LineWrapperBasic
	{
		protected override void AddParagraph(List<WrapLine> lines, IUIControl parent, string text, int start, int end)
		{
			WrapParagraph(lines, text, start, end, parent.cFont.GetFont, parent.cWidth);
		}

		private static void WrapParagraph(List<WrapLine> lines, string text, int start, int end, SpriteFont font, int width)
		{
			int firstLine = lines.Count;
			int lineStart = start;
			int lineEnd = start; //end of the last word that fits on the current line

			while (lineEnd < end)
			{
				//The next word, with the spaces before it
				int wordEnd = lineEnd;
				while (wordEnd < end && text[wordEnd] == ' ') { wordEnd++; }
				while (wordEnd < end && text[wordEnd] != ' ') { wordEnd++; }

				if (Fits(font, text, lineStart, wordEnd, width))
				{
					lineEnd = wordEnd;
				}
				else if (lineEnd > lineStart)
				{
					//Break before the word, the spaces at the break are not shown
					AddLine(lines, text, lineStart, lineEnd);
					lineStart = lineEnd;
					while (lineStart < end && text[lineStart] == ' ') { lineStart++; }
					lineEnd = lineStart;
				}
				else
				{
					//A word wider than the control: as many characters as fit, at least one
					int cut = lineStart + 1;
					while (cut < wordEnd && Fits(font, text, lineStart, cut + 1, width)) { cut++; }
					AddLine(lines, text, lineStart, cut);
					lineStart = cut;
					lineEnd = cut;
				}
			}

			if (lineStart < end || lines.Count == firstLine)
			{
				AddLine(lines, text, lineStart, end);
			}
		}

		private static bool Fits(SpriteFont font, string text, int start, int end, int width)
		{
			return font.MeasureString(text.Substring(start, end - start)).X <= width;
		}

		private static void AddLine(List<WrapLine> lines, string text, int start, int end)
		{
			lines.Add(new WrapLine { Text = text.Substring(start, end - start), StartIndex = start });
		}
	}
}
