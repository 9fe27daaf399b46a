// A plain stand-in for BepuPhysics 2.3 (narrow-phase callbacks), written from the viewer's calls; the stand-in finds no contacts.
namespace BepuPhysics.CollisionDetection;

/// <summary>
/// Only Initialize here; BepuPhysics also requires contact callbacks.
/// </summary>
public interface INarrowPhaseCallbacks
{
    /// <summary>Called once by Simulation.Create with the new simulation.</summary>
    void Initialize(Simulation simulation);
}
