/*
 * Holds the viewer's managers in static fields and drives their start-up and shutdown phases.
 * Create builds them all and then runs Initialize over the whole list before any LoadContent, so a
 * manager can rely on every other having initialised by its LoadContent. ContentLoaded,
 * ManagerPostLogin and Shutdown each walk the same list in the same order, and the first two need
 * Create to have run.
 */
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Chat;
using Galaxy.Viewer.Developer;
using Galaxy.Viewer.Economy;
using Galaxy.Viewer.Friends;
using Galaxy.Viewer.Gatekeeper;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Messenger;
using Galaxy.Viewer.Network;
using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Search;
using Galaxy.Viewer.Settings;
using Galaxy.Viewer.SocialGroups;
using Galaxy.Viewer.TaskEvents;
using Galaxy.Viewer.TaskQueue;
using Galaxy.Viewer.Universe;
using Galaxy.Viewer.User;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer
{
    /// <summary>
    /// The hub every part of the viewer reaches the managers through
    /// </summary>
    internal static class Manager
    {
        /// <summary>
        /// Each field is set once by Create and stays null until then.
        /// </summary>
        internal static Manager_TaskEvents TaskEvents;
        internal static Manager_Settings Settings;
        internal static Manager_TaskQueue TaskQueue;
        internal static Manager_Developer Developer;
        internal static Manager_Assets Assets;
        internal static Manager_GUI GUI;
        internal static Manager_Input Input;
        internal static Manager_Cameras Cameras;
        internal static Manager_Scene Scene;
        internal static Manager_Network Network;
        internal static Manager_Chat Chat;
        internal static Manager_User Users;
        internal static Manager_Inventory Inventory;
        internal static Manager_Build Build;
        internal static Manager_Gatekeeper Gatekeeper;
        internal static Manager_Avatar Avatar;
        internal static Manager_SocialGroups SocialGroups;
        internal static Manager_Friends Friends;
        internal static Manager_Messenger Messenger;
        internal static Manager_Universe Universe;
        internal static Manager_Search Search;
        internal static Manager_Economy Economy;

        /// <summary>
        /// The list every phase walks; its order differs from the construction order.
        /// </summary>
        private static ManagerBase[] All;

        /// <summary>
        /// Builds every manager, in the order their constructors need each other, then initialises them and loads their content
        /// </summary>
        internal static void Create(Game game, Delegate_GenericCallback onSettingsChanged)
        {
            // Assets and GUI take the game's content manager and graphics device, so both must
            // exist when Create is called.
            TaskEvents = new Manager_TaskEvents();
            Settings = new Manager_Settings(onSettingsChanged);
            TaskQueue = new Manager_TaskQueue();
            Developer = new Manager_Developer();
            Assets = new Manager_Assets(game.Content);
            GUI = new Manager_GUI(game.GraphicsDevice);
            Input = new Manager_Input();
            Cameras = new Manager_Cameras();
            Scene = new Manager_Scene();
            Network = new Manager_Network();
            Chat = new Manager_Chat();
            Users = new Manager_User();
            Inventory = new Manager_Inventory();
            Build = new Manager_Build();
            Gatekeeper = new Manager_Gatekeeper();
            Avatar = new Manager_Avatar();
            SocialGroups = new Manager_SocialGroups();
            Friends = new Manager_Friends();
            Messenger = new Manager_Messenger();
            Universe = new Manager_Universe();
            Search = new Manager_Search();
            Economy = new Manager_Economy();

            // Network before Assets: the asset manager asks it for channels when it initialises
            All = new ManagerBase[] { TaskEvents, Settings, TaskQueue, Developer, Network, Assets, GUI, Input, Cameras, Scene, Chat, Users,
                Inventory, Build, Gatekeeper, Avatar, SocialGroups, Friends, Messenger, Universe, Search, Economy };

            // Every manager finishes Initialize before any manager's LoadContent runs.
            foreach (ManagerBase manager in All) { manager.Initialize(); }
            foreach (ManagerBase manager in All) { manager.LoadContent(); }
        }

        /// <summary>
        /// Last start-up phase, once the screen size is known: the windows are built here
        /// </summary>
        internal static void ContentLoaded()
        {
            foreach (ManagerBase manager in All) { manager.ContentLoaded(); }
        }

        internal static void ManagerPostLogin()
        {
            foreach (ManagerBase manager in All) { manager.PostLogin(); }
        }

        internal static void Shutdown()
        {
            // Nothing has been built if Create has not run yet.
            if (All == null) { return; }
            foreach (ManagerBase manager in All) { manager.ManagerShutdown(); }
            // The queue flag is cleared only after every manager's shutdown call has returned.
            TaskQueue.IsRunning = false;
        }
    }
}
