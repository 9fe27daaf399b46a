using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Cameras
{
    //==================================================================Camera Object
    internal class Camera_FirstPerson : CameraBase
    {
        private double Altitude;
        private float CameraPitch;
        /// <summary>
        /// Above this altitude the pitch is left unclamped, so the view can turn over freely.
        /// </summary>
        private readonly double Pitch_LockAltitude;
        private readonly float Pitch_Min;
        private readonly float Pitch_Max;

        internal override bool ActiveCamera
        {
            get => base.ActiveCamera;
            set
            {
                base.ActiveCamera = value;
                if (value)
                {   //when the camera is set to active we need to reset the pitch values to the defaults
                    // Each activation levels the view, discarding any pitch left over from the
                    // last time the camera was active.
                    CameraPitch = 0f;
                    MatrixPitch = Matrix.CreateFromAxisAngle(Vector3.UnitX, CameraPitch);
                }
            }
        }

        //==============================Constructor
        internal Camera_FirstPerson()
        {
            Pitch_LockAltitude = 7.371e6;
            CameraPitch = 0f;
            // Limits are in radians as CreateFromAxisAngle expects, roughly ±57 degrees.
            Pitch_Min = -1f;
            Pitch_Max = 1f;

            //------------Rotation
            MatrixPitch = Matrix.Identity;
        }

        //==============================Methods
        //==========
        //==========
        internal override bool SetAvatarPosition(Matrix baseRotation, DVector3 positionS, double altitude)
        {
            CameraUp = baseRotation.Up;
            // Used only by the clamp check in UpdatePitch. It is zero until this first runs, so
            // the limits apply from the start.
            Altitude = altitude;
            // The eye offset follows the avatar's rotated up axis, so it holds at any avatar
            // orientation.
            PositionS = positionS + (CameraUp * AvatarEyeLevel); //for first person camera, set position vector to avatar position plus average eye height
            // Pitch is not folded in here. It is kept separately in MatrixPitch.
            LookDirection = baseRotation.Backward; //for first person camera, look direction is always forward out of the avatar regardless of rotation

            return ActiveCamera;    //always update if active
        }

        //==========
        //==========
        internal override bool SetTargetProfile(CameraProfile settings)
        {
            //this method has no meaning for the first person camera as there is no target object
            return false;
        }

        //==========
        //==========
        internal override bool UpdatePitch(float delta)
        {
            if (ActiveCamera)
            {
                // Delta is subtracted, so positive input lowers CameraPitch. Above the lock
                // altitude it can grow past ±1 without bound.
                CameraPitch -= delta;
                if (Altitude < Pitch_LockAltitude)
                {   //only enforce limits if we are below the pitch lock altitude
                    if (CameraPitch < Pitch_Min)
                    {
                        CameraPitch = Pitch_Min;
                    }
                    else if (CameraPitch > Pitch_Max)
                    {
                        CameraPitch = Pitch_Max;
                    }
                }
                MatrixPitch = Matrix.CreateFromAxisAngle(Vector3.UnitX, CameraPitch);
                return true;    //only update matrix if active
            }
            return false;
        }

        //==========
        //==========
        internal override bool UpdateUserOffset(float rotation, float pitch, float zoom, Vector3 offset)
        {
            return false;   //this camera doesn't use user offsets (pitch changed by camera rotation - above)
        }
    }
}
