using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.TaskEvents
{
	/// <summary>
	/// Pairs a draw mode with a Delegate_DrawCommon callback, which receives CameraData by value.
	/// </summary>
	internal struct DrawGroupItem
	{
		#region Properties

		/// <summary>
		/// The drawing action to perform this GameFrame.
		/// </summary>
		internal Enum_DrawMode DrawMode;

		/// <summary>
		/// The method called to draw this group.
		/// </summary>
		internal Delegate_DrawCommon Event_DrawMethod;

		#endregion Properties
	}
}
