/*
 * Windows clipboard type; it adds nothing to the SysClipboardBase it inherits.
 */
namespace Galaxy.Viewer.GUI
{
	public class Clipboard_Win : SysClipboardBase
	{
	}
}
