using BepuPhysics;
using BepuPhysics.CollisionDetection;

namespace Galaxy.Viewer.Physics
{
    /// <summary>
    /// Hands the new simulation to the character controllers, which hook its timestep
    /// </summary>
    internal struct NarrowPhaseCallbacks : INarrowPhaseCallbacks
    {
        private readonly CharacterControllers Characters;

        internal NarrowPhaseCallbacks(CharacterControllers characters)
        {
            Characters = characters;
        }

        public void Initialize(Simulation simulation)
        {
            Characters.Initialize(simulation);
        }
    }
}
