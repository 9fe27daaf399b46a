using System;
using System.IO;
using System.Linq;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Imports;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Galaxy.Tests.Viewer;
using Xunit;

namespace Galaxy.Tests.Assets
{
    /// <summary>
    /// The importers turn source files into assets ready for upload, on the viewer's graphics device
    /// </summary>
    [Collection("Viewer")]
    public class ImportTests : IDisposable
    {
        private readonly string AppPath;
        private readonly ViewerFixture viewer;
        private readonly Game game;

        public ImportTests(ViewerFixture viewer)
        {
            this.viewer = viewer;
            game = viewer.Started();
            // xunit makes a new instance per test, so each test gets its own folder. The trailing
            // separator is there because paths are built by plain concatenation.
            AppPath = Path.Combine(Path.GetTempPath(), "galaxy-import-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(AppPath + "Content");
        }

        public void Dispose()
        {
            Directory.Delete(AppPath, true);
        }

        [Fact]
        public void ImportTexture_BuildsPngIntoTextureOfItsSize()
        {
            viewer.OnLoop(() =>
            {
                string pngPath = AppPath + "brick.png";
                using (Texture2D source = new Texture2D(game.GraphicsDevice, 20, 12))
                using (FileStream file = File.Create(pngPath))
                {
                    // 20 × 12 = 240 pixels. A non-square size makes a swapped width and height
                    // fail the asserts.
                    source.SetData(Enumerable.Repeat(Color.Red, 20 * 12).ToArray());
                    source.SaveAsPng(file, 20, 12);
                }

                ContentManager content = new ContentManager(game.Services, AppPath + "Content");
                ImportTexture importer = new ImportTexture(AppPath, content, true, true);

                Assert.True(importer.Import(pngPath));
                Assert.Equal(20, importer.Texture_XNB.Width);
                Assert.Equal(12, importer.Texture_XNB.Height);
                AssetUploadJob job = Assert.Single(importer.ImportedItems.Values);
                Assert.Equal(Enum_AssetType.Texture, job.AssetType);
                Assert.Equal(Constants.FolderTexture, job.TargetInventoryFolder);
                // The upload job carries exactly the bytes of the built temp file.
                Assert.Equal(File.ReadAllBytes(importer.Path_TempFull), job.AssetByteData);

                importer.ClearTemp();
                Assert.False(Directory.Exists(importer.Path_Base + importer.Path_WorkingDir));
            });
        }

        [Fact]
        public void ImportModel_BuildsObjIntoGeometryAndModelAssets()
        {
            viewer.OnLoop(() =>
            {
                string objPath = AppPath + "ramp.obj";
                // Three vertices, one normal (0 0 1), three UVs and one face. OBJ indices start at
                // 1. There is no material, so the blank material is expected on the part.
                File.WriteAllText(objPath, "v 0 0 0\nv 2 0 0\nv 0 1 0\nvn 0 0 1\nvt 0 0\nvt 1 0\nvt 0 1\nf 1/1/1 2/2/1 3/3/1\n");
                Guid blankMaterial = Guid.NewGuid();
                ImportModel importer = new ImportModel(blankMaterial, AppPath, new ContentManager(game.Services, AppPath + "Content"), null);

                // ErrorMsg becomes the failure message if the import fails.
                Assert.True(importer.Import(objPath), importer.ErrorMsg);
                importer.BuildPreviewModel();

                AssetUploadJob geometryJob = Assert.Single(importer.ImportedItems.Values, j => j.AssetType == Enum_AssetType.Geometry);
                Asset_Geometry geometry = new Asset_Geometry(geometryJob.FinalID);
                new IO_Model().Read_Geometry(geometry, File.ReadAllBytes(geometryJob.AssetTempPath));
                Assert.Equal(1, geometry.PrimCount);
                Assert.Equal(3, geometry.NumVertices);
                Assert.All(geometry.arrVerts, v => Assert.Equal(Vector3.UnitZ, v.Normal));

                Asset_Model model = new Asset_Model(importer.JobRef);
                new IO_Model().Read_Model(model, File.ReadAllBytes(importer.ImportedItems[importer.JobRef].AssetTempPath));
                SubAsset_ModelMeshPart part = Assert.Single(Assert.Single(model.GetMeshes).GetParts);
                // The part's indexes must lead, through the model's tables, to the geometry job's
                // FinalID and the blank material passed in.
                Assert.Equal(geometryJob.FinalID, model.UniqueGeometries[part.GeometryIndex]);
                Assert.Equal(blankMaterial, model.UniqueMaterials[part.MaterialIndex]);
            });
        }

        /// <summary>
        /// Each frame holds 9 values: Hips' 6 channels, then Chest's 3. With Frame Time 0.5, the
        /// second frame is at 0.5. End Site adds no bone.
        /// </summary>
        private const string Bvh = @"HIERARCHY
ROOT Hips
{
  OFFSET 0.0 10.0 0.0
  CHANNELS 6 Xposition Yposition Zposition Zrotation Xrotation Yrotation
  JOINT Chest
  {
    OFFSET 0.0 5.0 0.0
    CHANNELS 3 Zrotation Xrotation Yrotation
    End Site
    {
      OFFSET 0.0 4.0 0.0
    }
  }
}
MOTION
Frames: 2
Frame Time: 0.5
0 0 0 0 0 0 0 0 0
1 2 3 90 90 0 0 90 0
";

        [Fact]
        public void ImportAnimation_ReadsBonesAndKeyframesOfBvh()
        {
            string bvhPath = AppPath + "wave.bvh";
            File.WriteAllText(bvhPath, Bvh);
            // This import runs outside OnLoop and is given null for both later arguments.
            ImportAnimation importer = new ImportAnimation(AppPath, null, null);

            Assert.True(importer.Import(bvhPath));
            AssetUploadJob job = importer.ImportedItems[importer.JobRef];
            Assert.Equal(Enum_AssetType.Animation, job.AssetType);
            // The inventory name is the file name without its extension.
            Assert.Equal("wave", job.InventoryName);
            Assert.Equal(Constants.FolderAnimation, job.TargetInventoryFolder);

            Asset_Animation animation = new Asset_Animation(importer.JobRef);
            // The animation file sits in the working folder, named after JobRef in "N" format with
            // the .gxa extension.
            new IO_Animation().Read_Animation(animation, File.ReadAllBytes(importer.Path_Base + importer.Path_WorkingDir + importer.JobRef.ToString("N") + ".gxa"));
            Assert.Equal(new[] { "Hips", "Chest" }, animation.Bones.Select(b => b.Name));
            // Two frames give two keyframes per bone.
            Assert.All(animation.Bones, b => Assert.Equal(2, b.Keyframes.Count));

            // Second frame for Hips: position channels 1 2 3 plus OFFSET 0 10 0 give (1, 12, 3).
            // Rotation is Z 90, X 90, Y 0. X first leaves UnitX as it is, then Z 90 turns it to
            // UnitY; Z first would end at UnitZ.
            Asset_Animation.Keyframe hips = animation.Bones[0].Keyframes[1];
            Assert.Equal(0.5f, hips.Time);
            Assert.Equal(new Vector3(1, 12, 3), hips.Translation);
            // Rotations apply in channel order as BVH reads them: Y first, then X, then Z
            Assert.True(Vector3.Distance(Vector3.UnitY, Vector3.Transform(Vector3.UnitX, hips.Rotation)) < 1e-5f);
            // Chest has no position channels, so its translation is just its OFFSET. X 90 takes
            // UnitY to UnitZ.
            Asset_Animation.Keyframe chest = animation.Bones[1].Keyframes[1];
            Assert.Equal(new Vector3(0, 5, 0), chest.Translation);
            Assert.True(Vector3.Distance(Vector3.UnitZ, Vector3.Transform(Vector3.UnitY, chest.Rotation)) < 1e-5f);
        }

        [Fact]
        public void ImportAnimation_FailsWithMessageOnBrokenBvh()
        {
            string bvhPath = AppPath + "broken.bvh";
            // The file is cut just before MOTION, so the hierarchy parses but the frames are
            // missing.
            File.WriteAllText(bvhPath, Bvh.Substring(0, Bvh.IndexOf("MOTION")));
            ImportAnimation importer = new ImportAnimation(AppPath, null, null);

            Assert.False(importer.Import(bvhPath));
            Assert.Contains("ended early", importer.ErrorMsg);
            // A failed import queues no upload job.
            Assert.Empty(importer.ImportedItems);
        }
    }
}
