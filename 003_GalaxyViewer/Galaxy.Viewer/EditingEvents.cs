/*
 * Selects which targets, the screen, the world or all, receive a loop event.
 */
using Galaxy.Viewer.Input;

namespace Galaxy.Viewer
{
	internal enum Enum_LoopEventTarget
	{
		All,
		Screen,
		World
	}
}
