/*
 * Screen members for showing an error message and reaching the main progress bar.
 */
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.GUI
{
	internal interface IScreen
	{
		void ShowErrorMessage(string message);

		GUI_ProgressBar MainProgress
		{ get; }
	}
}
