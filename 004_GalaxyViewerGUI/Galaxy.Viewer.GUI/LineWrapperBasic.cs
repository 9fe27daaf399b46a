using System.Collections.Generic;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// Breaks a control's text only where the text itself has line breaks.
	/// </summary>
	public class LineWrapperBasic : ILineWrapper
	{
		public bool DoLineReWrap { get; set; }

		public LineWrapperBasic()
		{
			DoLineReWrap = true;
		}

		public WrapLine[] WrapLines(IUIControl parent)
		{
			List<WrapLine> lines = new List<WrapLine>();
			string text = parent.cText ?? string.Empty;
			int start = 0;

			for (int end = text.IndexOf('\n'); end >= 0; end = text.IndexOf('\n', start))
			{
				AddParagraph(lines, parent, text, start, end > start && text[end - 1] == '\r' ? end - 1 : end);
				start = end + 1;
			}
			AddParagraph(lines, parent, text, start, text.Length);

			DoLineReWrap = false;
			return lines.ToArray();
		}

		/// <summary>
		/// Adds the lines of the paragraph text[start..end): here the paragraph as one line
		/// </summary>
		protected virtual void AddParagraph(List<WrapLine> lines, IUIControl parent, string text, int start, int end)
		{
			lines.Add(new WrapLine { Text = text.Substring(start, end - start), StartIndex = start });
		}
	}
}
