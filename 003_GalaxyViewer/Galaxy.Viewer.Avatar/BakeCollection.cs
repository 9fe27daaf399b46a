/*
 * Builds one baked avatar texture from stacked layers and saves it to a temporary file. The layers
 * are a skin, clothing items, or a single direct texture. Changes to the layer set mark DoRebake.
 * LayersFinalize then asks each layer to load its assets, and each layer reports back once its
 * texture is ready. When all have reported, drawing is queued on the loop-update task. It
 * composites the layers in sort order into a render target and writes it to disk. Completion is
 * then signalled on a background task. With nothing changed, the callback fires immediately.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Galaxy.Common.Assets;
using Galaxy.Viewer.GUI;

namespace Galaxy.Viewer.Avatar
{
    /// <summary>
    /// All instances of a type of asset layer share a size and target part, and one JobID names the
    /// output file.
    /// </summary>
    internal class BakeCollection
    {
        internal Enum_AssetType LayerTarget;
        internal Guid JobID;

        private Dictionary<Guid, BakeLayer> ListLayers;

        private Delegate_BakeReady Event_BakeComplete;
        internal RenderTarget2D RT_BakedImage;
        private int LayersReady;

        private readonly int Width;
        private readonly int Height;
        private Rectangle ClipArea;

        internal Guid FinalBakeAssetID = Guid.Empty;
        /// <summary>
        /// Built from the bakes folder plus the JobID as 32 hex digits with no hyphens, ending in
        /// ".tmp". Loop_GenerateTexture writes the PNG data here.
        /// </summary>
        internal readonly string FilePathPNG;

        internal bool DoRebake;
        internal bool UploadRequired;



        internal BakeCollection(string bakesPath, Enum_AssetType assetType, int size, Delegate_BakeReady callback)
        {
            ListLayers = new Dictionary<Guid, BakeLayer>();

            Event_BakeComplete = callback;
            LayerTarget = assetType;
            JobID = Guid.NewGuid();

            Width = size;
            Height = size;
            ClipArea = new Rectangle(0, 0, Width, Height);
            FilePathPNG = bakesPath + JobID.ToString("N") + ".tmp";
        }



        #region [Collections]



        /// <summary>
        /// The base layer gets sort order 0, so it is drawn first under any clothing. It is flagged
        /// as skin only when the item is an avatar skin. An item already present is ignored.
        /// </summary>
        internal void SetBaseLayer(Galaxy.Viewer.Inventory.InventoryItem invItem)
        {
            if (invItem != null)
            {
                if (!ListLayers.ContainsKey(invItem.InvID))
                {
                    DoRebake = true;
                    bool isSkin = invItem.InvType == Enum_AssetType.AvatarSkin;
                    ListLayers.Add(invItem.InvID, new BakeLayer(invItem.AssetID, LayerTarget, isSkin, false, 0, BakeLayerReady));
                }
            }
        }

        /// <summary>
        /// A sort order of 0 means "append": with two layers present the new one gets 2.
        /// Convert.ToByte throws once the count exceeds 255.
        /// </summary>
        internal void Clothing_Add(Guid invID, Guid assetID, byte layerSort = 0)
        {
            if (!ListLayers.ContainsKey(invID))
            {
                DoRebake = true;

                if (layerSort == 0) layerSort = Convert.ToByte(ListLayers.Count);

                ListLayers.Add(invID, new BakeLayer(assetID, LayerTarget, false, false, layerSort, BakeLayerReady));
            }
        }

        /// <summary>
        /// Replaces every layer with one direct texture at sort 1. This happens only when that item
        /// is not already the current layer.
        /// </summary>
        internal void SetTextureDirect(Galaxy.Viewer.Inventory.InventoryItem inventory)
        {
            if (inventory != null)
            {
                if (!ListLayers.ContainsKey(inventory.InvID))
                {
                    DoRebake = true;
                    ListLayers.Clear();
                    ListLayers.Add(inventory.InvID, new BakeLayer(inventory.AssetID, LayerTarget, false, true, 1, BakeLayerReady));
                }
            }
        }

        internal void TryRemoveInventory(Guid invID)
        {
            if (ListLayers.ContainsKey(invID))
            {
                DoRebake = true;
                ListLayers.Remove(invID);
            }
        }

        /// <summary>
        /// Only changes draw order, but still forces a rebake.
        /// </summary>
        internal void MarkUpdated(Guid invID, byte sortOrder)
        {
            if (ListLayers.ContainsKey(invID))
            {
                ListLayers[invID].LayerSortOrder = sortOrder;
                DoRebake = true;
            }
        }

        /// <summary>
        /// An empty layer set still bakes, giving a plain filled texture. The counter is reset
        /// before layers resolve so their callbacks count from zero.
        /// </summary>
        internal void LayersFinalize()
        {
            if (DoRebake)
            {
                if (ListLayers.Count == 0)
                {
                    Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Loop_GenerateTexture));
                    return;
                }

                LayersReady = 0;
                foreach (var layer in ListLayers.Values) layer.ResolveLayer();
            }
            else Event_BakeComplete(this);
        }



        #endregion



        #region [Loading Assets for Layers]



        /// <summary>
        /// Generation is queued when the count of ready callbacks equals the layer count.
        /// </summary>
        private void BakeLayerReady()
        {
            LayersReady++;

            if (LayersReady == ListLayers.Count)
            {
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Loop_GenerateTexture));
            }
        }

        /// <summary>
        /// Runs on the loop-update task because it uses the graphics device. Layers are drawn in
        /// ascending sort order, each stretched over the full square, on top of a solid fill.
        /// OrderBy is stable, so equal sort orders keep insertion order.
        /// </summary>
        private void Loop_GenerateTexture(BaseTaskEventArgs e)
        {
            //create our baking target
            RT_BakedImage = new RenderTarget2D(UIGlobals.GFXDivice, Width, Height, true, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            Manager.GUI.GraphicsDevice.SetRenderTarget(RT_BakedImage);
            Manager.GUI.GraphicsDevice.Clear(Color.BurlyWood);

            if (ListLayers.Count > 0)
            {
                UIGlobals.SpriteBatchAlpha.Begin(SpriteSortMode.Deferred, UIGlobals.Blend_Alpha, UIGlobals.Sampler_Point, DepthStencilState.None);
                var orderedBakes = ListLayers.Values.OrderBy(o => o.LayerSortOrder);
                foreach (var layer in orderedBakes) UIGlobals.SpriteBatchAlpha.Draw(layer.Texture.GetTexture, ClipArea, Color.White);

                UIGlobals.SpriteBatchAlpha.End();
            }

            //ok now save this sucker to disk
            Manager.GUI.GraphicsDevice.SetRenderTarget(null);
            using (Stream fileStream = File.OpenWrite(FilePathPNG))
            {
                RT_BakedImage.SaveAsPng(fileStream, Width, Height);
            }

            DoRebake = false;
            UploadRequired = true;

            // The callback is raised from a background task, not from the loop-update task that
            // did the drawing.
            Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(Background_TriggerBakeComplete));
        }

        private void Background_TriggerBakeComplete(BaseTaskEventArgs e)
        {
            Event_BakeComplete(this);
        }



        #endregion



        #region [Utility]



        internal void CleanTemp()
        {
            if (File.Exists(FilePathPNG)) File.Delete(FilePathPNG);
        }



        #endregion
    }

    /// <summary>
    /// Loads one layer's texture. A skin or clothing layer first loads its parent asset and then
    /// the texture it refers to, while a direct-texture layer loads the texture straight away.
    /// </summary>
    internal class BakeLayer
    {
        private readonly bool IsSkin;
        private readonly bool IsTexture;

        private readonly Enum_AssetType AssetType;

        internal byte LayerSortOrder { get; set; }

        private Guid AssetID;
        private Asset_Clothing Clothing;
        internal Asset_Texture Texture { get; private set; }
        private Asset_AvatarSkin Skin;

        private readonly Delegate_GenericCallback Callback;



        internal BakeLayer(Guid assetID, Enum_AssetType assetType, bool isSkin, bool isTexture, byte layerSort, Delegate_GenericCallback callback)
        {
            IsSkin = isSkin;
            IsTexture = isTexture;
            AssetType = assetType;
            AssetID = assetID;
            LayerSortOrder = layerSort;
            Callback = callback;
        }



        /// <summary>
        /// Exactly one of three loading paths is chosen, with skin checked before direct texture.
        /// </summary>
        internal void ResolveLayer()
        {
            if (IsSkin)
            {
                Skin = Manager.Assets.GetAsset<Asset_AvatarSkin>(AssetID, OnLayerResolved);
            }
            else if(IsTexture)
            {
                Texture = Manager.Assets.GetAsset<Asset_Texture>(AssetID, OnTextureReady);
            }
            else
            {
                Clothing = Manager.Assets.GetAsset<Asset_Clothing>(AssetID, AssetType, OnLayerResolved);
            }
        }

        /// <summary>
        /// For a skin, the texture comes from the part matching the collection's target type. For
        /// any type other than head, upper or lower, no texture is requested and the callback does
        /// not run.
        /// </summary>
        private void OnLayerResolved(BaseTaskEventArgs e)
        {
            if (IsSkin)
            {
                switch (AssetType)
                {
                    case Enum_AssetType.ClothingHead:
                        Texture = Manager.Assets.GetAsset<Asset_Texture>(Skin.TextureRef_Head, OnTextureReady);
                        break;
                    case Enum_AssetType.ClothingUpper:
                        Texture = Manager.Assets.GetAsset<Asset_Texture>(Skin.TextureRef_Upper, OnTextureReady);
                        break;
                    case Enum_AssetType.ClothingLower:
                        Texture = Manager.Assets.GetAsset<Asset_Texture>(Skin.TextureRef_Lower, OnTextureReady);
                        break;
                }
            }
            else
            {
                Texture = Manager.Assets.GetAsset<Asset_Texture>(Clothing.TextureRef, OnTextureReady);
            }
            return;
        }

        /// <summary>
        /// Tells the owning collection that this layer's texture is available.
        /// </summary>
        private void OnTextureReady(BaseTaskEventArgs e)
        {
            Callback?.Invoke();
        }
    }
}
