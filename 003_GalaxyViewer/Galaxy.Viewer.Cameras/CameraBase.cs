using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Cameras
{
    //==================================================================Camera Base Class
    internal abstract class CameraBase
    {
        /// <summary>
        /// Double-precision world position. Every subclass overwrites it, either with the avatar
        /// eye point or with the orbit position around a target.
        /// </summary>
        internal DVector3 PositionS { get; set; }
        internal Vector3 LookDirection;
        internal Vector3 CameraUp;
        /// <summary>
        /// Stays identity except in the first person camera, which rebuilds it from its pitch.
        /// </summary>
        internal Matrix MatrixPitch { get; set; }

        internal CameraBase()
        {
            //------------Positions
            PositionS = DVector3.Zero;
            LookDirection = Vector3.Zero;

            //------------Rotation
            CameraUp = Vector3.Up;
            MatrixPitch = Matrix.Identity;
        }

        //==========Control & Input ==========
        //==========
        internal abstract bool SetAvatarPosition(Matrix baseRotation, DVector3 positionS, double altitude);
        /// <summary>
        /// Each of these returns true only when the caller should refresh the view. The subclasses
        /// return ActiveCamera or a constant false.
        /// </summary>
        internal abstract bool SetTargetProfile(CameraProfile settings);
        internal abstract bool UpdatePitch(float delta);
        internal abstract bool UpdateUserOffset(float rotation, float pitch, float zoom, Vector3 offset);
        internal virtual float AvatarEyeLevel { get; set; }
        internal virtual bool ActiveCamera { get; set; }
        internal virtual CameraProfile CurrentProfile { get; set; }
    }

    //==================================================================Camera Profile
    internal class CameraProfile
    {
        internal float RotateDegrees;           //rotate x degrees
        internal float TiltDegrees;             //tilt x degrees
        /// <summary>
        /// Camera distance is BBDiagonal * (0.1 + ZoomFactor), so a zoom of zero still leaves a
        /// tenth of the diagonal.
        /// </summary>
        internal float ZoomFactor;              //distance to camera multiplier - only if mod key pressed
        internal Vector3 Offset;                //focus point offset to centre of target bounding box
        internal float BBDiagonal;              //bounding box diagonal - determines base distance from target
        internal Matrix BaseRotation;           //class rotation matrix
        internal DVector3 LookAtTargetPos;      //position of target object centre
    }
}
