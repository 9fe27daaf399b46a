using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Framework.Content.Pipeline.Builder;

namespace Galaxy.Common.Assets.Imports
{
    /// <summary>
    /// Builds a source file into XNB content with the MonoGame content pipeline, in a working folder under Content/Temp,
    /// and keeps the upload jobs of the assets made from it
    /// </summary>
    public abstract class ImportBase
    {
        public string S_Importer;
        public string S_Processor;
        protected readonly OpaqueDataDictionary _processorParams;

        public DebugLogger Logger;
        public string ErrorMsg;
        public ContentManager ContentManager;

        /// <summary>
        /// Absolute path of the Content folder
        /// </summary>
        public string Path_Base;
        /// <summary>
        /// Working folder relative to the Content folder: Temp/JobRef/
        /// </summary>
        public string Path_WorkingDir;
        /// <summary>
        /// Content manager name of the built XNB
        /// </summary>
        public string Path_TempRelative;
        /// <summary>
        /// Absolute path of the built XNB
        /// </summary>
        public string Path_TempFull;

        public Guid JobRef;
        public string JobName;
        protected ImportOverrides mOverrides;
        public PipelineBuildEvent BuildEvent;

        public Dictionary<Guid, AssetUploadJob> ImportedItems;
        public AssetUploadJob UploadJob_Main;
        public int OverrideIDCount;

        protected readonly Enum_AssetType ImportType;

        protected ImportBase(string appPath, ContentManager content, Enum_AssetType importType, DebugLogger logger)
        {
            Path_Base = appPath + "Content" + Path.DirectorySeparatorChar;
            ContentManager = content;
            ImportType = importType;
            Logger = logger;
            _processorParams = new OpaqueDataDictionary();
            ImportedItems = new Dictionary<Guid, AssetUploadJob>();
            NewJob();
        }

        private void NewJob()
        {
            JobRef = Guid.NewGuid();
            Path_WorkingDir = "Temp" + Path.DirectorySeparatorChar + JobRef.ToString("N") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Builds the source file into the working folder
        /// </summary>
        /// <param name="sourcePath">Absolute path of the source file</param>
        /// <returns>TRUE when the XNB was built</returns>
        public virtual bool Import(string sourcePath)
        {
            string workingDir = Path_Base + Path_WorkingDir;
            Directory.CreateDirectory(workingDir);

            mOverrides = new ImportOverrides(Path.GetDirectoryName(sourcePath));
            mOverrides.ReadOverrides();

            JobName = Path.GetFileNameWithoutExtension(sourcePath);
            Path_TempFull = workingDir + JobName + ".xnb";
            Path_TempRelative = Path_WorkingDir + JobName;

            PipelineManager pipeline = new PipelineManager(Path.GetDirectoryName(sourcePath), workingDir, workingDir)
            {
                Platform = TargetPlatform.DesktopGL,
                Profile = GraphicsProfile.HiDef,
                RethrowExceptions = true
            };
            BuildEvent = pipeline.BuildContent(sourcePath, Path_TempFull, S_Importer, S_Processor, _processorParams);

            Logger?.AddLine("Built", Path_TempFull);
            return File.Exists(Path_TempFull);
        }

        /// <summary>
        /// Starts a new job: new working folder, no imported items
        /// </summary>
        public virtual void ResetImporter()
        {
            ImportedItems.Clear();
            UploadJob_Main = null;
            OverrideIDCount = 0;
            BuildEvent = null;
            ErrorMsg = null;
            NewJob();
        }

        public AssetUploadJob CreateUploadJob(Enum_AssetType assetType, ushort formatVersion, string path, Guid targetFolder)
        {
            AssetUploadJob job = new AssetUploadJob(Guid.NewGuid(), path, assetType, formatVersion)
            {
                InventoryName = Path.GetFileNameWithoutExtension(path),
                TargetInventoryFolder = targetFolder
            };
            UpdateUploadJob(job, path);
            return job;
        }

        /// <summary>
        /// Reads the file again into the job: data, hash and size
        /// </summary>
        public void UpdateUploadJob(AssetUploadJob job, string path)
        {
            job.AssetTempPath = path;
            job.AssetByteData = File.ReadAllBytes(path);
            job.AssetHash = Convert.ToHexString(SHA256.HashData(job.AssetByteData));
            job.DiskSize = job.AssetByteData.Length;
        }

        public void ClearTemp()
        {
            if (Directory.Exists(Path_Base + Path_WorkingDir))
            {
                Directory.Delete(Path_Base + Path_WorkingDir, true);
            }
        }

        public void DeleteFileFromWorkingDir(string fileName)
        {
            File.Delete(Path_Base + Path_WorkingDir + fileName);
        }
    }
}
