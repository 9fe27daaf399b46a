/*
 * Maps zone quad levels to level-of-detail rules. The constructor reads four level ids, three
 * diagonal thresholds and per-level load and render ranges from the debug config, using defaults
 * where needed, and builds one ZoneLoadRule per level. Callers then turn a bounding-box diagonal
 * into a level with GetLODZoneLevel, test a level with IsValidZone or IsAvatarZone, and pick a box
 * colour with ZoneBoundingBoxColor. Every query reads fields set during construction.
 */
namespace Galaxy.Viewer.Scene
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    internal class Controller_ZoneLOD
    {
        #region Configuration

        /// <summary>
        /// Level ids default to 0 through 3 and are the keys of mZoneRules, so if two are
        /// configured to the same value, the constructor's Add throws.
        /// </summary>
        internal int LOD_LEVEL_MICRO;
        internal int LOD_LEVEL_SMALL;
        internal int LOD_LEVEL_MEDIUM;
        internal int LOD_LEVEL_LARGE;

        /// <summary>
        /// Diagonal thresholds used by GetLODZoneLevel, with defaults 2, 10 and 100.
        /// </summary>
        internal float LOD_BDI_SMALL;
        internal float LOD_BDI_MEDIUM;
        internal float LOD_BDI_LARGE;

        /// <summary>
        /// Holds one rule per level id, filled in LoadLODRangeData; IsValidZone accepts only these
        /// keys.
        /// </summary>
        internal Dictionary<int, ZoneLoadRule> mZoneRules = new Dictionary<int, ZoneLoadRule>();

        #endregion

        internal Controller_ZoneLOD()
        {
            LoadLODRangeData();
        }

        private void LoadLODRangeData()
        {
            //First we define the level of Detail each zone is given.
            LOD_LEVEL_MICRO = Manager.Settings.DebugConfig.GetInteger("Zone", "LOD_LEVEL_MICRO", 0);
            LOD_LEVEL_SMALL = Manager.Settings.DebugConfig.GetInteger("Zone", "LOD_LEVEL_SMALL", 1);
            LOD_LEVEL_MEDIUM = Manager.Settings.DebugConfig.GetInteger("Zone", "LOD_LEVEL_MEDIUM", 2);
            LOD_LEVEL_LARGE = Manager.Settings.DebugConfig.GetInteger("Zone", "LOD_LEVEL_LARGE", 3);

            //Now define the LODs for each level
            LOD_BDI_SMALL = Manager.Settings.DebugConfig.GetFloat("Zone", "LOD_BDI_SMALL", 2f);
            LOD_BDI_MEDIUM = Manager.Settings.DebugConfig.GetFloat("Zone", "LOD_BDI_MEDIUM", 10f);
            LOD_BDI_LARGE = Manager.Settings.DebugConfig.GetFloat("Zone", "LOD_BDI_LARGE", 100f);

            //Now we define how far the render and loading event extend from the zone boundary.
            //These represent the percentage of the zone to add to the render distance
            float fRangeMicroLoad = Manager.Settings.DebugConfig.GetFloat("Zone", "RANGE_LOAD_MICRO", 1.4f);
            float fRangeSmallLoad = Manager.Settings.DebugConfig.GetFloat("Zone", "RANGE_LOAD_SMALL", 1.4f);
            float fRangeMediumLoad = Manager.Settings.DebugConfig.GetFloat("Zone", "RANGE_LOAD_MEDIUM", 1.4f);
            float fRangeLargeLoad = Manager.Settings.DebugConfig.GetFloat("Zone", "RANGE_LOAD_LARGE", 1.4f);

            float fRangeMicroRender = Manager.Settings.DebugConfig.GetFloat("Zone", "RANGE_RENDER_MICRO", 1.2f);
            float fRangeSmallRender = Manager.Settings.DebugConfig.GetFloat("Zone", "RANGE_RENDER_SMALL", 1.2f);
            float fRangeMediumRender = Manager.Settings.DebugConfig.GetFloat("Zone", "RANGE_RENDER_MEDIUM", 1.2f);
            float fRangeLargeRender = Manager.Settings.DebugConfig.GetFloat("Zone", "RANGE_RENDER_LARGE", 1.2f);

            // Each ZoneLoadRule throws if its load range is below its render range, so with the
            // defaults 1.4 and 1.2 every rule is accepted.
            mZoneRules.Add(LOD_LEVEL_MICRO, new ZoneLoadRule(fRangeMicroLoad, fRangeMicroRender));
            mZoneRules.Add(LOD_LEVEL_SMALL, new ZoneLoadRule(fRangeSmallLoad, fRangeSmallRender));
            mZoneRules.Add(LOD_LEVEL_MEDIUM, new ZoneLoadRule(fRangeMediumLoad, fRangeMediumRender));
            mZoneRules.Add(LOD_LEVEL_LARGE, new ZoneLoadRule(fRangeLargeLoad, fRangeLargeRender));
        }

        /// <summary>
        /// Determines whether we need to render the main gameplay scene around a particular zone.
        /// </summary>
        /// <param name="quadLevel"></param>
        /// <returns></returns>
        internal bool IsAvatarZone(int quadLevel)
        {
            // Only the large level counts, so with defaults only a quad level of 3 returns true.
            return (quadLevel == LOD_LEVEL_LARGE);
        }

        internal bool IsValidZone(int QuadLevel)
        {
            return mZoneRules.ContainsKey(QuadLevel);
        }

        internal Color ZoneBoundingBoxColor(int QuadLevel)
        {
            if (QuadLevel == LOD_LEVEL_MICRO) { return Color.LightGreen; }
            if (QuadLevel == LOD_LEVEL_SMALL) { return Color.Yellow; }
            if (QuadLevel == LOD_LEVEL_MEDIUM) { return Color.Red; }
            if (QuadLevel == LOD_LEVEL_LARGE) { return Color.MediumPurple; }

            // Levels that match none of the four configured ids fall back to white.
            return Color.White;
        }

        internal int GetLODZoneLevel(float bb_diagonal)
        {
            // Thresholds are checked largest first with strict greater-than, so the first one
            // exceeded wins: with defaults, 50 gives MEDIUM, exactly 10 gives SMALL, and 2 or less
            // gives MICRO.
            if (bb_diagonal > LOD_BDI_LARGE) { return LOD_LEVEL_LARGE; }
            if (bb_diagonal > LOD_BDI_MEDIUM) { return LOD_LEVEL_MEDIUM; }
            if (bb_diagonal > LOD_BDI_SMALL) { return LOD_LEVEL_SMALL; }
            else { return LOD_LEVEL_MICRO; }
        }
    }
}
