using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using System;

namespace Galaxy.Viewer.Cameras
{
    //==================================================================Camera Object
    internal class Camera_Avatar : CameraBase
    {
        //==============================Properties
        internal override float AvatarEyeLevel
        {
            get => base.AvatarEyeLevel;
            set
            {
                base.AvatarEyeLevel = value;
                // Writes through CurrentProfile, so the profile must be set before this setter
                // runs or it throws. The constructor sets it.
                CurrentProfile.BBDiagonal = value;  //for avatar we need to set the diagonal to the AEL
            }
        }

        //==============================Local Constructor
        internal Camera_Avatar(CameraProfile avatarProfile)
        {
            // Kept by reference, so later updates write into the caller's profile object.
            CurrentProfile = avatarProfile;
        }

        //==============================Methods
        //==========
        //==========
        internal override bool SetTargetProfile(CameraProfile settings)
        {
            //this method has no meaning for the avatar camera as there is never a new target to set
            //the profile is set during construction
            return false;
        }

        //==========
        //==========
        internal override bool SetAvatarPosition(Matrix baseRotation, DVector3 positionS, double altitude)
        {
            CameraUp = baseRotation.Up;

            //set the target position in case it has changed
            CurrentProfile.LookAtTargetPos = positionS + DVector3.Transform(new DVector3(0, AvatarEyeLevel, 0), baseRotation);
            CurrentProfile.BaseRotation = baseRotation;
            CalculatePosition();

            // The position is recalculated even when inactive, so it is already current when the
            // camera is switched on.
            return ActiveCamera;
        }

        //==========Pitch Controls
        //==========
        internal override bool UpdatePitch(float delta)
        {
            return false;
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
            // The extra 180 degrees means equal rotation values put this camera and the build
            // camera on opposite sides of their targets.
            float yaw = MathHelper.ToRadians(180f + CurrentProfile.RotateDegrees);
            // Tilt 1..179 gives pitch 91..269 degrees. The clamp keeps the offset off the up axis,
            // where the look direction would run parallel to CameraUp.
            float pitch = MathHelper.ToRadians(90 + MathHelper.Clamp(CurrentProfile.TiltDegrees, 1, 179));

            //set the look direction unit vector from viewer to target
            PositionS = Vector3.Transform(Vector3.Backward, Matrix.CreateFromYawPitchRoll(yaw, pitch, 0) * CurrentProfile.BaseRotation);

            //set the camera target position including the camera rotated offset
            DVector3 targetPos = CurrentProfile.LookAtTargetPos + DVector3.Transform(CurrentProfile.Offset, CurrentProfile.BaseRotation);

            //scale the look direction vector by the bounding box diagonal + zoom factor
            PositionS *= CurrentProfile.BBDiagonal * (0.1f + CurrentProfile.ZoomFactor);

            //add the target position to the scaled vector to get the actual camera position
            PositionS += targetPos;
            LookDirection = DVector3.Normalize(targetPos - PositionS);
        }
    }
}
