using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI
{
	public struct WrapLine
	{
		// The text shown on this line
		public string Text;

		// Where the line is drawn (absolute, set by the control)
		public Vector2 Offset;

		// Index of the first character of this line in the control's whole text
		public int StartIndex;
	}
}
