/*
 * Keeps the local player avatar in step with the server and with the physics zones. Each frame it
 * advances the avatar and, after a position change, sends up to three position updates spaced one
 * second apart. Once a second it flags movement of more than 10 units and fires the
 * significant-movement events. Packets about other avatars are decoded and queued as loop-update
 * tasks on the current planet. Zone callbacks record the zone to report with the next update and
 * move the avatar's physics body between zone simulations.
 */
using System;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Developer;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Scene
{
	internal class Controller_SceneAvatars
	{
		private ZonePhysics PhysicsZone { get; set; }
		/// <summary>
		/// Read through Manager.Avatar on each access, so it follows the manager's current avatar.
		/// </summary>
		private AvatarPlayer PlayerAvatarRef
		{
			get
			{
				//retrieve the current avatar reference
				return Manager.Avatar.PlayerAvatar;
			}
		}
		internal bool SignificantMovement;
		private DVector3 SignificantMovementPos;
		private readonly double PosUpdateInterval;
		private double PosUpdateTimer;
		private int PosUpdateStopCount;
		private bool PosUpdateTeleport;
		private int PhysicsZoneChangeCounter;
		private readonly StatEntry Stat_PhysicsZoneChanged;
		private readonly Net_AvatarPosUpdate ServerUpdate;
		private readonly Manager_Scene ParentManager;

		internal Controller_SceneAvatars(Manager_Scene parentManager)
		{
			ParentManager = parentManager;
			// 10,000 ticks per millisecond × 10 × 100 gives 10,000,000 ticks, which is one second
			// and matches the Ticks subtracted in LoopUpdate_Frame.
			PosUpdateInterval = (TimeSpan.TicksPerMillisecond * 10.0f) * 100.0f;
			// Counts down in ticks; starting at 100 lets the first owed update go out almost at
			// once.
			PosUpdateTimer = 100.0f;
			ServerUpdate = new Net_AvatarPosUpdate
			{
				AvatarID = Guid.Empty
			};
			SignificantMovementPos = DVector3.Zero;
			Stat_PhysicsZoneChanged = Manager.Developer.AddStat("Avatar", "Physics Zone Changed");
		}

		internal void ChangeAvatarInputMode(Enum_AvatarInputMode enInputMode)
		{
			if (PlayerAvatarRef.AvatarInputMode == enInputMode) { return; }
			PlayerAvatarRef.AvatarInputMode = enInputMode;
			PlayerAvatarRef.SetModelOffset(enInputMode);
			// Without a physics zone, only the mode and model offset change. A body is added later
			// only if PhysicsZoneChanged runs while walking.
			if (PhysicsZone == null) { return; }
			if (enInputMode == Enum_AvatarInputMode.FreeCamera)
			{
				PhysicsZone.RemovePlayer(PlayerAvatarRef.PhysicsEntity.BodyHandle);
				return;
			}
			// on the ground below: AddPlayer sets the teleport step under the capsule, which would hold a flying avatar in the air
			DVector3 upP = PlayerAvatarRef.AvatarPositionS - Manager.Scene.CurrentPlanet.PositionS;
			// This is the surface point below the avatar: its direction from the planet centre
			// times the ground height reported for that direction.
			DVector3 groundS = Manager.Scene.CurrentPlanet.PositionS + DVector3.Normalize(upP) * Manager.Scene.CurrentPlanet.GlobeRef.GetGroundHeight(upP);
			Vector3 spawnPos = GalaxyMathHelper.AbsToZone(Manager.Scene.CurrentPlanet.PositionS, PhysicsZone.AnchorPos, groundS);
			// Lifts the spawn point by half the avatar height along the zone's +Y.
			spawnPos += new Vector3(0, (PlayerAvatarRef.AvatarHeight / 2.0f), 0.0f);
			PlayerAvatarRef.PhysicsEntity.BodyHandle = PhysicsZone.AddPlayer(spawnPos, PlayerAvatarRef.AvatarHeight);
		}

		internal void TeleportReset()
		{
			SignificantMovementPos = DVector3.Zero;
			// Zeroing the reference position makes the next LoopUpdate_Second measure from the
			// origin. Re-running the zone change with the same zone re-adds a walking avatar's
			// body at its current position.
			SignificantMovement = true;
			if (PhysicsZone != null)
			{
				PhysicsZoneChanged(PhysicsZone, PhysicsZone);
			}
		}

		internal void PlayerPositionChanged(bool teleport)
		{
			if (teleport) { PosUpdateTeleport = teleport; }
			// Three updates follow each change, and a teleport flag stays set until the first of
			// them is sent.
			PosUpdateStopCount = 3;
		}

		internal void LoopUpdate_Frame(GameTime elapsed)
		{
			PlayerAvatarRef.LoopUpdate_Frame(elapsed);

			// A send needs the timer run out, updates still owed and an avatar zone. When a send
			// happens, the timer is reset instead of decremented.
			if (PosUpdateTimer < 0.0f && PosUpdateStopCount > 0
				&& ParentManager.CurrentPlanet.CurrentAvatarZone != null)
			{
				ServerUpdate.AvPosition = GalaxyMathHelper.AbsToZone(ParentManager.CurrentPlanet.PositionS,
					ParentManager.CurrentPlanet.CurrentAvatarZone.AnchorPos, PlayerAvatarRef.AvatarPositionS);
				ServerUpdate.AvRotation = PlayerAvatarRef.FacingY;
				ServerUpdate.FromTeleport = PosUpdateTeleport;
				
				NetworkPacket packet = ParentManager.PacketEncoder.Build_PosUpdate(ServerUpdate, false);
				// clear out the zone ID after it has been pushed.
				ServerUpdate.ZoneID = Guid.Empty;
				Manager.Network.Planet_Send(packet, false);
				PosUpdateTimer = PosUpdateInterval;
				PosUpdateTeleport = false;
				PosUpdateStopCount--;
				return;
			}

			PosUpdateTimer -= elapsed.ElapsedGameTime.Ticks;
		}

		internal void LoopUpdate_Second(GameTime elapsed)
		{
			SignificantMovement = DVector3.Distance(SignificantMovementPos, PlayerAvatarRef.AvatarPositionS) > 10.0d;
			if (SignificantMovement)
			{
				SignificantMovementPos = PlayerAvatarRef.AvatarPositionS;
				Manager.TaskEvents.TriggerSigMoveEvents(elapsed);
			}
		}

		internal void UpdateRemoteAvatarZone(NetworkPacket packet)
		{
			Net_AvatarZoneChange update = ParentManager.PacketEncoder.Read_AvatarZoneChange(packet);
			Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(ParentManager.CurrentPlanet.Avatars_ChangeZone, update));
		}

		internal void UpdateRemoteAvatarPosition(NetworkPacket packet)
		{
			Net_AvatarPosUpdate posUpdate = ParentManager.PacketEncoder.Read_PosUpdate(packet, true);
			// Updates carrying the local user's own ID are dropped.
			if (posUpdate.AvatarID != Manager.Users.GetUserAccount.UserID)
			{
				Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(ParentManager.CurrentPlanet.Avatars_UpdatePosition, posUpdate));
			}
		}

		internal void UpdateRemoteAvatarAppearance(NetworkPacket packet)
		{
			NetUpdate_RemoteSceneAppearance aprearanceUpdate = ParentManager.PacketEncoder.Read_RemoteSceneAppearance(packet);
			Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(ParentManager.CurrentPlanet.Avatars_UpdateRemoteAppearance, aprearanceUpdate));
		}

		internal void AvatarZoneChanged(ZoneBase newZone, ZoneBase oldZone)
		{
			// Kept until the next position update is built.
			ServerUpdate.ZoneID = newZone.ZoneHash;
		}

		internal void PhysicsZoneChanged(ZoneBase newZone, ZoneBase oldZone)
		{
			// Only a walking capsule has a physics body to move; in other modes just the zone
			// reference and counter change.
			if (PlayerAvatarRef.AvatarInputMode == Enum_AvatarInputMode.WalkingCapsule)
			{
				if (oldZone != null)
				{
					oldZone.Physics.RemovePlayer(PlayerAvatarRef.PhysicsEntity.BodyHandle);
				}

				if (newZone != null)
				{
					Vector3 spawnPos = GalaxyMathHelper.AbsToZone(ParentManager.CurrentPlanet.PositionS, newZone.AnchorPos, PlayerAvatarRef.AvatarPositionS);
					PlayerAvatarRef.PhysicsEntity.BodyHandle = newZone.Physics.AddPlayer(spawnPos, PlayerAvatarRef.AvatarHeight);
				}
			}
			// A zone that is not a ZonePhysics leaves PhysicsZone null, and then
			// ChangeAvatarInputMode and TeleportReset skip physics work.
			PhysicsZone = newZone as ZonePhysics;
			PhysicsZoneChangeCounter++;
			Stat_PhysicsZoneChanged.StatValue = PhysicsZoneChangeCounter.ToString();
		}
	}
}
