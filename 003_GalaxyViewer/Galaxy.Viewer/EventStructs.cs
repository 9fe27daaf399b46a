/*
 * Delegate signatures the viewer uses for callbacks: animation and model readiness, drawing and
 * updating, input, message boxes, screen mode changes and secondary network channel events.
 */
using Galaxy.Viewer.Animation;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.Cameras;
using Galaxy.Common.Network.Client;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Input;
using Galaxy.Common.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Galaxy.Viewer
{
	internal delegate void Delegate_AnimationReady(AnimationClip NewClip);
	internal delegate void Delegate_DrawCommon(CameraData camera);
	internal delegate void Delegate_DrawMaster();
	internal delegate void Delegate_GenericCallback();
	/// <summary>
	/// callbackID lets a handler match the result to the request that started it.
	/// </summary>
	internal delegate void Delegate_GenericCallbackBool(Guid callbackID, bool success);
	/// <summary>
	/// The list is passed by ref, so a handler can append results or replace the list outright.
	/// </summary>
	internal delegate void Delegate_GetMousePicksRough(ref List<MousePickResult> lstResults);
	internal delegate void Delegate_KeyUp(Keys KeyValue, Enum_CharType enKeyType);
	internal delegate void Delegate_ModelReady(WorldModel wrlModel);
	internal delegate void Delegate_MsgBoxEvent(MessageBoxArgs e);
	internal delegate void Delegate_ScreenModeChanged(Enum_ScreenMode screenMode);
	internal delegate void Delegate_SecondaryChannelClose(INetworkClient channel);
	internal delegate void Delegate_SecondaryChannelMessage(INetworkClient channel, NetworkPacket packet);
	/// <summary>
	/// WasOpen is passed alongside the channel on open notifications.
	/// </summary>
	internal delegate void Delegate_SecondaryChannelOpen(INetworkClient channel, bool WasOpen);
	internal delegate void Delegate_UpdateCommon(GameTime elapsed);
	/// <summary>
	/// Zone updates get the camera as well as the game time.
	/// </summary>
	internal delegate void Delegate_UpdateZone(CameraData camera, GameTime gTime);
}
