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
				if (end > start && text[end - 1] == '\r') { lines.Add(new WrapLine { Text = text.Substring(start, end - 1 - start), StartIndex = start }); }
				else { lines.Add(new WrapLine { Text = text.Substring(start, end - start), StartIndex = start }); }
				start = end + 1;
			}
			lines.Add(new WrapLine { Text = text.Substring(start), StartIndex = start });

			DoLineReWrap = false;
			return lines.ToArray();
		}
	}
}
