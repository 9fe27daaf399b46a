/*
 * Entry point: creates the viewer game, runs its loop, and disposes it afterwards.
 */
namespace Galaxy.Viewer
{
    internal static class Program
    {
        internal static ViewerGame GameCore;

        private static void Main()
        {
            using (GameCore = new ViewerGame())
            {
                GameCore.Run();
            }
        }
    }
}
