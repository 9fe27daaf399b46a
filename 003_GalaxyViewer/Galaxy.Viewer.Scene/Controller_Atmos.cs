/*
 * Holds fixed scene lighting. Ambient is white at half intensity, (0.5, 0.5, 0.5, 0.5), and
 * diffuse is white at 0.2; both are computed once in the constructor. The diffuse direction (1, 1,
 * 0) is normalised to about (0.707, 0.707, 0) and is the only value that can be changed
 * afterwards.
 */
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Scene
{
	internal class Controller_Atmos
	{

		private Vector4 Light_AmbientColour;
		private float Light_AmbientIntensity;
		internal Vector4 Light_AmbientAbs { get; }

		private Vector4 Light_DiffuseColour;
		private float Light_DiffuseIntensity;
		internal Vector4 Light_DiffuseAbs { get; }
		internal Vector3 Light_DiffuseDirection;

		internal Controller_Atmos()
		{
			Light_AmbientColour = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
			Light_AmbientIntensity = 0.5f;
			Light_DiffuseColour = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
			Light_DiffuseIntensity = 0.2f;

			Light_AmbientAbs = Light_AmbientColour * Light_AmbientIntensity;
			Light_DiffuseAbs = Light_DiffuseColour * Light_DiffuseIntensity;

			Light_DiffuseDirection = new Vector3(1.0f, 1.0f, 0.0f);
			Light_DiffuseDirection.Normalize();
		}
	}
}
