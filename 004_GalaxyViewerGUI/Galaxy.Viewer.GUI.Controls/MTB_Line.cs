namespace Galaxy.Viewer.GUI.Controls
{
	/// <summary>
	/// One line of a GUI_TextMulti: a header label (the sender) and the wrapped body label.
	/// </summary>
	public class MTB_Line
	{
		/// <summary>
		/// Both labels start null; nothing in this class creates them.
		/// </summary>
		public GUI_Label Lable_Header;
		public GUI_Label Lable_Body;
		public int LineHeight { get; set; }
	}
}
