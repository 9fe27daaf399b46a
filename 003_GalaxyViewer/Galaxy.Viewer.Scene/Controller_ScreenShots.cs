/*
 * Captures the scene into an off-screen target and can upload the capture as a texture asset.
 * TakeSnapshot queues DoScreenShot on the loop update, which draws the screenshot draw events into
 * the target and hands it to the callback. UploadTextureAsset writes the target to a PNG in a
 * temporary screenshot folder, imports it and uploads the first imported item, reporting through
 * OnUploadComplete. Both paths share one Callback field, so the most recently set callback
 * receives the result.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Imports;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using System.Linq;

namespace Galaxy.Viewer.Scene
{
	class Controller_ScreenShots : IDisposable
	{
		private Rectangle ImageSize;
		internal RenderTarget2D RT_Screenshot;
		private TaskQueueDelegate Callback;
		private readonly string ScreenshotDir;
		private string PngFilePath;
		private readonly ImportTexture AssetImporter;
		private readonly bool CreateInventory;
		private string LocationName;

		internal Controller_ScreenShots(Rectangle imageSize) : this(imageSize, string.Empty, false)
		{ }

		internal Controller_ScreenShots(Rectangle imageSize, string locationName, bool forInventory)
		{
			ImageSize = imageSize;
			CreateInventory = forInventory;
			LocationName = locationName;
			if (LocationName == string.Empty)
			{
				// An empty name becomes a 32-digit hex GUID, giving the instance its own file
				// name.
				LocationName = Guid.NewGuid().ToString("N");
			}
			// PreserveContents keeps the capture after the device switches back to the back
			// buffer, so a later SaveAsPng still reads it.
			RT_Screenshot = new RenderTarget2D(UIGlobals.GFXDivice, ImageSize.Width, ImageSize.Height, false,
				SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);

			ScreenshotDir = BaseUtils.AssemblyPath + "Content" + Path.DirectorySeparatorChar + "Temp"
				+ Path.DirectorySeparatorChar + "Screenshots" + Path.DirectorySeparatorChar;

			if (!Directory.Exists(ScreenshotDir))
			{
				Directory.CreateDirectory(ScreenshotDir);
			}

			AssetImporter = new ImportTexture(BaseUtils.AssemblyPath, Program.GameCore.Content, forInventory, false);
		}

		internal void TakeSnapshot(TaskQueueDelegate callback)
		{
			Callback = callback;
			Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(DoScreenShot));
		}

		private void DoScreenShot(BaseTaskEventArgs e)
		{
			UIGlobals.GFXDivice.SetRenderTarget(RT_Screenshot);
			UIGlobals.GFXDivice.Clear(Color.Black);

			// The projection is switched to 4:3 for the capture and restored to the display aspect
			// ratio afterwards.
			Manager.Cameras.CreateProjectionMatrix(4.0f / 3.0f);
			Manager.TaskEvents.TriggerScreenShotDrawEvents();
			
			UIGlobals.GFXDivice.SetRenderTarget(null);
			Manager.Cameras.CreateProjectionMatrix(UIGlobals.GFXDivice.DisplayMode.AspectRatio);
			e.RequestObject = RT_Screenshot;
			Callback?.Invoke(e);
		}

		internal void UploadTextureAsset(TaskQueueDelegate callback)
		{
			UploadTextureAsset(callback, string.Empty);
		}

		internal void UploadTextureAsset(TaskQueueDelegate callback, string locationName)
		{
			Callback = callback;
			if (locationName != string.Empty)
			{
				LocationName = locationName;
			}
			//delete the old png
			if (PngFilePath != string.Empty && File.Exists(PngFilePath))
			{
				File.Delete(PngFilePath);
			}
			PngFilePath = ScreenshotDir + LocationName + ".png";
			using (Stream stream = File.OpenWrite(PngFilePath))
			{
				RT_Screenshot.SaveAsPng(stream, ImageSize.Width, ImageSize.Height);
			}
			// When Import returns false, nothing is uploaded and the callback is not invoked.
			if (AssetImporter.Import(PngFilePath))
			{
				Manager.Assets.Asset_Upload(AssetImporter.ImportedItems.Values.First(), OnUploadComplete);
			}
		}

		private void OnUploadComplete(BaseTaskEventArgs e)
		{
			// The completed task's ID is the key of its job in ImportedItems; inventory mode also
			// refreshes the texture folder.
			AssetUploadJob uploadJob = AssetImporter.ImportedItems[e.TaskID];
			if (CreateInventory)
			{
				Manager.Inventory.RefreshFolder(Constants.FolderTexture);
			}
			e.RequestObject = uploadJob;
			Callback?.Invoke(e);
		}

		public void Dispose()
		{
			if (RT_Screenshot.IsDisposed == false)
			{
				RT_Screenshot.Dispose();
			}
			RT_Screenshot = null;
			// The PNG written by the last upload is deleted along with the target.
			if (PngFilePath != string.Empty && File.Exists(PngFilePath))
			{
				File.Delete(PngFilePath);
			}
		}
	}
}
