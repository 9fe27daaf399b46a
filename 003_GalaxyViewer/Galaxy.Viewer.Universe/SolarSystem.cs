/*
 * Builds a Planet for each planet in a solar system response, keyed by PlanetID, and owns the
 * star's globe, which sits at the origin. CreateStarGlobe must run before
 * LoopUpdate_SignificantMovement, which updates the star globe and then forwards the update to
 * each planet.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Universe;


namespace Galaxy.Viewer.Universe
{
    internal class SolarSystem
    {
        internal Guid StarID { get; }

        internal NetData_Star StarData { get; }


        internal Globe StarGlobe { get; set; }

        internal Dictionary<Guid, Planet> PlanetList { get; }


        #region Creation, Destroying


        internal SolarSystem(NetResponse_SolarSystem pSolarSystem)
        {
            StarID = pSolarSystem.StarData.StarID;
            StarData = pSolarSystem.StarData;
            PlanetList = new Dictionary<Guid, Planet>();

            // Dictionary.Add throws on a duplicate PlanetID in the response.
            foreach (var planGen in pSolarSystem.PlanetData) { PlanetList.Add(planGen.PlanetID, new Planet(this, planGen)); }
        }


        internal void CreateStarGlobe()
        {
            Manager.Developer.Planet_AddStatObject(Guid.Empty, "STAR");

            //Vanilla starsize
            double meterSize = 11991517.241379310344827586206897;

            // The star globe has no owning planet and uses Guid.Empty, matching the stat object
            // registered above.
            StarGlobe = Manager.Scene.CreateGlobe(null, Guid.Empty, DVector3.Zero, meterSize);
        }
        #endregion
       

        
        #region Loop Callbacks


        internal void LoopUpdate_SignificantMovement(GameTime gTime)
        {
            // Because the star sits at the origin, the avatar's absolute position is already
            // relative to it. Planets subtract their own globe position instead.
            StarGlobe.Update_Globe(Manager.Avatar.PlayerAvatar.AvatarPositionS);

            foreach (var p in PlanetList.Values) { p.LoopUpdate_SigMove(gTime); }
        }
        #endregion
    }
}
