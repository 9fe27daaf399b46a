/*
 * Runs a Bepu physics simulation for one zone, holding world models, terrain patches and the
 * player avatar as bodies and statics. The constructor builds a static buffer pool shared by every
 * instance, the character controller set, the simulation with gravity of -10 on Y, a reusable
 * compound builder, and a tiny static box used as a teleport step. AddPhysicsModel turns a world
 * model into one static, several statics, or one dynamic body, sizing shapes from bounding boxes
 * through CreateShapeAndPose. Dynamic handles go into PhysicsEntities so that UpdateZonePhysics
 * can copy each active body's pose back to its model after every timestep. Player input reaches
 * the capsule's character controller through UpdatePlayerGoals, which must follow AddPlayer.
 */
using BepuPhysics;
using BepuPhysics.Collidables;
using BepuUtilities;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace Galaxy.Viewer.Scene
{
	internal class ZonePhysics : ZoneAvatar
	{
		//Private Variables
		//-----------------------------------------------------------------
		private static BepuUtilities.Memory.BufferPool BufferPool { get; set; } = null;
		//-----------------------------------------------------------------

		//Private Physics Variables
		//-----------------------------------------------------------------
		private Simulation PhysicsSim { get; }
		/// <summary>
		/// Shared by all dynamic models with mesh overrides; AddDynamic resets it after each build
		/// so children don't carry over to the next model.
		/// </summary>
		private CompoundBuilder CompoundBuilder;
		//-----------------------------------------------------------------

		//Private
		//-----------------------------------------------------------------
		private Dictionary<BodyHandle, PhysicsEntity> PhysicsEntities { get; set; } = null;
		//-----------------------------------------------------------------


		//Private Avatar Physics Variables
		//-----------------------------------------------------------------
		private static readonly int AvatarMass = 2;
		/// <summary>
		/// Target ground speeds chosen in UpdatePlayerGoals, where Shift selects run (8) over walk
		/// (4).
		/// </summary>
		private static readonly float AvatarWalkSpeed = 4f;
		private static readonly float AvatarRunSpeed = 8f;
		private static readonly float AvatarJumpVelocity = 6f;

		/// <summary>
		/// Shape of the most recent AddPlayer call; the next AddPlayer overwrites both fields.
		/// </summary>
		private Capsule CapsuleShape;
		private TypedIndex CapsuleShapeIndex;

		private CharacterControllers PhysicsCharacters { get; set; } = null;
		/// <summary>
		/// Lets UpdateZonePhysics tell the player body apart from model bodies, which are looked up
		/// in PhysicsEntities instead.
		/// </summary>
		private BodyHandle CapsuleBodyHandle = PhysicsEntity.BodyHandleNull;

		private static readonly float CapsuleRadius = 0.2f;
		/// <summary>
		/// Used as the speculative margin for every collidable made here, and negated as the
		/// controller's support continuation depth.
		/// </summary>
		private static readonly float CapsuleSpecMargin = 0.1f;
						
		private static readonly float MaxHorizontalForce = 20f;
		private static readonly float MaxVerticalGlueForce = 100f;
		/// <summary>
		/// 72 degrees in radians; AddPlayer stores its cosine (about 0.309), so steeper surfaces
		/// don't count as support.
		/// </summary>
		private static readonly float MaxSlope = MathHelper.ToRadians(72);
		
		/// <summary>
		/// Static placed just under the player's feet by AddPlayer, so the capsule has something to
		/// stand on at its start position.
		/// </summary>
		private StaticHandle TeleportStepHandle;
		//-----------------------------------------------------------------

		//---------------------------------------------------------
		//---------------------------------------------------------


		//---------------------------------------------------------
		//---------------------------------------------------------
		internal ZonePhysics(QuadNode terrainRef, ZoneBase anchorZone) : base(terrainRef, anchorZone)
		{
			// Static and created only by the first instance; later zones reuse the same pool, and
			// UnloadZone does not dispose it.
			if(BufferPool == null) BufferPool = new BepuUtilities.Memory.BufferPool(128 * 1024, 16);

			PhysicsEntities = new Dictionary<BodyHandle, PhysicsEntity>();

			// Must exist before Simulation.Create, because the narrow phase callbacks are built
			// around it.
			PhysicsCharacters = new CharacterControllers(BufferPool);
			CapsuleBodyHandle = PhysicsEntity.BodyHandleNull;

			//sets the physics world
			PhysicsSim = Simulation.Create( BufferPool,
				new NarrowPhaseCallbacks(PhysicsCharacters),
				new PoseIntegratorCallbacks(new System.Numerics.Vector3(0, -10f, 0), 0.03f, 0.03f), //physics gravity set here
				new PositionFirstTimestepper());

			//generic used to create meshes
			CompoundBuilder = new CompoundBuilder(BufferPool, PhysicsSim.Shapes, 8);

			//static to capture input teleports
			TypedIndex shape = PhysicsSim.Shapes.Add(new Box(0.01f, 0.01f, 0.01f));
			CollidableDescription collidable = new CollidableDescription(shape, CapsuleSpecMargin);
			StaticDescription staticDesc = new StaticDescription(System.Numerics.Vector3.Zero, System.Numerics.Quaternion.Identity, collidable);

			// Starts at the origin; UpdateTeleportStep later moves it by rewriting its
			// description.
			TeleportStepHandle = PhysicsSim.Statics.Add(staticDesc);
		}
		//---------------------------------------------------------
		//---------------------------------------------------------
		internal void AddPhysicsModel(WorldModel wrlModel)
		{
			// Models marked NoPhysics add nothing, so RemovePhysicsModel finds no body or static
			// for them.
			if (wrlModel.Asset_Model.PhysicsShape == Enum_PhysicsShape.NoPhysics) return;

			if (wrlModel.PhysicsDynamic) AddDynamic(wrlModel);
			else AddStatic(wrlModel);
		}
		//---------------------------------------------------------
		//---------------------------------------------------------
		private void AddStatic(WorldModel wrlModel)
		{
			// With a mesh override, each mesh that has physics gets its own static; otherwise one
			// static covers the whole model from its group bounds.
			if(wrlModel.Asset_Model.PhysicsMeshOverride)
			{
				foreach (BaseMesh wrlMesh in wrlModel.GetMeshList)
				{
					if (wrlMesh.AssetMesh.PhysicsShape == Enum_PhysicsShape.NoPhysics) continue;

					wrlMesh.PhysicsEntity.WrlModel = wrlModel;
					wrlMesh.PhysicsEntity.Dynamic = false;

					Enum_PhysicsShape shape = wrlMesh.AssetMesh.PhysicsShape;
					// XNA multiplies row vectors, so the mesh offset applies first, then model
					// scale, rotation (yaw from Y, pitch from Z, roll from X), then translation;
					// decomposing gives the mesh's own world scale, orientation and position.
					Matrix wrlMatrix = wrlMesh.MeshOffset * Matrix.CreateScale(wrlModel.PropBasic.WorldScale) *
						Matrix.CreateFromYawPitchRoll(wrlModel.PropBasic.WorldRotation.Y, wrlModel.PropBasic.WorldRotation.Z, wrlModel.PropBasic.WorldRotation.X) *
						Matrix.CreateTranslation(wrlModel.PropBasic.WorldPosition);

					wrlMatrix.Decompose(out Vector3 scale, out Quaternion orient, out Vector3 position);

					// Dynamic is false here, so CreateShapeAndPose skips inertia and bodyInertia
					// stays at its default, unused.
					CreateShapeAndPose(wrlMesh.PhysicsEntity, shape, position, scale, wrlMesh.PartBounding.Bounding_Original, out System.Numerics.Vector3 startPosition, out BodyInertia bodyInertia);

					System.Numerics.Quaternion startOrient = new System.Numerics.Quaternion(orient.X, orient.Y, orient.Z, orient.W);
					CollidableDescription collidable = new CollidableDescription(wrlMesh.PhysicsEntity.ShapeIndex, CapsuleSpecMargin);
					StaticDescription staticDesc = new StaticDescription(startPosition, startOrient, collidable);

					wrlMesh.PhysicsEntity.StaticHandle = PhysicsSim.Statics.Add(staticDesc);
				}
			}
			else
			{
				wrlModel.PhysicsEntity.WrlModel = wrlModel;
				wrlModel.PhysicsEntity.Dynamic = false;

				Enum_PhysicsShape shape = wrlModel.Asset_Model.PhysicsShape;
				CreateShapeAndPose(wrlModel.PhysicsEntity, shape, wrlModel.PropBasic.WorldPosition, wrlModel.PropBasic.WorldScale, wrlModel.GroupBounding.Bounding_Original, out System.Numerics.Vector3 startPosition, out BodyInertia bodyInertia);
				// Same Y/Z/X to yaw/pitch/roll mapping as the mesh path, so both static paths read
				// WorldRotation the same way.
				System.Numerics.Quaternion startOrient = System.Numerics.Quaternion.CreateFromYawPitchRoll(wrlModel.PropBasic.WorldRotation.Y, wrlModel.PropBasic.WorldRotation.Z, wrlModel.PropBasic.WorldRotation.X);

				CollidableDescription collidable = new CollidableDescription(wrlModel.PhysicsEntity.ShapeIndex, CapsuleSpecMargin);
				StaticDescription staticDesc = new StaticDescription(startPosition, startOrient, collidable);
				wrlModel.PhysicsEntity.StaticHandle = PhysicsSim.Statics.Add(staticDesc);
			}	
		}
		//---------------------------------------------------------
		//---------------------------------------------------------
		private void AddDynamic(WorldModel wrlModel)
		{
			// With a mesh override, the meshes become children of one compound shape on a single
			// dynamic body owned by the model entity.
			if (wrlModel.Asset_Model.PhysicsMeshOverride)
			{
				wrlModel.PhysicsEntity.WrlModel = wrlModel;
				wrlModel.PhysicsEntity.Dynamic = true;

				int meshCount = 0;
				foreach (BaseMesh wrlMesh in wrlModel.GetMeshList)
				{
					// Set before the NoPhysics check, so every mesh entity is marked dynamic and
					// CreateShapeAndPose computes inertia for each child.
					wrlMesh.PhysicsEntity.Dynamic = true;
					if (wrlMesh.AssetMesh.PhysicsShape == Enum_PhysicsShape.NoPhysics) continue;

					// Decomposes only the local mesh offset, so child poses are relative to the
					// model, not the world.
					wrlMesh.MeshOffset.Decompose(out Vector3 scale, out Quaternion orient, out Vector3 offset);
					Enum_PhysicsShape shape = wrlMesh.AssetMesh.PhysicsShape;

					CreateShapeAndPose(wrlMesh.PhysicsEntity, shape, offset, scale, wrlMesh.PartBounding.Bounding_Original, out System.Numerics.Vector3 startPosition, out BodyInertia bodyInertia);

					System.Numerics.Quaternion meshOrient = new System.Numerics.Quaternion(orient.X, orient.Y, orient.Z, orient.W);
					RigidPose localPose = new RigidPose(startPosition, meshOrient);
					// Each child has weight 1, so heavier meshes get no extra mass.
					CompoundBuilder.Add(wrlMesh.PhysicsEntity.ShapeIndex, localPose, bodyInertia.InverseInertiaTensor, 1f);
					meshCount++;
				}

				// If every mesh is NoPhysics, no body is made and the model is not registered in
				// PhysicsEntities.
				if (meshCount > 0)
				{
					CompoundBuilder.BuildDynamicCompound(out BepuUtilities.Memory.Buffer<CompoundChild> compoundChildren, out BodyInertia bodyInertiaSet, out System.Numerics.Vector3 bodyOffset);
					// Must follow the build: the children are already in compoundChildren, and the
					// builder is cleared for the next model.
					CompoundBuilder.Reset();

					wrlModel.PhysicsEntity.ShapeIndex = PhysicsSim.Shapes.Add(new Compound(compoundChildren));

					CollidableDescription collidable = new CollidableDescription(wrlModel.PhysicsEntity.ShapeIndex, CapsuleSpecMargin);
					BodyActivityDescription activityDesc = new BodyActivityDescription(0.01f);

					// The COMPOUND case adds no shape; only startPosition and Offset are set, and
					// Offset is overwritten on the next step.
					CreateShapeAndPose(wrlModel.PhysicsEntity, Enum_PhysicsShape.COMPOUND, wrlModel.PropBasic.WorldPosition, wrlModel.PropBasic.WorldScale, wrlModel.GroupBounding.Bounding_Original,
										out System.Numerics.Vector3 startPosition, out _);

					// Offset now holds the compound's bodyOffset, which UpdateZonePhysics
					// subtracts again to recover the model origin.
					wrlModel.PhysicsEntity.Offset = bodyOffset;

					System.Numerics.Quaternion startOrient = System.Numerics.Quaternion.CreateFromYawPitchRoll(wrlModel.PropBasic.WorldRotation.Y, wrlModel.PropBasic.WorldRotation.Z, wrlModel.PropBasic.WorldRotation.X);
					// Body centre equals the model position plus the offset rotated by the model's
					// orientation; UpdateZonePhysics reverses exactly this.
					RigidPose startPose = new RigidPose(new System.Numerics.Vector3(wrlModel.PropBasic.WorldPosition.X, wrlModel.PropBasic.WorldPosition.Y, wrlModel.PropBasic.WorldPosition.Z) + System.Numerics.Vector3.Transform(bodyOffset, startOrient), startOrient);
					BodyDescription bodyDesc = BodyDescription.CreateDynamic(startPose, bodyInertiaSet, collidable, activityDesc);

					wrlModel.PhysicsEntity.BodyHandle = PhysicsSim.Bodies.Add(bodyDesc);
					// Dictionary.Add throws on a duplicate handle, so a model must be removed
					// before it is added again; UpdatePhysicsModel does this.
					PhysicsEntities.Add(wrlModel.PhysicsEntity.BodyHandle, wrlModel.PhysicsEntity);
				}
			}
			else
			{
				wrlModel.PhysicsEntity.WrlModel = wrlModel;
				wrlModel.PhysicsEntity.Dynamic = true;

				Enum_PhysicsShape shape = wrlModel.Asset_Model.PhysicsShape;
				CreateShapeAndPose(wrlModel.PhysicsEntity, shape, wrlModel.PropBasic.WorldPosition, wrlModel.PropBasic.WorldScale, wrlModel.GroupBounding.Bounding_Original,
									out System.Numerics.Vector3 startPosition, out BodyInertia bodyInertia);

				System.Numerics.Quaternion startOrient = System.Numerics.Quaternion.CreateFromYawPitchRoll(wrlModel.PropBasic.WorldRotation.Y, wrlModel.PropBasic.WorldRotation.Z, wrlModel.PropBasic.WorldRotation.X);

				CollidableDescription collidable = new CollidableDescription(wrlModel.PhysicsEntity.ShapeIndex, CapsuleSpecMargin);
				// A body whose motion stays under 0.01 can go to sleep, and sleeping bodies drop
				// out of the ActiveSet loop in UpdateZonePhysics.
				BodyActivityDescription activityDesc = new BodyActivityDescription(0.01f);

				// Uses the bounding-centre Offset set by CreateShapeAndPose; for example, bounds
				// (-1,0,-1) to (1,2,1) at scale 1 give an offset of (0,1,0), so an unrotated model
				// at (5,0,5) gets its body at (5,1,5).
				RigidPose startPose = new RigidPose(new System.Numerics.Vector3(wrlModel.PropBasic.WorldPosition.X, wrlModel.PropBasic.WorldPosition.Y, wrlModel.PropBasic.WorldPosition.Z) + System.Numerics.Vector3.Transform(wrlModel.PhysicsEntity.Offset, startOrient), startOrient);
				BodyDescription bodyDesc = BodyDescription.CreateDynamic(startPose, bodyInertia, collidable, activityDesc);

				wrlModel.PhysicsEntity.BodyHandle = PhysicsSim.Bodies.Add(bodyDesc);
				PhysicsEntities.Add(wrlModel.PhysicsEntity.BodyHandle, wrlModel.PhysicsEntity);
			}
		}
		//---------------------------------------------------------
		//---------------------------------------------------------
		internal void RemovePhysicsModel(WorldModel wrlModel)
		{
			// Clears the model entity and every mesh entity, because depending on the path either
			// one or several of them own the physics objects.
			RemoveEntity(wrlModel.PhysicsEntity);
			foreach (BaseMesh wrlMesh in wrlModel.GetMeshList) RemoveEntity(wrlMesh.PhysicsEntity);
		}
		// ---------------------------------------------------------
		private void RemoveEntity(PhysicsEntity entity)
		{
			// The Dynamic flag picks which handle to check; the existence checks make a repeated
			// removal a no-op.
			if (entity.Dynamic)
			{
				if (PhysicsSim.Bodies.BodyExists(entity.BodyHandle))
				{
					PhysicsSim.Bodies.Remove(entity.BodyHandle);
					PhysicsSim.Shapes.Remove(entity.ShapeIndex);
					PhysicsEntities.Remove(entity.BodyHandle);
					// Handles are reset to null values so a later existence check fails rather
					// than hitting a reused handle.
					entity.BodyHandle = PhysicsEntity.BodyHandleNull;
				}
			}
			else
			{
				if (PhysicsSim.Statics.StaticExists(entity.StaticHandle))
				{
					PhysicsSim.Statics.Remove(entity.StaticHandle);
					PhysicsSim.Shapes.Remove(entity.ShapeIndex);
					entity.StaticHandle = PhysicsEntity.StaticHandleNull;
				}
			}
		}
		//---------------------------------------------------------
		//---------------------------------------------------------
		internal void UpdatePhysicsModel(BaseTaskEventArgs e) => UpdatePhysicsModel(e.PassObject as WorldModel);
		// ---------------------------------------------------------
		internal void UpdatePhysicsModel(WorldModel wrlModel)
		{
			// A full rebuild: the model gets new handles and shapes instead of an in-place update.
			RemovePhysicsModel(wrlModel);
			AddPhysicsModel(wrlModel);
		}
		//---------------------------------------------------------
		//---------------------------------------------------------
		private void UpdateTeleportStep(System.Numerics.Vector3 position)
		{
			// Read, change and re-apply the description; this is how the static is moved, and its
			// orientation is reset to identity.
			PhysicsSim.Statics.GetDescription(TeleportStepHandle, out StaticDescription teleportDesc);
			teleportDesc.Pose.Position = position;
			teleportDesc.Pose.Orientation = System.Numerics.Quaternion.Identity;
			PhysicsSim.Statics.ApplyDescription(TeleportStepHandle, teleportDesc);
		}
		//---------------------------------------------------------
		//---------------------------------------------------------

		//---------------------------------------------------------
		// TERRAIN
		//---------------------------------------------------------
		internal void AddTerrain(ZoneBase terrainZone)
		{
			// Rotation that aligns the base frame with the direction to the terrain node; its
			// inverse is applied to the vertices so the mesh can be placed with identity
			// orientation.
			Matrix terrainRotation = GalaxyMathHelper.UpdateBaseRotation(Matrix.Identity, DVector3.Normalize(terrainZone.TerrainRef.PositionP));
			// Terrain node position turned into coordinates relative to this zone's anchor, so the
			// mesh matches the same zone space as the other bodies.
			Vector3 zonePosition = GalaxyMathHelper.AbsToZone(TerrainRef.PlanetRef.PositionS, terrainZone.AnchorPos,
				TerrainRef.GlobeRef.PositionS + terrainZone.TerrainRef.PositionP);

			ref VertexMultitextured[] vertices = ref terrainZone.TerrainRef.GetMesh.GetVertsForPhysics;
			// The mesh buffers come from the shared BufferPool, which is why RemoveTerrain
			// disposes the shape back into that pool.
			PhysicsMeshHelper.CreatePhysicsTerrain(ref vertices, Matrix.Invert(terrainRotation), BufferPool, out BepuPhysics.Collidables.Mesh mesh);
			System.Numerics.Vector3 meshPosition = new System.Numerics.Vector3(zonePosition.X, zonePosition.Y, zonePosition.Z);

			CollidableDescription collidable = new CollidableDescription(PhysicsSim.Shapes.Add(mesh), CapsuleSpecMargin);
			StaticDescription staticDesc = new StaticDescription(meshPosition, System.Numerics.Quaternion.Identity, collidable);

			// Stored on the terrain node, so RemoveTerrain can find both the static and its shape
			// later.
			terrainZone.TerrainRef.PhysicsHandle = PhysicsSim.Statics.Add(staticDesc);
		}
		//---------------------------------------------------------
		internal void RemoveTerrain(ZoneBase terrainZone)
		{
			if (PhysicsSim.Statics.StaticExists(terrainZone.TerrainRef.PhysicsHandle))
			{
				// The description is read before Remove because the shape index is only reachable
				// through it.
				PhysicsSim.Statics.GetDescription(terrainZone.TerrainRef.PhysicsHandle, out StaticDescription terrainDesc);
				PhysicsSim.Statics.Remove(terrainZone.TerrainRef.PhysicsHandle);
				PhysicsSim.Shapes.RemoveAndDispose(terrainDesc.Collidable.Shape, BufferPool);
			}

			// Cleared even when no static existed, so repeated calls are harmless.
			terrainZone.TerrainRef.PhysicsHandle = PhysicsEntity.StaticHandleNull;
		}
		//---------------------------------------------------------
		//---------------------------------------------------------


		//---------------------------------------------------------
		// AVATAR
		//---------------------------------------------------------
		internal BodyHandle AddPlayer(Vector3 position, float height)
		{
			System.Numerics.Vector3 capsulePosition = new System.Numerics.Vector3(position.X, position.Y, position.Z);

			// Capsule length leaves room for the two end caps, so the total height is the one
			// given: height 1.8 gives length 1.4 plus 2 × 0.2.
			CapsuleShape = new Capsule(CapsuleRadius, height - (CapsuleRadius * 2));
			CapsuleShapeIndex = PhysicsSim.Shapes.Add(CapsuleShape);

			// Mass 2 gives inverse mass 0.5; the inverse inertia tensor stays zero, so contacts
			// cannot rotate the capsule.
			BodyInertia characterInertia = new BodyInertia { InverseMass = 1f / AvatarMass };
			CollidableDescription collidable = new CollidableDescription(CapsuleShapeIndex, CapsuleSpecMargin);
			// Sleep threshold is 0.2 × 0.02 = 0.004.
			BodyActivityDescription activity = new BodyActivityDescription(CapsuleShape.Radius * 0.02f);
			BodyDescription bodyDesc = BodyDescription.CreateDynamic(capsulePosition, characterInertia, collidable, activity);

			CapsuleBodyHandle = PhysicsSim.Bodies.Add(bodyDesc);

			// The controller is keyed by body handle, so the body must be added first.
			ref CharacterController capsule = ref PhysicsCharacters.AllocateCharacter(CapsuleBodyHandle);
			capsule.LocalUp = System.Numerics.Vector3.UnitY;
			capsule.CosMaximumSlope = (float)Math.Cos(MaxSlope);
			capsule.JumpVelocity = AvatarJumpVelocity;
			capsule.MaximumVerticalForce = MaxVerticalGlueForce;
			capsule.MaximumHorizontalForce = MaxHorizontalForce;
			// Works out to -0.002, a slight negative depth still counted as ground contact.
			capsule.MinimumSupportDepth = CapsuleRadius * -0.01f;
			capsule.MinimumSupportContinuationDepth = -CapsuleSpecMargin;

			// Step sits height/2 + 0.3 below the capsule centre: for height 1.8 that is 1.2 below
			// the centre, or 0.3 below the feet.
			UpdateTeleportStep(capsulePosition - new System.Numerics.Vector3(0f, (height / 2) + 0.3f, 0f));

			return CapsuleBodyHandle;
		}
		//---------------------------------------------------------
		internal void RemovePlayer(BodyHandle handle)
		{

			// The controller is removed only while the body still exists, so a second call does
			// nothing.
			if (PhysicsSim.Bodies.BodyExists(handle))
			{
				PhysicsSim.Bodies.Remove(handle);
				PhysicsCharacters.RemoveCharacterByBodyHandle(handle);
				CapsuleBodyHandle = PhysicsEntity.BodyHandleNull;
			}
		}
		//---------------------------------------------------------
		internal void UpdatePlayerGoals(float DeltaSeconds, System.Numerics.Vector2 MovementGoals)
		{
			Vector3 avatarFacing = Manager.Avatar.PlayerAvatar.AvatarFacing;

			//---------------------------------------------------------
			// Update Jump/Movement Stats
			//---------------------------------------------------------
			float movementLengthSquared = MovementGoals.LengthSquared();
			// Diagonal input such as (1,1) becomes about (0.707,0.707), so diagonal movement is
			// not faster; zero input is left alone to avoid dividing by zero.
			if (movementLengthSquared > 0f)
			{
				MovementGoals /= (float)Math.Sqrt(movementLengthSquared);
			}

			// Relies on AddPlayer having set CapsuleBodyHandle to a body that still has a
			// controller.
			ref CharacterController playerCharacter = ref PhysicsCharacters.GetCharacterByBodyHandle(CapsuleBodyHandle);

			playerCharacter.TryJump = UIGlobals.KeyJump;

			BodyReference playerBody = new BodyReference(CapsuleBodyHandle, PhysicsSim.Bodies);
			float speed = UIGlobals.KeyShift ? AvatarRunSpeed : AvatarWalkSpeed;
			System.Numerics.Vector2 speedGoals = MovementGoals * speed;
			System.Numerics.Vector3 avatarSrc = new System.Numerics.Vector3(avatarFacing.X, avatarFacing.Y, avatarFacing.Z);

			// A sleeping body is woken only when something would change: a jump while supported, a
			// new target velocity, or movement with a new view direction.
			if (!playerBody.Awake && (playerCharacter.TryJump && playerCharacter.Supported ||
				speedGoals != playerCharacter.TargetVelocity || (speedGoals != System.Numerics.Vector2.Zero &&
				playerCharacter.ViewDirection != avatarSrc)))
				PhysicsSim.Awakener.AwakenBody(playerCharacter.BodyHandle);

			playerCharacter.TargetVelocity = speedGoals;
			playerCharacter.ViewDirection = avatarSrc;			
			//---------------------------------------------------------
						

			//---------------------------------------------------------
			// Direct Air Control
			//---------------------------------------------------------
			System.Numerics.Vector3 characterUp;
			// Air control runs only when the character has no support and there is movement input.
			if (!playerCharacter.Supported && movementLengthSquared > 0)
			{
				//Compute the Walk Direction and Velocity
				QuaternionEx.Transform(playerCharacter.LocalUp, playerBody.Pose.Orientation, out characterUp);

				// Get the tangent of the view direction; this will serve as our direction of control.
				System.Numerics.Vector3 horizontalDirection = System.Numerics.Vector3.Cross(playerCharacter.ViewDirection, characterUp);
				float lengthSquared = horizontalDirection.LengthSquared();
				// Skips the step when the view direction is nearly parallel to up, where the cross
				// product gives no usable direction.
				if (lengthSquared > 1e-10f)
				{
					//The best direciton will be a little off from the character's surface normal, so take the cross product to find the correct move direction
					horizontalDirection /= (float)Math.Sqrt(lengthSquared);
					System.Numerics.Vector3 movementDirection = System.Numerics.Vector3.Cross(characterUp, horizontalDirection);
					// Input X moves along the sideways axis and input Y along the forward axis
					// made by the second cross product.
					System.Numerics.Vector3 offset = horizontalDirection * MovementGoals.X + movementDirection * MovementGoals.Y;

					//Calculate the velocity change if we were to apply a full movement change over the duration of the frame.
					float previousVelocity = System.Numerics.Vector3.Dot(playerBody.Velocity.Linear, offset);

					//Note that we treat this like a ground movement. It is very unrealistic for air control. We might want to reduce it or make it more dependent on surface normal.
					float impulse = playerBody.LocalInertia.InverseMass * playerCharacter.MaximumHorizontalForce * 0.2f * DeltaSeconds;

					//Our target speed offset represents the speed that we would moving in our current target direction if we applied a full movement change over the duration of the frame.
					float targetSpeedOffset = speed * 0.2f;
					float newMinimumSpeed = (float)Math.Min(previousVelocity + impulse, targetSpeedOffset);
					// The speed along the input is capped at 0.2 × speed (0.8 when walking), and
					// the change is never negative: at 0.5 it rises to about 0.533, and at 1.0 it
					// stays at 1.0, so air control only adds speed.
					float velocityChange = (float)Math.Max(0, newMinimumSpeed - previousVelocity);
					playerBody.Velocity.Linear += offset * velocityChange;

					if(!playerBody.Awake) throw new Exception("Velocity changes don't automatically update objects; the character should have already been woken up before applying air control.");
				}
			}
			//---------------------------------------------------------
		}
		//---------------------------------------------------------
		internal override void UpdateZonePhysics(GameTime gTime)
		{
			// One variable step per frame, using the elapsed game time.
			PhysicsSim.Timestep((float)gTime.ElapsedGameTime.TotalSeconds);

			// Only awake bodies are visited, so sleeping models keep their last pose without being
			// updated.
			for (int i = 0; i < PhysicsSim.Bodies.ActiveSet.Count; i++)
			{
				BodyHandle handle = PhysicsSim.Bodies.ActiveSet.IndexToHandle[i];
				// The player goes to the avatar; every other active body must be in
				// PhysicsEntities, or the indexer below throws KeyNotFoundException.
				if (handle == CapsuleBodyHandle)
				{
					BodyReference playerBody = new BodyReference(CapsuleBodyHandle, PhysicsSim.Bodies);
					Vector3 playerPos = new Vector3(playerBody.Pose.Position.X, playerBody.Pose.Position.Y, playerBody.Pose.Position.Z);

					Manager.Avatar.PlayerAvatar.Update_FromPhysics(AnchorPos, playerPos);
				}
				else
				{
					RigidPose bodyPose = PhysicsSim.Bodies.ActiveSet.Poses[i];
					PhysicsEntity objectEntity = PhysicsEntities[handle];

					Quaternion worldRotation = new Quaternion(bodyPose.Orientation.X, bodyPose.Orientation.Y, bodyPose.Orientation.Z, bodyPose.Orientation.W);

					Vector3 localPosition = new Vector3(objectEntity.Offset.X, objectEntity.Offset.Y, objectEntity.Offset.Z);
					localPosition = Vector3.Transform(localPosition, worldRotation);

					// Subtracting the rotated offset reverses the start pose built in AddDynamic
					// and gives back the model origin from the body centre.
					Vector3 worldPosition = new Vector3(bodyPose.Position.X - localPosition.X, bodyPose.Position.Y - localPosition.Y, bodyPose.Position.Z - localPosition.Z);

					objectEntity.WrlModel.UpdateFromPhysics(worldPosition, worldRotation);
				}
			}
		}
		//---------------------------------------------------------
		//---------------------------------------------------------

		//---------------------------------------------------------
		// HELPER FUNCTIONS
		//---------------------------------------------------------
		private void CreateShapeAndPose(PhysicsEntity entity, Enum_PhysicsShape enShape, Vector3 position, Vector3 wrlScale, BoundingBox bounding,
								out System.Numerics.Vector3 startPos, out BodyInertia inertia)
		{
			// Extents are the bounding box sizes times the world scale, per axis.
			float width = (bounding.Max.X - bounding.Min.X) * wrlScale.X;
			float height = (bounding.Max.Y - bounding.Min.Y) * wrlScale.Y;
			float depth = (bounding.Max.Z - bounding.Min.Z) * wrlScale.Z;
			float half;

			// Offset is the scaled bounding centre relative to the model origin: bounds (-1,0,-1)
			// to (1,2,1) at scale 2 give sizes of 4 and an offset of (0,2,0).
			entity.Offset = new System.Numerics.Vector3(bounding.Min.X * wrlScale.X + width / 2, bounding.Min.Y * wrlScale.Y + height / 2, bounding.Min.Z * wrlScale.Z + depth / 2);
			startPos = new System.Numerics.Vector3(position.X + entity.Offset.X, position.Y + entity.Offset.Y, position.Z + entity.Offset.Z);
			inertia = new BodyInertia();

			switch (enShape)
			{
				case Enum_PhysicsShape.BoundingBox:
				case Enum_PhysicsShape.CustomBox:
					Box box = new Box(width, height, depth);
					// Inertia is computed with mass 1 only for dynamic entities; statics return
					// the default inertia.
					if (entity.Dynamic) box.ComputeInertia(1f, out inertia);
					entity.ShapeIndex = PhysicsSim.Shapes.Add(box);
					break;

				case Enum_PhysicsShape.BoundingSphere:
				case Enum_PhysicsShape.CustomSphere:
					// The sphere's diameter is the largest extent, so every axis extent fits
					// inside it.
					half = Math.Max(width, Math.Max(height, depth));
					Sphere sphere = new Sphere(half / 2);
					if (entity.Dynamic) sphere.ComputeInertia(1f, out inertia);
					entity.ShapeIndex = PhysicsSim.Shapes.Add(sphere);
					break;

				case Enum_PhysicsShape.CustomCylinder:
					// The radius comes from width alone, so depth is ignored; height becomes the
					// cylinder length.
					Cylinder cylinder = new Cylinder(width / 2, height);
					if (entity.Dynamic) cylinder.ComputeInertia(1f, out inertia);
					entity.ShapeIndex = PhysicsSim.Shapes.Add(cylinder);
					break;

				// The caller has already added the compound shape; this case only fills in Offset
				// and startPos.
				case Enum_PhysicsShape.COMPOUND:
					//do nothing
					break;

				default:
					throw new Exception("GetShapeAndPose failed due to unknown PhysicsShape given");
			}
		}
		//---------------------------------------------------------
		//---------------------------------------------------------
		internal override void UnloadZone()
		{
			// The simulation is disposed before the entity map is cleared; the shared BufferPool
			// stays alive for other zones.
			PhysicsSim.Dispose();
			PhysicsEntities.Clear();
			base.UnloadZone();
		}
		//---------------------------------------------------------
	}
}
