namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// Adds nothing to SysScreenBase; all four sizes pass straight through.
	/// </summary>
	public class Screen_MacOSX : SysScreenBase
	{
		public Screen_MacOSX(int screenWidth, int screenHeight, int taskBarHeight, int taskBarWidth) : base(screenWidth, screenHeight, taskBarHeight, taskBarWidth)
		{
		}
	}
}
