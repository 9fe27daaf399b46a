/*
 * Records one remote avatar sample: a position, a single rotation value and a timestamp, all set
 * together by the constructor.
 */
using System.Numerics;

using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Avatar
{
	internal struct RemoteAvatarState
	{
		internal DVector3								PositionS;
		internal float									Rotation;
		internal long									TimeStamp;

		internal RemoteAvatarState(DVector3 position, float rotation, long timeStamp)
		{
			PositionS = position;
			Rotation = rotation;
			TimeStamp = timeStamp;
		}
	}
}
