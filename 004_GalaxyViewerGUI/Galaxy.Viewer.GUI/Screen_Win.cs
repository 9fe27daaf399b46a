namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// Adds nothing to SysScreenBase; all four sizes pass straight through.
	/// </summary>
	public class Screen_Win : SysScreenBase
	{
		public Screen_Win(int screenWidth, int screenHeight, int taskBarHeight, int taskBarWidth) : base(screenWidth, screenHeight, taskBarHeight, taskBarWidth)
		{
		}
	}
}
