using BepuPhysics;
using BepuPhysics.Collidables;
using Galaxy.Viewer.Building;

namespace Galaxy.Viewer.Physics
{
    /// <summary>
    /// The physics side of a model or mesh: its body (dynamic) or static, its shape, and its offset from the model's origin
    /// </summary>
    internal class PhysicsEntity
    {
        internal static readonly BodyHandle BodyHandleNull = new BodyHandle(-1);
        internal static readonly StaticHandle StaticHandleNull = new StaticHandle(-1);

        internal BodyHandle BodyHandle = BodyHandleNull;
        internal StaticHandle StaticHandle = StaticHandleNull;
        internal TypedIndex ShapeIndex;
        internal bool Dynamic;
        internal System.Numerics.Vector3 Offset;
        internal WorldModel WrlModel;
    }
}
