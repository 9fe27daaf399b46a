/*
 * Defines the general and debug settings as value-type structs and the manager that builds them at
 * start-up. The constructor fills both structs from hard-coded defaults and from the "Viewer"
 * config through ConfigReader, then stores them whole. Other code reads or replaces Set_General
 * and Set_Debug and calls TriggerChangedEvent to notify the callback passed in at construction.
 * The static fly-speed presets are shared with the settings form.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Settings
{
    /// <summary>
    /// A struct, so assigning it copies the values. The settings form relies on this to edit a copy
    /// safely.
    /// </summary>
    public struct SetGeneral
    {
        public bool EnableVSync { get; set; }
        public bool UseSideStep { get; set; }
        public DVector3 CameraStartingLocation { get; set; }
        public double CameraFlySpeedPerSecond { get; set; }
        public float CameraMouseLookDamping { get; set; }
        public double ClippingPlane_Far { get; set; }
        public double ClippingPlane_Near { get; set; }
    }

    public struct SetDebug
    {
        public bool DrawWireframe { get; set; }
        public bool TerrainBoundingBoxes { get; set; }
        public bool ModelClickBoundingBoxes { get; set; }
        public bool EnableTerrainLOD { get; set; }
        /// <summary>
        /// These two have internal setters, which still lets code in this assembly, such as the
        /// settings form, change them.
        /// </summary>
        public bool EnableWaterMesh { get; internal set; }
        public bool ShowHoverMap { get; internal set; }
        public bool PlanetCube { get; set; }
        public bool PlanetSmooth { get; set; }
    }


    internal class Manager_Settings : ManagerBase
    {
        //Create
        internal ConfigReader DebugConfig;

        //General
        internal SetGeneral Set_General;
        internal SetDebug Set_Debug;

        /// <summary>
        /// The number of times to tile each texture when rendering.
        /// </summary>
        internal int[] TextureTileCounts;

        //Fly speed
        internal static float Speed_Walk = 6.4f;
        internal static float Speed_Run = 10.26f;
        internal static float Speed_Car = 45.0f;
        internal static float Speed_Jet = 1021.0f;
        internal static float Speed_Space = 15646.0f;
        /// <summary>
        /// Stays 0 until a Manager_Settings is constructed, which sets it to three times
        /// Speed_Space (46938).
        /// </summary>
        internal static float Speed_Silly = 0.0f;

        //Settings Changed Event
        internal Delegate_GenericCallback Event_SettingsChanged;

        internal Manager_Settings(Delegate_GenericCallback OnSettingsChanged)
        {

            // Config values are read only in this constructor. Later changes to Set_General or
            // Set_Debug are not written back here.
            DebugConfig = new ConfigReader(false, null, "Viewer");

            SetGeneral gTmp = new SetGeneral();
            SetDebug dTmp = new SetDebug();



            gTmp.ClippingPlane_Near = 0.5f;
            gTmp.ClippingPlane_Far = 100000000.0f;

            Speed_Silly = Speed_Space * 3;

            // The start location must give at least three comma-separated numbers. With
            // RemoveEmptyEntries, an input like "0,,1,0" still yields three parts, while fewer
            // than three makes the indexing below throw.
            string[] startPos = DebugConfig.GetString("General", "StartLocation", "0,1,0").Split(',', StringSplitOptions.RemoveEmptyEntries);

            gTmp.EnableVSync = DebugConfig.GetBool("General", "VSync", false);
            gTmp.UseSideStep = DebugConfig.GetBool("General", "UseSideStep", true);
            gTmp.CameraStartingLocation = new DVector3(Convert.ToDouble(startPos[0]), Convert.ToDouble(startPos[1]), Convert.ToDouble(startPos[2]));
            // The fly speed always starts at walking pace and is not read from config.
            gTmp.CameraFlySpeedPerSecond = Speed_Walk;
            gTmp.CameraMouseLookDamping = 300f;

            dTmp.DrawWireframe = DebugConfig.GetBool("Debug", "DrawWireframe", false);
            dTmp.EnableWaterMesh = DebugConfig.GetBool("Debug", "EnableWaterMesh", true);
            // Terrain LOD, PlanetCube and PlanetSmooth are fixed defaults rather than config
            // values, and ShowHoverMap keeps the struct default of false.
            dTmp.EnableTerrainLOD = true;
            dTmp.TerrainBoundingBoxes = DebugConfig.GetBool("Debug", "TerrainBoundingBoxes", false);
            dTmp.ModelClickBoundingBoxes = DebugConfig.GetBool("Debug", "ModelClickBoundingBoxes", false);
            dTmp.PlanetCube = false;
            dTmp.PlanetSmooth = false;

            int texArrayMake = 2;
            TextureTileCounts = new int[20];
            // All 20 texture slots tile twice.
            for (int i = 0; i < 20; i++) TextureTileCounts[i] = texArrayMake;

            Set_General = gTmp;
            Set_Debug = dTmp;

            Event_SettingsChanged = OnSettingsChanged;
        }

        internal void TriggerChangedEvent()
        {
            // Does nothing if no callback was supplied.
            Event_SettingsChanged?.Invoke();
        }
    }
}
