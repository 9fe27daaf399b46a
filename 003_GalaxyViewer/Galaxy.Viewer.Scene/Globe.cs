using System;
using System.Linq;
using System.Collections.Generic;

using Galaxy.Common.Assets;
using Galaxy.Common.Utils;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Input;

namespace Galaxy.Viewer.Scene
{
    internal class Globe
    {
        //All 6 faces of the globe
        private IEnumerable<QuadNode> GlobeFaces;

        //Shared terrain heightmap
        private readonly IHeightGenerator HeightGenerator;

        //Sunlight direction
        internal Vector3 SunDirection;

        //Rendering
        internal Delegate_DrawCommon Event_DrawTerrain;
        internal Delegate_DrawCommon Event_DrawBoundings;
        internal Delegate_DrawCommon Event_DrawPropLines;

        //Camera Altitude
        internal double CameraAltitude;

        //ID
        internal Guid PlanetID { get; }

        //Max zoom this globe is allowed
        internal int MaxQuadLevel { get; private set; }

        //XYZ Position of Planet Globe
        internal DVector3 PositionS { get; set; }

        //Radius of Planet Globe
        internal double Radius { get; private set; }

        //Texturing
        internal Guid Texture_Sand { get; set; }
        internal Guid Texture_Water { get; set; }
        internal Guid Texture_Grass { get; set; }
        internal Guid Texture_Rock { get; set; }
        internal Guid Texture_Snow { get; set; }
        internal Guid Texture_Detail { get; set; }

        //Shaders
        internal Effect Shader_Terrain { get; }
        internal Effect Shader_Water { get; }
        internal static int WaterThreshold = 7;

        internal Globe(Guid planetId, DVector3 positionS, double radius, IHeightGenerator generator)
        {
            PlanetID = planetId;
            PositionS = positionS;
            Radius = radius;

            //Default Sun Position
            SunDirection = new Vector3(0.7f, -0.3f, 0.0f);

            //Scale max depth to radius
            MaxQuadLevel = CalculateMaxQuadLevel(radius);

            //Store generator reference
            HeightGenerator = generator;

            //Clone asset effects for this instance of the class
            var terrainShader = Manager.Assets.GetAsset<Asset_Shader>(Manager.Assets.GetDefaultID.sha_terrain);
            var waterShader = Manager.Assets.GetAsset<Asset_Shader>(Manager.Assets.GetDefaultID.sha_water);

            // Each globe clones the shared effects so that setting its own texture parameters
            // never changes the asset's effect or another globe's.
            Shader_Terrain = terrainShader.GetEffect.Clone();
            Shader_Water = waterShader.GetEffect.Clone();
        }
        internal void UpdateTextures()
        {
            Shader_Terrain.Parameters["xTexture0"].SetValue(Manager.Assets.GetAsset<Asset_Texture>(Texture_Sand).GetTexture);
            Shader_Terrain.Parameters["xTexture1"].SetValue(Manager.Assets.GetAsset<Asset_Texture>(Texture_Grass).GetTexture);
            Shader_Terrain.Parameters["xTexture2"].SetValue(Manager.Assets.GetAsset<Asset_Texture>(Texture_Rock).GetTexture);
            Shader_Terrain.Parameters["xTexture3"].SetValue(Manager.Assets.GetAsset<Asset_Texture>(Texture_Snow).GetTexture);
            Shader_Terrain.Parameters["xTexture4"].SetValue(Manager.Assets.GetAsset<Asset_Texture>(Texture_Water).GetTexture);

            //Planet Settings
            if (Texture_Detail != Guid.Empty)
            {
                Shader_Terrain.Parameters["xTexDetail"].SetValue(Manager.Assets.GetAsset<Asset_Texture>(Texture_Detail).GetTexture);
            }

            //Asset_Shader_Water
            Shader_Water.Parameters["xTexture0"].SetValue(Manager.Assets.GetAsset<Asset_Texture>(Texture_Water).GetTexture);
        }
        private static int CalculateMaxQuadLevel(double dRadius)
        {
            int ZONE_MIN_DEPTH = 15;
            double radDist = 6371000 - 1737400;
            // Maps the radius linearly onto a depth range starting at 15. A radius of 1737400
            // gives 15, 4054200 gives 16 and 6371000 gives 17. Radii outside that range go below
            // 15 or above 17. Convert.ToInt32 rounds to the nearest integer, with halves going to
            // the even number.
            double radPercent = (2d / radDist) * (dRadius - 1737400);
            return Convert.ToInt32(ZONE_MIN_DEPTH + radPercent);
        }
        internal void SetCubeFaces(IEnumerable<QuadNode> faces)
        {
            // This assigns the textures, so the Texture_* ids must be set before this call. Until
            // it runs, GlobeFaces is null and the update, draw, pick and report loops would throw.
            GlobeFaces = faces;

            //Update Shader Textures
            UpdateTextures();
        }

        #region "Loop Update"
        internal void Update_Globe(DVector3 camLocationPS)
        {
            //Distance camera is from elevation 0 in PS (Planet Space)
            CameraAltitude = DVector3.Distance(DVector3.Zero, camLocationPS) - Radius;

            //Update the QuadTree Nodes
            foreach (QuadNode curFace in GlobeFaces)
            {
                curFace.LoopUpdate_SignificantMovement(camLocationPS);
            }

            //Update the neighbour's on each node
            foreach (QuadNode curFace in GlobeFaces)
            {
                // Neighbours are refreshed in a second pass, after every face has split or merged.
                // That way links across face edges see the final tree for this frame.
                curFace.UpdateNeighbour();
            }
        }
        #endregion

        #region "Draw"
        internal void Draw_Globe(CameraData camera)
        {
            //Globe terrain
            Event_DrawTerrain?.Invoke(camera);

            //Globe Bounding
            if (Manager.Settings.Set_Debug.TerrainBoundingBoxes)
            {
                Event_DrawBoundings?.Invoke(camera);
            }

            //Globe Props
            if (Event_DrawPropLines != null)
            {
                // Depth testing is turned off so prop lines draw over the terrain instead of being
                // hidden by it. Afterwards it is reset to Default, not to whatever state was set
                // before this call.
                Program.GameCore.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                Event_DrawPropLines(camera);
                Program.GameCore.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }
        #endregion

        #region "Collision"
        internal void GetMousePicks(ref List<MousePickResult> results)
        {
            //Traverse quad tree, collecting results that were picked on
            foreach (QuadNode curFace in GlobeFaces)
            {
                curFace.GetMousePicks(ref results);
            }
        }

        internal void GetRayCollisions(ref List<QuadNode> results, ref Ray ray)
        {
            //Traverse quad tree, collecting results that were picked on
            foreach (QuadNode curFace in GlobeFaces)
            {
                curFace.GetRayCollisions(ref results, ref ray);
            }
        }
        #endregion

        #region "Public Terrain"
        internal double GetGroundHeight(DVector3 PositionPS)
        {
            //Since we're in PS space, the center of the Planet is X=0, Y=0, Z=0. Using Normalize() will
            //give us a unit vector that points from the center of the polygon to our current position in space
            //we can then use this Normal Vector rotated on its X and Y axis representing the XY coordiantes on
            //the heightmap
            DVector3 normPosition = DVector3.Normalize(PositionPS);

            //The returned value is the height offset at this position
            var terResult = HeightGenerator.GetHeight(normPosition, 0, 8000, false);

            //Return the ground level... Planet.Radius + terResult.HeightOffset
            return (Radius + terResult);
        }
        #endregion
        
        #region "Debugging"
        internal void Debug_Report(QuadNodeReport report)
        {
            foreach (QuadNode curFace in GlobeFaces)
            {
                curFace.Debug_Report(report);
            }
        }
        #endregion
    }
}
