using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using System;

namespace Galaxy.Viewer.Cameras
{
    //==================================================================Camera Object
    internal class Camera_Build : CameraBase
    {
        //==============================Constructor
        internal Camera_Build()
        {
        }

        //==============================Methods
        //==========
        //==========
        internal override bool SetAvatarPosition(Matrix BaseRot, DVector3 positionS, double altitude)
        {
            // The build camera never follows the avatar. Its placement comes only from
            // SetTargetProfile.
            return false;   //only active when set to third person
        }

        //==========
        //==========
        internal override bool SetTargetProfile(CameraProfile settings)
        {
            // Kept by reference, so UpdateUserOffset writes into the caller's profile. Until this
            // has run once, CurrentProfile is null and UpdateUserOffset throws.
            CurrentProfile = settings;
            CameraUp = settings.BaseRotation.Up;
            CalculatePosition();

            return ActiveCamera;
        }

        //==========Pitch Controls
        //==========
        internal override bool UpdatePitch(float delta)
        {
            return false;   //this method has no meaning for the build camera so always return false
        }

        //==========User Controls
        //==========
        internal override bool UpdateUserOffset(float rotation, float pitch, float zoom, Vector3 offset)
        {
            CurrentProfile.RotateDegrees = rotation;
            CurrentProfile.TiltDegrees = pitch;
            CurrentProfile.ZoomFactor = zoom;
            CurrentProfile.Offset = offset;
            CalculatePosition();

            return ActiveCamera;
        }

        //==========Calculator
        //==========
        private void CalculatePosition()
        {
            // Unlike the avatar camera, no 180 degree offset is added, so equal rotation values
            // place the two cameras on opposite sides.
            float yaw = MathHelper.ToRadians(CurrentProfile.RotateDegrees);
            // The same 1..179 tilt clamp keeps the orbit off the up axis.
            float pitch = MathHelper.ToRadians(90 + MathHelper.Clamp(CurrentProfile.TiltDegrees, 1, 179));

            //set the look direction unit vector from viewer to target
            PositionS = Vector3.Transform(Vector3.Backward, Matrix.CreateFromYawPitchRoll(yaw, pitch, 0) * CurrentProfile.BaseRotation);

            //set the camera target position including the camera rotated offset
            DVector3 targetPos = CurrentProfile.LookAtTargetPos + DVector3.Transform(CurrentProfile.Offset, CurrentProfile.BaseRotation);

            //scale the look direction vector by the bounding box diagonal + zoom factor
            PositionS *= CurrentProfile.BBDiagonal * (0.1f + CurrentProfile.ZoomFactor);

            //add the target position to the scaled vector to get the actual camera position
            PositionS += targetPos;
            // Points from the camera back to the offset target, the reverse of the scaled orbit
            // direction.
            LookDirection = DVector3.Normalize(targetPos - PositionS);
        }
    }
}
