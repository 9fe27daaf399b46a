/*
 * State of one particle: position, direction, RGBA colour and remaining time to live.
 */
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Particles
{
	internal struct Particle
	{
		internal DVector3 Position;
		internal DVector3 Direction;
		internal Vector4 Colour;
		internal float TTL;
	}
}
