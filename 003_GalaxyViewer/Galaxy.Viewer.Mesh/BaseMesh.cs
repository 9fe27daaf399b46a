using System;
using System.Collections.Generic;
using Galaxy.Common.Assets;
using Galaxy.Viewer.Cameras;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Mesh
{
    //Class for modification of a individual mesh, some of which will be visible, others which will be bone/skeleton data
    class BaseMesh : IDisposable
    {
        #region Fields

        internal BaseModel ParentModel; //Reference to the parent model
        internal Matrix[] SkeletonTransforms; //Local offsets for bones/skeletal models

        #endregion

        #region Properties

        internal SubAsset_ModelMesh AssetMesh { get; set; } //Reference to the low level mesh layout asset

        internal List<BaseMeshPart> GetParts { get; set; } //Collection of mesh parts associated with this specific mesh
        internal Matrix MeshOffset //The positioning of this mesh relative to the root of the model heirarchy
        {
            // Reads and writes the parent model's bone entry picked by MeshBone. Setting it
            // changes that bone for anything else that reads it.
            get { return this.ParentModel.GetBones[(int)this.AssetMesh.MeshBone].Transform_Abs; }
            set { this.ParentModel.GetBones[(int)this.AssetMesh.MeshBone].Transform_Abs = value; }
        }

        internal bool ShowBounding { get; set; } //Should we show the debug bounding for this specific mesh
        internal MeshBounding PartBounding { get; set; } //Reference/holder for this meshes physics bounding

        internal Physics.PhysicsEntity PhysicsEntity { get; set; } //Physics information associated with this mesh (for example: collider shaped)

        #endregion

        #region Constructor

        /// <summary>
        /// Builds one BaseMeshPart per asset part. SkeletonTransforms stays null when the asset has
        /// no skeleton subset.
        /// </summary>
        internal BaseMesh(SubAsset_ModelMesh obAssetMesh, BaseModel obParentModel)
        {
            this.AssetMesh = obAssetMesh;
            this.ParentModel = obParentModel;
            if (obAssetMesh.SkeletonSubSet.Count > 0)
            { this.SkeletonTransforms = new Matrix[obAssetMesh.SkeletonSubSet.Count]; }

            this.PhysicsEntity = new Physics.PhysicsEntity();
            this.GetParts = new List<BaseMeshPart>();
            this.PartBounding = new MeshBounding();
            // Parts are added in asset order, so an index into GetParts matches the same index in
            // the asset's part list.
            foreach (SubAsset_ModelMeshPart asset in obAssetMesh.GetParts) { BaseMeshPart part = new BaseMeshPart(asset, obParentModel, this); GetParts.Add(part); }
        }

		#endregion

		#region Methods

        //The primary drawing method, calls the respective method in the part class. Using camera data
		internal void Draw(CameraData camera)
		{
            // Computed once per mesh and shared by all its parts, so every part of one mesh gets
            // the same world matrix.
            Matrix worldMatrix = this.ParentModel.GetMeshWorldMatrix(this.MeshOffset);
            for (int i = 0; i < this.GetParts.Count; i++)
			{
                //Loop through and draw all the modeling parts withing this mesh
                this.GetParts[i].DrawPart(camera, worldMatrix);
            }
		}

        //Secondary renderer/drawing method, used for previews. Supplies a direct world and view matirix to use
        internal void Draw(RenderPreviewMatrices matrices)
        {
            // Each part builds its own world matrix from the preview matrices and always draws
            // through the buffered path.
            for (int i = 0; i < this.GetParts.Count; i++)
            {
                //Loop through and draw all the modeling parts withing this mesh
                this.GetParts[i].DrawPart(matrices);
            }
        }

        //Draw any physics/physical bounding data
        internal void Draw_Boundings(CameraData camera)
		{
            if (this.ShowBounding)
			{
                Matrix worldMatrix = this.ParentModel.GetMeshWorldMatrix(this.MeshOffset);
                this.PartBounding.DrawBounding_Standard(worldMatrix, camera.View, camera.Projection);
            }
		}

        //Special method only called when the model is flagged 'Editor_ClickBoundDraw', shows the physical bounding area for each mesh (which is used for clicking)
        internal void Draw_ClickAABB(CameraData camera, Matrix clickBoundMat)
        {
            // Uses the caller's click-box matrix instead of the mesh world matrix, and ignores
            // ShowBounding.
            this.PartBounding.DrawBounding_ClickBox(clickBoundMat, camera.View, camera.Projection);
        }

        #endregion

        #region Interface: IDisposable

        public void Dispose()
        {
            // Each part hands its buffers back to the scene. Clearing the list means a second
            // Dispose does nothing.
            for (int i = 0; i < this.GetParts.Count; i++) { this.GetParts[i].Dispose(); }
            this.GetParts.Clear();
        }

        #endregion

    }
}
