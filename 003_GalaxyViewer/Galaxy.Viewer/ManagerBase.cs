using Galaxy.Common.Utils;

namespace Galaxy.Viewer
{
    /// <summary>
    /// Base of the viewer's managers; the start-up calls each phase on every manager in turn
    /// </summary>
    internal abstract class ManagerBase
    {
        protected static ConfigReader DebugConfig => Manager.Settings.DebugConfig;

        internal virtual void Initialize() { }
        internal virtual void LoadContent() { }
        internal virtual void ContentLoaded() { }
        internal virtual void PostLogin() { }
        internal virtual void ManagerShutdown() { }
    }
}
