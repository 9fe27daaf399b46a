/*
 * Camera world position with the view and projection matrices used for drawing.
 */
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Cameras
{
	internal struct CameraData
	{
		internal DVector3 PositionS;
		internal Matrix View;
		internal Matrix Projection;
	}
}
