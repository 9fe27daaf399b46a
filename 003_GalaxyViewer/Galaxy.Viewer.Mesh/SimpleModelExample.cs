using Galaxy.Common.Utils;
using Galaxy.Viewer.Cameras;

namespace Galaxy.Viewer.Mesh
{
	internal class SimpleModelExample
	{
		internal BaseModel CubeModel;

		internal SimpleModelExample()
		{ }

		// Made it a pain to move the position of the model so, its currently here for testing.
		internal void Draw(CameraData camera, DVector3 worldPosition)
		{
			// the check has to be here, otherwise we have H0 state for our buffers
			if (CubeModel != null && CubeModel.GeometryLoaded == true)
			{
				// The position is set again on every frame, so the argument given here replaces
				// whatever SetPosition stored.
				CubeModel.WorldPositionS = worldPosition;
				CubeModel.Draw_Model(camera);
			}
		}

		/// <summary>
		/// Each call builds a new cube model and drops the old one. Draw skips it until its
		/// geometry has loaded.
		/// </summary>
		internal void SetPosition(DVector3 worldPosition)
		{
			CubeModel = new BaseModel(Manager.Assets.GetDefaultID.msh_cube);
			CubeModel.WorldPositionS = worldPosition;
		}
	}
}
