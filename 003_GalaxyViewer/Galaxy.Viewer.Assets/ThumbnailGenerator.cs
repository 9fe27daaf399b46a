/*
 * Renders a source texture into a square render target of the size given at construction, saves it
 * as a PNG temp file, imports that file and uploads the first imported asset job. GenerateSafe
 * records the job ID, source and callback, then queues GenerateThumb on the task queue's loop
 * update so the drawing runs there. The callback gets this generator as RequestObject either when
 * the import fails or when the matching upload response arrives. FinalAssetID stays Guid.Empty
 * unless the upload succeeded, and Dispose clears the importer's temp data.
 */
using System;
using System.IO;
using System.Linq;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Imports;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Assets
{
	internal class ThumbnailGenerator : IDisposable
	{
		#region Internal Vars/Fields

		private ImportTexture AssetImporter;

		internal Guid JobID;
		internal Guid FinalAssetID;
		private Guid UploadRequestID;

		/// <summary>
		/// Width and height in pixels of the square thumbnail.
		/// </summary>
		private readonly int ThumbSize;

		private Texture2D SourceImage;

		private TaskQueueDelegate Callback;

		#endregion Internal Vars/Fields

		#region Constructor(s)

		internal ThumbnailGenerator(int size)
		{
			ThumbSize = size;
			// Guid.Empty means no uploaded asset, which is what callers see after a failed import
			// or upload.
			FinalAssetID = Guid.Empty;
		}

		#endregion Constructor(s)

		#region Member Functions

		internal void GenerateSafe(Guid requestID, Texture2D sourceImage, TaskQueueDelegate callback)
		{
			JobID = requestID;
			SourceImage = sourceImage;
			Callback = callback;

			Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(GenerateThumb));
		}

		private void GenerateThumb(BaseTaskEventArgs e)
		{
			// Resize to defined size
			RenderTarget2D resizedImage = new(UIGlobals.GFXDivice, ThumbSize, ThumbSize, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);

			Manager.GUI.GraphicsDevice.SetRenderTarget(resizedImage);
			Manager.GUI.GraphicsDevice.Clear(Color.DarkGray);
			// The whole source is stretched to the target bounds with point sampling, so a 512x256
			// source at size 128 becomes 128x128 and loses its aspect ratio.
			UIGlobals.SpriteBatchAlpha.Begin(SpriteSortMode.Deferred, UIGlobals.Blend_Alpha, UIGlobals.Sampler_Point, DepthStencilState.None, null, null, null);
			UIGlobals.SpriteBatchAlpha.Draw(SourceImage, resizedImage.Bounds, SourceImage.Bounds, Color.White);
			UIGlobals.SpriteBatchAlpha.End();
			// Restores the default target so later draws no longer go into the thumbnail.
			Manager.GUI.GraphicsDevice.SetRenderTarget(null);


			// now save to file
			string tempPath = BaseUtils.AssemblyPath + "Content" + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar
				+ Guid.NewGuid().ToString("N") + ".tmp";

			using (Stream outStream = File.OpenWrite(tempPath))
			{
				resizedImage.SaveAsPng(outStream, ThumbSize, ThumbSize);
			}

			// now upload the thumb
			AssetImporter = new(BaseUtils.AssemblyPath, Program.GameCore.Content, false, false);

			if (AssetImporter.Import(tempPath))
			{
				if (File.Exists(tempPath))
				{
					File.Delete(tempPath);
				}

				// Only the first imported job is uploaded.
				AssetUploadJob job = AssetImporter.ImportedItems.Values.First();
				UploadRequestID = job.RequestID;
				Manager.Assets.Asset_Upload(job, OnAssetUploadResponse);
			}
			else
			{
				Callback?.Invoke(new BaseTaskEventArgs { RequestObject = this });
			}
		}

		private void OnAssetUploadResponse(BaseTaskEventArgs e)
		{
			// Responses for other tasks are ignored, so the callback fires once, for this upload
			// only.
			if (UploadRequestID == e.TaskID)
			{
				AssetUploadJob job = AssetImporter.ImportedItems[e.TaskID];
				if (job.UploadState == Common.Assets.Enum_UploadState.upload_success)
				{
					FinalAssetID = job.FinalID;
				}

				Callback?.Invoke(new BaseTaskEventArgs { RequestObject = this });
			}
		}

		public void Dispose()
		{
			if (AssetImporter != null)
			{
				AssetImporter.ClearTemp();
				AssetImporter = null;
			}
		}

		#endregion Member Functions
	}
}
