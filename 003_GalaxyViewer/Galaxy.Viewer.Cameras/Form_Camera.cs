/*
 * Builds a fixed-size camera control window: six labelled sliders and a reset button, all routed
 * to Manager.Cameras. Any slider change resends all six slider values together as rotation, tilt,
 * zoom and an XYZ offset vector. ChangeDisplayTarget works the other way, moving the sliders to
 * match a camera profile. The window starts hidden, and a close request only hides it again.
 */
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Microsoft.Xna.Framework;
using System;

namespace Galaxy.Viewer.Cameras
{
  internal class Form_Camera : UIWindow
  {
    internal static String form_name = "Camera";
    private GUI_Slider Slider_Rotate;
    private GUI_Slider Slider_Tilt;
    private GUI_Slider Slider_Zoom;
    private GUI_Slider Slider_X;
    private GUI_Slider Slider_Y;
    private GUI_Slider Slider_Z;

    internal Form_Camera() : base(true)
    {
      cName = form_name;
      cText = "Camera Control";
      cWidth = 300;
      cHeight = 300;
      cTop = 80;
      cLeft = 20;

      WinCanResize = false;
      WinShowTitleBar = true;

      // Controls are created before the render area and tiles are generated.
      Create_Controls();
      CalculateRenderArea(true);
      RenderTiles_Generate();

      cVisible = false;
    }

    private void Create_Controls()
    {
      // Ranges: rotation 0–360, tilt 0–180, zoom 0–15, and each offset axis −25 to 25.
      Slider_Rotate = new(0, 360);
      Slider_Tilt = new(0, 180);
      Slider_Zoom = new(0, 15);
      Slider_X = new(-25, 25);
      Slider_Y = new(-25, 25);
      Slider_Z = new(-25, 25);
      // The rows sit 30 pixels apart from y=20. Sliders start at x=100 and their labels at x=10,
      // right-aligned.
      Slider_Rotate.SetAnchorDefault(100, 20, 175, 16);
      Slider_Tilt.SetAnchorDefault(100, 50, 175, 16);
      Slider_Zoom.SetAnchorDefault(100, 80, 175, 16);
      Slider_X.SetAnchorDefault(100, 110, 175, 16);
      Slider_Y.SetAnchorDefault(100, 140, 175, 16);
      Slider_Z.SetAnchorDefault(100, 170, 175, 16);
      // All six sliders share one handler, which reads every slider rather than the one that
      // changed.
      Slider_Rotate.Event_OnChange = OnSliderChange;
      Slider_Tilt.Event_OnChange = OnSliderChange;
      Slider_Zoom.Event_OnChange = OnSliderChange;
      Slider_X.Event_OnChange = OnSliderChange;
      Slider_Y.Event_OnChange = OnSliderChange;
      Slider_Z.Event_OnChange = OnSliderChange;

      GUI_Label Label_Rotate = new("Rotate");
      GUI_Label Label_Tilt = new("Tilt");
      GUI_Label Label_Zoom = new("Zoom");
      GUI_Label Label_XOffset = new("X Offset");
      GUI_Label Label_YOffset = new("Y Offset");
      GUI_Label Label_ZOffset = new("Z Offset");
      Label_Rotate.SetAnchorDefault(10, 20, 75, 16);
      Label_Tilt.SetAnchorDefault(10, 50, 75, 16);
      Label_Zoom.SetAnchorDefault(10, 80, 75, 16);
      Label_XOffset.SetAnchorDefault(10, 110, 75, 16);
      Label_YOffset.SetAnchorDefault(10, 140, 75, 16);
      Label_ZOffset.SetAnchorDefault(10, 170, 75, 16);
      Label_Rotate.cTextHAlign = UICHorizontalAlign.Right;
      Label_Tilt.cTextHAlign = UICHorizontalAlign.Right;
      Label_Zoom.cTextHAlign = UICHorizontalAlign.Right;
      Label_XOffset.cTextHAlign = UICHorizontalAlign.Right;
      Label_YOffset.cTextHAlign = UICHorizontalAlign.Right;
      Label_ZOffset.cTextHAlign = UICHorizontalAlign.Right;

      GUI_Button B_Reset = new("Reset", ButtonType.standard, ButtonEvent_Reset);
      B_Reset.SetAnchorDefault(100, 200, 175, 32);

      Controls_AddChild(Slider_Rotate);
      Controls_AddChild(Slider_Tilt);
      Controls_AddChild(Slider_Zoom);
      Controls_AddChild(Slider_X);
      Controls_AddChild(Slider_Y);
      Controls_AddChild(Slider_Z);
      Controls_AddChild(Label_Rotate);
      Controls_AddChild(Label_Tilt);
      Controls_AddChild(Label_Zoom);
      Controls_AddChild(Label_XOffset);
      Controls_AddChild(Label_YOffset);
      Controls_AddChild(Label_ZOffset);
      Controls_AddChild(B_Reset);
    }

    private void ButtonEvent_Reset(IUIControl source)
    {
      // Resetting goes through the manager, which also refreshes the sliders with the reset
      // profile.
      Manager.Cameras.ResetCurrentCamera();
    }

    private void OnSliderChange(IUIControl source)
    {
      Vector3 vOfs = new(Slider_X.SliderValue, Slider_Y.SliderValue, Slider_Z.SliderValue);
      Manager.Cameras.UpdateUserOffset(Slider_Rotate.SliderValue, Slider_Tilt.SliderValue, Slider_Zoom.SliderValue, vOfs);
    }

    public override void Window_CloseRequest(IUIControl source)
    {
      cVisible = false;
    }

    /// <summary>
    /// Moves each slider to the matching value of the given profile.
    /// </summary>
    internal void ChangeDisplayTarget(CameraProfile selectedData)
    {
      Slider_Rotate.Slider_SetPosition(selectedData.RotateDegrees, false);
      Slider_Tilt.Slider_SetPosition(selectedData.TiltDegrees, false);
      Slider_Zoom.Slider_SetPosition(selectedData.ZoomFactor, false);
      Slider_X.Slider_SetPosition(selectedData.Offset.X, false);
      Slider_Y.Slider_SetPosition(selectedData.Offset.Y, false);
      Slider_Z.Slider_SetPosition(selectedData.Offset.Z, false);
    }
  }
}
