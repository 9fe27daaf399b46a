/*
 * Owns the three cameras and the view, projection and frustum that rendering reads. Only the
 * current camera drives the view. UpdateCamera eases the stored position and look direction toward
 * that camera's targets each frame and rebuilds the view whenever either moves. Selecting a model
 * switches to the build camera with a per-model profile, and leaving the last model returns to the
 * most recent avatar camera. Slider input from Form_Camera comes in through UpdateUserOffset, and
 * profile changes are pushed back to that form.
 */
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Galaxy.Viewer.Cameras
{
  internal class Manager_Cameras : ManagerBase
  {
    private readonly float FieldOfView;
    private readonly float LensZoom;
    private readonly float NearPlane;
    private readonly float FarPlane;

    private Enum_CameraMode _cameraMode;
    internal Enum_CameraMode CameraMode
    {
      get => _cameraMode;
      // Assignments are ignored while the build camera is active. Leaving build mode goes through
      // SetCameraModeDirect in ExitModelCamera.
      set
      {
        if (_cameraMode != Enum_CameraMode.BuildCamera)
          SetCameraModeDirect(value);
      }
    }
    private float _AvatarEyeLevel = 0f;

    internal float AvatarEyeLevel
    {
      get => _AvatarEyeLevel;
      // Pushes the new eye level to every camera, not just the current one.
      set
      {
        _AvatarEyeLevel = value;
        foreach (CameraBase camera in Cameras)
          camera.AvatarEyeLevel = _AvatarEyeLevel;
      }
    }

    private readonly CameraBase[] Cameras;
    private CameraBase CurrentCamera;

    private BoundingFrustum ViewFrustum { get; set; }
    private Plane[] FrustrumPlaneArray;

    /// <summary>
    /// Holds five planes, Near, Left, Right, Top and Bottom; the far plane is not included.
    /// </summary>
    internal ref Plane[] GetFrustrumPlanes => ref FrustrumPlaneArray;

    private CameraData CameraData;

    internal CameraData GetCameraData => CameraData;

    private Vector3 Transition_LookDirection;
    private const double Transition_Margin = 0.001;
    private const float Transition_Sharpness = 0.15f;

    // Indicates whether avatar should be rendered.
    internal bool RenderAvatar = false;
    // Recall first- or third- person avatar cameras.
    private Enum_CameraMode LastAvatarCamera;

    private Form_Camera CameraForm;

    private readonly Dictionary<Guid, CameraProfile> CameraPofiles;
    private readonly CameraProfile AvatarProfile;

    internal Manager_Cameras()
    {
      AvatarProfile = new();
      AvatarProfile.RotateDegrees = 180f;
      AvatarProfile.TiltDegrees = 100f;
      AvatarProfile.ZoomFactor = 1.5f;

      // The camera array is indexed by the mode enum cast to int, so each mode looks up its own
      // camera.
      Cameras = new CameraBase[3];
      Cameras[(int)Enum_CameraMode.FirstPerson] = new Camera_FirstPerson();
      Cameras[(int)Enum_CameraMode.AvatarChase] = new Camera_Avatar(AvatarProfile);
      Cameras[(int)Enum_CameraMode.BuildCamera] = new Camera_Build();

      FieldOfView = MathHelper.ToRadians(45);
      LensZoom = 1f;
      NearPlane = (float)Manager.Settings.Set_General.ClippingPlane_Near;
      FarPlane = (float)Manager.Settings.Set_General.ClippingPlane_Far;

      ViewFrustum = new(Matrix.Identity);
      CameraData = default;

      CameraPofiles = new();
      CameraMode = Enum_CameraMode.AvatarChase;
    }

    internal void SetCameraForm(Form_Camera uiFormCamera)
    {
      CameraForm = uiFormCamera;
      if (CameraMode == Enum_CameraMode.AvatarChase)
        CameraForm.ChangeDisplayTarget(AvatarProfile);
    }

    internal void CreateProjectionMatrix(float aspectRatio)
    {
      // The view is rebuilt here as well, because the frustum depends on both view and projection.
      CameraData.Projection = Matrix.CreatePerspectiveFieldOfView(FieldOfView / LensZoom, aspectRatio, NearPlane, FarPlane);
      CreateViewMatrix(CurrentCamera);
    }

    internal void CreateViewMatrix(CameraBase camera)
    {
      // The eye is at the origin, so the view holds only orientation: the eased look direction,
      // then the camera's pitch matrix. Position is kept apart in CameraData.PositionS.
      CameraData.View = Matrix.CreateLookAt(Vector3.Zero, Transition_LookDirection, camera.CameraUp) * camera.MatrixPitch;
      ViewFrustum.Matrix = CameraData.View * CameraData.Projection;
      FrustrumPlaneArray = new Plane[] { ViewFrustum.Near, ViewFrustum.Left, ViewFrustum.Right, ViewFrustum.Top, ViewFrustum.Bottom };
    }

    private void SetCameraModeDirect(Enum_CameraMode enNewMode)
    {
      if (_cameraMode != enNewMode)
      {
        _cameraMode = enNewMode;
        // Remembers the last non-build mode so ExitModelCamera can return to it.
        if (enNewMode != Enum_CameraMode.BuildCamera)
          LastAvatarCamera = enNewMode;

        if (CurrentCamera != null)
        {
          CurrentCamera.ActiveCamera = false;
          // On a switch, the avatar is drawn during the move. Transition_Location clears the flag
          // once a first-person camera arrives.
          RenderAvatar = true;
          CurrentCamera = Cameras[(int)enNewMode];
        }
        else
        {
          CurrentCamera = Cameras[(int)enNewMode];
          RenderAvatar = CurrentCamera is not Camera_FirstPerson;
          CreateViewMatrix(CurrentCamera);
        }
        CurrentCamera.ActiveCamera = true;

        if (_cameraMode == Enum_CameraMode.AvatarChase)
          CameraForm?.ChangeDisplayTarget(AvatarProfile);
      }
    }

    internal void ResetCurrentCamera()
    {
      if (CameraMode == Enum_CameraMode.AvatarChase)
      {
        // These are the avatar profile's starting values; the build values match a new model
        // profile. In first-person mode nothing happens. CameraForm must already be set.
        UpdateUserOffset(180f, 100f, 1.5f, Vector3.Zero);
        CameraForm.ChangeDisplayTarget(AvatarProfile);
      }
      else if (CameraMode == Enum_CameraMode.BuildCamera)
      {
        UpdateUserOffset(180f, 120f, 2f, Vector3.Zero);
        CameraForm.ChangeDisplayTarget(CurrentCamera.CurrentProfile);
      }
    }

    internal void UpdateCamera(float deltaSec)
    {
      // The non-short-circuit | advances both transitions every frame.
      if (Transition_Location(deltaSec) | Transition_LookAt(deltaSec))
        CreateViewMatrix(CurrentCamera);
    }
    private bool Transition_Location(float deltaSec)
    {
      if (CameraData.PositionS != CurrentCamera.PositionS)
      {
        double dDistance = DVector3.Distance(CameraData.PositionS, CurrentCamera.PositionS);
        if (dDistance > Transition_Margin && dDistance < 50d)
        {
          // The eased fraction is 1 − 0.85^(deltaSec·300). At 60 fps, deltaSec·300 = 5, so about
          // 0.556 of the remaining gap is closed per frame.
          float fFrac = 1f - MathF.Pow(0.85f, deltaSec * 300f);
          CameraData.PositionS = DVector3.SmoothStep(CameraData.PositionS, CurrentCamera.PositionS, fFrac);
        }
        else
        {
          // Gaps of 0.001 or less snap to the target, and so do gaps of 50 or more.
          CameraData.PositionS = CurrentCamera.PositionS;
          // Stop rendering avatar in first person mode.
          if (CameraMode == Enum_CameraMode.FirstPerson && RenderAvatar)
            RenderAvatar = false;
        }
        return true;
      }
      return false;
    }

    private bool Transition_LookAt(float deltaSec)
    {
      if (Transition_LookDirection != CurrentCamera.LookDirection)
      {
        if (DVector3.Distance(Transition_LookDirection, CurrentCamera.LookDirection) > Transition_Margin)
        {
          float fFrac = 1f - MathF.Pow(0.85f, deltaSec * 300f);
          Transition_LookDirection = (Vector3)DVector3.SmoothStep(Transition_LookDirection, CurrentCamera.LookDirection, fFrac);
        }
        else
          Transition_LookDirection = CurrentCamera.LookDirection;

        return true;
      }
      return false;
    }

    internal void SetModelPosition(Guid modelID, Matrix baseRotation, DVector3 positionS, float diagonal)
    {
      CameraProfile profile;
      // Each model keeps its own profile for as long as it stays in the dictionary, so its camera
      // settings persist between calls.
      if (CameraPofiles.ContainsKey(modelID))
        profile = CameraPofiles[modelID];
      else
      {
        profile = new();
        profile.RotateDegrees = 180f;
        profile.TiltDegrees = 120f;
        profile.ZoomFactor = 2f;
        CameraPofiles.Add(modelID, profile);
      }

      profile.LookAtTargetPos = positionS;
      profile.BBDiagonal = diagonal;
      profile.BaseRotation = baseRotation;
      // Switching to build mode through the setter is a no-op when build mode is already active.
      CameraMode = Enum_CameraMode.BuildCamera;
      CurrentCamera.SetTargetProfile(profile);
      CameraForm.ChangeDisplayTarget(profile);
    }

    internal void ExitModelCamera(Guid modelID)
    {
      if (CameraPofiles.ContainsKey(modelID))
        CameraPofiles.Remove(modelID);

      // The avatar camera returns only when no model profiles remain. SetCameraModeDirect is used
      // because the setter ignores changes in build mode.
      if (CameraPofiles.Count == 0)
        SetCameraModeDirect(LastAvatarCamera);
    }

    internal void SetAvatarPosition(Matrix baseRotation, DVector3 positionS, double altitude, bool jumpDirect)
    {
      // Every camera receives the avatar position. For each camera that reports a change, the view
      // is rebuilt from it, and jumpDirect first snaps the eased position and look direction to
      // the current camera.
      foreach (CameraBase camera in Cameras)
        if (camera.SetAvatarPosition(baseRotation, positionS, altitude))
        {
          if (jumpDirect)
          {
            CameraData.PositionS = CurrentCamera.PositionS;
            Transition_LookDirection = CurrentCamera.LookDirection;
          }
          CreateViewMatrix(camera);
        }
    }

    internal void UpdatePitch(float delta)
    {
      // The view is rebuilt only when the camera reports that its pitch changed.
      if (CurrentCamera.UpdatePitch(delta))
        CreateViewMatrix(CurrentCamera);
    }

    internal void UpdateUserOffset(float rotation, float pitch, float zoom, Vector3 offset)
    {
      if (CurrentCamera.UpdateUserOffset(rotation, pitch, zoom, offset))
        CreateViewMatrix(CurrentCamera);
    }
  }
}
