/*
 * Data layouts for a BepuPhysics character controller. CharacterController holds one character's
 * settings and support state, while the other structs hold constraint data in SIMD "wide" types,
 * one constraint per lane. The dynamic variants carry offsets and inertia for both the character
 * and its support body; the static variants drop the support offset and InertiaB, for a support
 * that does not move.
 */
using BepuPhysics;
using BepuPhysics.Collidables;
using BepuUtilities;
using System.Numerics;

namespace Galaxy.Viewer.Physics
{
	public struct CharacterController
	{
		public Vector3 ViewDirection;
		public Vector2 TargetVelocity;
		public bool TryJump;
		public BodyHandle BodyHandle;
		public Vector3 LocalUp;
		public float JumpVelocity;
		public float MaximumHorizontalForce;
		public float MaximumVerticalForce;
		/// <summary>
		/// Holds the cosine of the steepest walkable slope, not an angle.
		/// </summary>
		public float CosMaximumSlope;
		public float MinimumSupportDepth;
		public float MinimumSupportContinuationDepth;
		/// <summary>
		/// Supported tells whether Support refers to a valid collidable.
		/// </summary>
		public bool Supported;
		public CollidableReference Support;
		/// <summary>
		/// Handle of the motion constraint built from the structs below.
		/// </summary>
		public ConstraintHandle MotionConstraintHandle;
	}

	/// <summary>
	/// Impulse stored between solver iterations, split into a 2D horizontal part and a scalar
	/// vertical part.
	/// </summary>
	public struct CharacterMotionAccumulatedImpulse
	{
		public Vector2Wide Horizontal;
		public Vector<float> Vertical;
	}

	public struct DynamicCharacterMotionPrestep
	{
		public QuaternionWide SurfaceBasis;
		public Vector<float> MaximumHorizontalForce;
		public Vector<float> MaximumVerticalForce;
		public Vector<float> Depth;
		public Vector2Wide TargetVelocity;
		public Vector3Wide OffsetFromCharacter;
		public Vector3Wide OffsetFromSupport;
	}

	public struct DynamicCharacterMotionProjection
	{
		public QuaternionWide SurfaceBasis;
		public Vector3Wide OffsetFromCharacter;
		public Vector3Wide OffsetFromSupport;
		public Vector2Wide TargetVelocity;
		public Symmetric2x2Wide HorizontalEffectiveMass;
		public Vector<float> MaximumHorizontalImpulse;
		public BodyInertias InertiaA;
		public BodyInertias InertiaB;
		public Vector<float> VerticalBiasVelocity;
		public Vector<float> VerticalEffectiveMass;
		public Vector<float> MaximumVerticalForce;
	}

	public struct StaticCharacterMotionPrestep
	{
		public QuaternionWide SurfaceBasis;
		public Vector<float> MaximumHorizontalForce;
		public Vector<float> MaximumVerticalForce;
		public Vector<float> Depth;
		public Vector2Wide TargetVelocity;
		public Vector3Wide OffsetFromCharacter;
	}

	public struct StaticCharacterMotionProjection
	{
		public QuaternionWide SurfaceBasis;
		public Vector3Wide OffsetFromCharacter;
		public Vector2Wide TargetVelocity;
		public Symmetric2x2Wide HorizontalEffectiveMass;
		public Vector<float> MaximumHorizontalImpulse;
		public BodyInertias InertiaA;
		public Vector<float> VerticalBiasVelocity;
		public Vector<float> VerticalEffectiveMass;
		public Vector<float> MaximumVerticalForce;
	}
}
