/*
 * Turns a screen mouse position into a pick. It builds a world-space ray from the camera, gathers
 * rough candidate hits from the avatar manager and the current planet, and resolves them nearest
 * first. A selected model's axis handle wins outright. Otherwise skinned mesh parts are drawn into
 * a half-resolution hover map, one colour-coded ID per part, and the pixel under the cursor is
 * read back; failing that, each candidate is tested accurately or accepted by its type.
 * CreateHoverMap must run before CheckMousePicker, because the render target it creates is drawn
 * into and read there.
 */
using Galaxy.Common.Utils;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Viewer.Input
{
    internal class MousePicker
    {
        /// <summary>
        /// Holds the last accepted candidate, and is set to null whenever CheckMousePicker finds
        /// nothing.
        /// </summary>
        internal MousePickResult GetPickResult { get; private set; }
        private Ray mouseRay;
        internal Ray GetPickRay
        {
            get { return mouseRay; }
        }

        internal const float PickDistanceMax = 500f;

        private RenderTarget2D RT_SceneHovers;
        private Rectangle Debug_DestRec;
        private Rectangle HoverMapSize;
        /// <summary>
        /// Opaque black, the same colour the hover map is cleared to, so non-skinned parts still
        /// hide what lies behind them through the depth buffer but carry no ID of their own.
        /// </summary>
        private Vector4 BlankHoverColor;

        internal MousePicker()
        {
            BlankHoverColor = new Vector4(0, 0, 0, 1);
        }

        /// <summary>
        /// Returns true and sets GetPickResult when a candidate is accepted; the ray is rebuilt
        /// first so this call works from the current cursor and camera.
        /// </summary>
        internal bool CheckMousePicker(Point MousePos)
        {
            SetPickRay(MousePos.ToVector2());
           

            List<MousePickResult> PickResults = new List<MousePickResult>();

            Manager.Avatar.GetPlayerMousePicks_Rough(ref PickResults);            
            Manager.Scene.CurrentPlanet.GetMousePicks_Rough(ref PickResults);

            if (PickResults.Count > 0)
            {
                // Sorted by Pick_Distance ascending, so every stage below prefers the nearest
                // candidate.
                MousePickResult[] PickArray = PickResults.OrderBy(o => o.Pick_Distance).ToArray();

                foreach (MousePickResult PickResult in PickArray)
                {
                    // An axis handle on the selected model (any axis other than Enum_Axis.All)
                    // takes priority over geometry in front of it, so the first such hit is
                    // returned without any drawing.
                    if (PickResult.Pick_Type == Enum_MousePickType.PickModelSelected && PickResult.Pick_Axis != Enum_Axis.All)
                    {
                        GetPickResult = PickResult;
                        return true;
                    }
                }

                // Binds and clears the hover render target, so the part draws below land there
                // until HoverMap_Sample unbinds it.
                HoverMap_Reset();

                // IDs start at 50 and rise by one per skinned part drawn; for example the third
                // skinned part gets 52.
                int ID = 50;

                foreach (MousePickResult PickResult in PickArray)
                {
                    if (PickResult.Pick_Base != null)
                    {
                        // Models with load errors are skipped entirely and never appear in the
                        // hover map.
                        if (PickResult.Pick_Base.LoadErrors <= 0)
                        {
                            foreach (BaseMesh mesh in PickResult.Pick_Base.GetMeshList)
                            {
                                Matrix meshWorld = PickResult.Pick_Base.GetMeshWorldMatrix(mesh.MeshOffset);

                                foreach (BaseMeshPart meshPart in mesh.GetParts)
                                {

                                    // Only skinned parts get an ID and a MousePickPart entry; the
                                    // others are drawn in blank colour so they can still occlude.
                                    if (meshPart.AssetGeometry.Skinned)
                                    {
                                        MousePickPart MousePart = new MousePickPart(ID, meshPart);

                                        Vector4 IDVect = GalaxyMathHelper.ClickMapIDToVector(ID);

                                        meshPart.DrawPartToHoverMap(Manager.Cameras.GetCameraData, meshWorld, IDVect);
                                        PickResult.Pick_PartList.Add(MousePart);

                                        ID++;
                                    }
                                    else
                                    {
                                        meshPart.DrawPartToHoverMap(Manager.Cameras.GetCameraData, meshWorld, BlankHoverColor);
                                    }

                                    


                                }
                            }
                        }                      
                    }
                }


                // Decodes the colour under the cursor back into an ID; a value of zero or less is
                // treated as no part.
                int PixelID = GalaxyMathHelper.ColourToClickMapID(HoverMap_Sample(MousePos).ToVector4());


                if (PixelID > 0)
                {
                    foreach (MousePickResult PickResult in PickArray)
                    {
                        foreach (MousePickPart MousePart in PickResult.Pick_PartList)
                        {
                            // The sampled ID is matched against the parts recorded above, and the
                            // owning candidate gets its part and mesh filled in.
                            if (MousePart.Pick_HoverMapID == PixelID)
                            {
                                PickResult.Pick_Part = MousePart.Pick_Part;
                                PickResult.Pick_Mesh = MousePart.Pick_Part.ParentMesh;

                                GetPickResult = PickResult;

                                return true;

                            }
                        }
                    }
                }





                // Fallback when no recorded part is under the cursor: candidates are walked
                // nearest first and the first to pass its type's test is accepted, with landscape
                // and seed hits needing no further test.
                foreach (MousePickResult PickResult in PickArray)
                {
                    if (PickResult.Pick_Type == Enum_MousePickType.PickModel || PickResult.Pick_Type == Enum_MousePickType.PickModelSelected)
                    {
                        if (PickResult.Pick_Model.TestMousePick_Accurate(PickResult))
                        {
                            GetPickResult = PickResult;
                            return true;
                        }
                    }
                    else if (PickResult.Pick_Type == Enum_MousePickType.PickAvatarAttach)
                    {
                        if (Manager.Avatar.PlayerAvatar.AttachTestMousePick_Accurate(PickResult))
                        {
                            GetPickResult = PickResult;
                            return true;
                        }
                    }
                    else if(PickResult.Pick_Type == Enum_MousePickType.PickLandscape)
                    {
                        GetPickResult = PickResult;
                        return true;
                    }
                    else if(PickResult.Pick_Type == Enum_MousePickType.PickModelSeed)
                    {
                        GetPickResult = PickResult;
                        return true;
                    } 
                }


                // Candidates existed but none of them passed any stage.
                GetPickResult = null;

                return false;
            }

         GetPickResult = null;
         return false;
        }

        /// <summary>
        /// Unprojects the cursor at depth 0 (the near plane) and at 0.5; the normalised difference
        /// of the two world points is the ray direction, and the near-plane point is its origin.
        /// </summary>
        internal void SetPickRay(Vector2 mouseLocation)
        {
            CameraData cameraData = Manager.Cameras.GetCameraData;
            Vector3 pickRayStart = Program.GameCore.GraphicsDevice.Viewport.Unproject(new Vector3(mouseLocation, 0.0f), cameraData.Projection, cameraData.View, Matrix.Identity);
            Vector3 pickRayEnd = Program.GameCore.GraphicsDevice.Viewport.Unproject(new Vector3(mouseLocation, 0.5f), cameraData.Projection, cameraData.View, Matrix.Identity) - pickRayStart;
            pickRayEnd.Normalize();
            mouseRay = new Ray(pickRayStart, pickRayEnd);
        }

        internal float? IntersectDistance(BoundingBox bBox)
        {
            return mouseRay.Intersects(bBox);
        }

        internal float? IntersectDistance(BoundingSphere bSphere)
        {
            return mouseRay.Intersects(bSphere);
        }

        /// <summary>
        /// Möller–Trumbore ray/triangle test: result is the distance along the ray to the hit, or
        /// null on a miss.
        /// </summary>
        internal static void RayIntersectsTriangle(ref Ray ray, ref Vector3 vertex1, ref Vector3 vertex2, ref Vector3 vertex3, out float? result)
        {
            Vector3 edgeVector1, edgeVector2;
            Vector3.Subtract(ref vertex2, ref vertex1, out edgeVector1);
            Vector3.Subtract(ref vertex3, ref vertex1, out edgeVector2);

            Vector3 directionCrossEdge2;
            Vector3.Cross(ref ray.Direction, ref edgeVector2, out directionCrossEdge2);

            float determinant;
            Vector3.Dot(ref edgeVector1, ref directionCrossEdge2, out determinant);

            // Only a clearly negative determinant continues, so rays parallel to the triangle and
            // triangles whose winding gives a positive determinant both count as misses.
            if (determinant > -1E-45F)
            {
                result = null;
                return;
            }

            float inverseDeterminant = 1.0f / determinant;

            Vector3 distanceVector;
            Vector3.Subtract(ref ray.Position, ref vertex1, out distanceVector);

            var triangleU = Vector3.Dot(distanceVector, directionCrossEdge2);
            triangleU *= inverseDeterminant;

            // u and v are barycentric weights, and the hit lies inside the triangle only when both
            // are non-negative and u + v is at most 1; for example, u = 0.3 and v = 0.8 sum to 1.1
            // and are rejected.
            if (triangleU < 0 || triangleU > 1)
            {
                result = null;
                return;
            }

            Vector3 distanceCrossEdge1;
            Vector3.Cross(ref distanceVector, ref edgeVector1, out distanceCrossEdge1);

            float triangleV;
            Vector3.Dot(ref ray.Direction, ref distanceCrossEdge1, out triangleV);
            triangleV *= inverseDeterminant;

            if (triangleV < 0 || triangleU + triangleV > 1)
            {
                result = null;
                return;
            }

            // Compute the distance along the ray to the triangle.
            float rayDistance;
            Vector3.Dot(ref edgeVector2, ref distanceCrossEdge1, out rayDistance);
            rayDistance *= inverseDeterminant;

            // Rejects hits behind the ray origin.
            if (rayDistance < 0)
            {
                result = null;
                return;
            }

            result = rayDistance;
        }

        internal Vector3 GetRayPlaneIntersectionPoint(Plane plane)
        {
            float? result = mouseRay.Intersects(plane);

            // A miss yields Vector3.Zero; a hit is the ray origin plus the direction times the
            // intersection distance.
            if (!result.HasValue) { return Vector3.Zero; }

            return mouseRay.Position + (mouseRay.Direction * result.Value);
        }


        internal void CreateHoverMap(Rectangle screenBounds)
        {
            // Half the screen size in each dimension, which is why HoverMap_Sample halves the
            // mouse coordinates: a 1920x1080 screen gives 960x540, and mouse (800, 600) samples
            // pixel (400, 300). The depth buffer lets nearer parts overwrite farther ones.
            HoverMapSize = new Rectangle(0, 0, screenBounds.Width / 2, screenBounds.Height / 2);
            RT_SceneHovers = new RenderTarget2D(UIGlobals.GFXDivice, HoverMapSize.Width, HoverMapSize.Height, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);

            // Sets the debug preview to a quarter of the hover map's size, placed near the
            // top-left of the screen.
            Debug_DestRec = new Rectangle(50, 100, HoverMapSize.Width / 4, HoverMapSize.Height / 4);
        }

        private void HoverMap_Reset()
        {
            UIGlobals.GFXDivice.SetRenderTarget(RT_SceneHovers);
            UIGlobals.GFXDivice.DepthStencilState = DepthStencilState.Default;
            // Clears to opaque black, matching BlankHoverColor.
            UIGlobals.GFXDivice.Clear(Color.Black);
        }

        private Color HoverMap_Sample(Point MousePos)
        {
            // Unbinds the target so its contents can be read back and later drawing goes to the
            // back buffer again.
            UIGlobals.GFXDivice.SetRenderTarget(null);

            // Copies the whole hover map to the CPU on every sample, not just the one pixel
            // needed.
            Color[] colors = GetPixels(RT_SceneHovers);

            

            return GetPixel(colors, MousePos.X / 2, MousePos.Y / 2, HoverMapSize.Width);
        }

        internal void HoverMap_DebugRender()
        {
            if (Manager.Settings.Set_Debug.ShowHoverMap)
            {
                UIGlobals.SpriteBatchAlpha.Begin();
                UIGlobals.SpriteBatchAlpha.Draw(RT_SceneHovers, Debug_DestRec, HoverMapSize, Color.White);
                UIGlobals.SpriteBatchAlpha.End();
            }
  
        }

        /// <summary>
        /// Colour data is row-major, so pixel (x, y) sits at index x + y * width.
        /// </summary>
        private Color GetPixel(Color[] colors, int x, int y, int width)
        {
            return colors[x + y * width];
        }

        private Color[] GetPixels(Texture2D texture)
        {
            Color[] colours = new Color[texture.Width * texture.Height];
            texture.GetData(colours);
            return colours;
        }
    }
}
