using System;
using Galaxy.Common.Assets;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Mesh
{
    /// <summary>
    /// One drawable section of a mesh. It binds geometry buffers, texture and effect parameters,
    /// and draws either from GPU buffers or from the polygon editor's live vertices.
    /// </summary>
    class BaseMeshPart : IDisposable
    {
        #region Fields

        internal BaseModel ParentModel; //Reference to parent model
		internal BaseMesh ParentMesh; //Reference to parent mesh
		internal SubAsset_ModelMeshPart AssetMeshPart; //Reference to low level mesh part asset

		internal BaseEffect PartEffect; //Custom shader handler

		private Vector4 SpecularIn; //Pre-calcuated specular lighting value for the shader
		private Vector4 SpecularColor; //Specular lighting colour
		private float SpecularIntensity; //Specular lighting intensity
		private Vector3 SpecularViewVector; //Normal of the view used for specular

		internal GalaxyBufferSet Buffers; //Buffers used for the buffered rendering methods

        internal Controller_PolygonEdit PolyEditor; //Used to render any real time modifications to a geometry

		private Delegate_GenericCallback Event_FinalDrawSelected; //Event listener for drawing (buffered or dynamic)
        private bool _drawBuffered; //Is buffered drawing set
        #endregion

        #region Properties

        internal Asset_Geometry AssetGeometry { get; set; } //Reference to the low level geometry data
		internal Asset_Material AssetMaterial { get; set; } //Reference to the low level material data
		internal Asset_Texture AssetTexture { get; set; } //Reference to the low level texture data
		/// <summary>
		/// MaterialIndex and GeometryIndex select entries in the model's unique tables, so parts
		/// that share a material or geometry resolve to the same Guid.
		/// </summary>
		internal Guid MaterialRef { get => this.ParentModel.Asset_Model.UniqueMaterials[this.AssetMeshPart.MaterialIndex]; } //Calculated material ID guid from asset
		internal Guid GeometryRef { get => this.ParentModel.Asset_Model.UniqueGeometries[this.AssetMeshPart.GeometryIndex]; } //Calculated geometry ID guid from asset
		internal MeshPartIndex CalculatePartIndex //Calculated ID to improve speed of internal references
		{
			get
			{
				return new MeshPartIndex(this.ParentMesh.AssetMesh.MeshIndex, this.AssetMeshPart.PartIndex);
			}
		}

        //When the value is sent, it will access 1 of 2 sets of final drawing hooks (Buffered/Dynamic), and calls the one based on what the module requires
        internal bool DrawBuffered
        {
            get { return this._drawBuffered; }
            // The delegate is only reassigned when the value changes. The field starts false and
            // the constructor sets true, so the delegate is always assigned after construction.
            set { if (value != this._drawBuffered) { this._drawBuffered = value; if (this._drawBuffered) { this.Event_FinalDrawSelected = this.Draw_FinalBuffered; } else { this.Event_FinalDrawSelected = this.Draw_FinalDynamic; } } }
        }

        #endregion

        #region Constructor

        internal BaseMeshPart(SubAsset_ModelMeshPart mGalaxyMeshPart, BaseModel mParentModel, BaseMesh mParentMesh)
        {
            this.AssetMeshPart = mGalaxyMeshPart;
            this.ParentModel = mParentModel;
            this.ParentMesh = mParentMesh;

            this.SpecularColor = new Vector4(1,0, 0, 1);
            this.SpecularIntensity = 0.1f;
            this.SpecularViewVector = new Vector3(1, 1, 0);
            // (1,0,0,1) * 0.1 gives (0.1, 0, 0, 0.1).
            this.SpecularIn = this.SpecularColor * this.SpecularIntensity;
            // (1,1,0) normalises to about (0.707, 0.707, 0).
            this.SpecularViewVector.Normalize();
            this.DrawBuffered = true;
        }

        #endregion

        #region Methods

        //Initial setup on the shader that hasnt been setup yet, which involves the lighing inputs
        internal void InitShader(Vector4 lightAmbient, Vector4 lightDiffuse, Vector3 dirDiffuse)
		{
			this.PartEffect.Texture = this.AssetTexture.GetTexture;
			this.PartEffect.AmbientIn = lightAmbient;
			this.PartEffect.DiffuseDirection = dirDiffuse;
			this.PartEffect.DiffuseIn = lightDiffuse;
        }

		internal void ResetShader()
		{
			// Skipped silently when the effect or the texture has not been assigned yet.
			if (this.PartEffect != null && this.AssetTexture != null) { this.PartEffect.Texture = this.AssetTexture.GetTexture; }
		}

		#region Hovermap Related Draw Methods

		internal void DrawPartToHoverMap(CameraData camera, Matrix worldMatrix, Vector4 hoverMapColour)
		{
			this.PartEffect.SetTechnique = 1; //Technique 1 is the 'Hover Highligting' method
			this.PartEffect.HoverMapColour = hoverMapColour; //This is a special value only used exclusively by technique '1'

            this.DrawPart(camera, worldMatrix);

            // Technique 0 is restored because the other draw paths expect it to be current.
            this.PartEffect.SetTechnique = 0;
		}

		#endregion

		#region Normal Draw Methods

		internal void DrawPart(CameraData camera, Matrix worldMatrix)
		{
			#region Transformation Matrices

			Quaternion meshPartRotation;
			Matrix meshPartWorldInverse;
            // Only the rotation is kept, so translation and scale do not affect WorldInverse. For
            // a pure rotation R, transpose(inverse(R)) equals R.
            worldMatrix.Decompose(out _, out meshPartRotation, out _);
            meshPartWorldInverse = Matrix.Transpose(Matrix.Invert(Matrix.CreateFromQuaternion(meshPartRotation)));

            #endregion

            #region Assignments

            this.PartEffect.World = worldMatrix;
			this.PartEffect.WorldInverse = meshPartWorldInverse;
			this.PartEffect.View = camera.View;
			this.PartEffect.Projection = camera.Projection;
			// Bones are only sent for skinned geometry, which matches the skinned-only Bones
			// handle in BaseEffect.
			if (this.AssetGeometry.Skinned) { this.PartEffect.Bones = this.ParentMesh.SkeletonTransforms; }
            #endregion

            // Runs the buffered or the dynamic final draw, depending on DrawBuffered.
            this.Event_FinalDrawSelected?.Invoke();
		}

        internal void DrawPart(RenderPreviewMatrices obMatrices)
        {
            // Row-vector order: the mesh offset is applied first, then the preview world, then the
            // model's WorldRotation.
            Matrix worldMatrix = this.ParentMesh.MeshOffset * obMatrices.WorldMatrix * this.ParentModel.WorldRotation;

            #region Transformation Matrices

            Quaternion meshPartRotation;
            Matrix meshPartWorldInverse;
            worldMatrix.Decompose(out _, out meshPartRotation, out _);
            meshPartWorldInverse = Matrix.Transpose(Matrix.Invert(Matrix.Transpose(Matrix.Invert(Matrix.CreateFromQuaternion(meshPartRotation)))));

            #endregion

            #region Assignments

            this.PartEffect.World = worldMatrix;
            this.PartEffect.WorldInverse = meshPartWorldInverse;
            this.PartEffect.View = obMatrices.ViewMatrix;
            this.PartEffect.Projection = obMatrices.ProjectionMatrix;
            if (this.AssetGeometry.Skinned) { this.PartEffect.Bones = this.ParentMesh.SkeletonTransforms; }
            #endregion

            // The preview always draws from GPU buffers, whatever DrawBuffered is set to.
            this.Draw_FinalBuffered();
        }

        #endregion

        #region Internal Draw Methods

        //method version of the directly accessible variable 'Event_FinalDrawSelected' - BUFFERED
        private void Draw_FinalBuffered()
		{
            // Buffers must be bound before the passes run. Each pass draws PrimCount triangles
            // starting at index 0.
            Program.GameCore.GraphicsDevice.Indices = this.Buffers.Indices;
            Program.GameCore.GraphicsDevice.SetVertexBuffer(this.Buffers.Vertices);
			foreach (EffectPass pass in this.PartEffect.Effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				Program.GameCore.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.AssetGeometry.PrimCount);
			}
		}

		//method version of the directly accessible variable 'Event_FinalDrawSelected' - DYNAMIC
		private void Draw_FinalDynamic()
		{
			//Dynamics method
			if (this.PolyEditor != null)
			{
				foreach (EffectPass pass in this.PartEffect.Effect.CurrentTechnique.Passes)
				{
					pass.Apply();
					if (this.AssetGeometry.Skinned)
					{
						Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives<VertexSkinned>((PrimitiveType.TriangleList), this.PolyEditor.SkinnedVerts, 0, this.AssetGeometry.arrVerts.Length, this.PolyEditor.Geometry.arrIndices, 0, this.AssetGeometry.PrimCount);
					}
					else
					{
						Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives((PrimitiveType.TriangleList), this.PolyEditor.StandardVerts, 0, this.AssetGeometry.arrVerts.Length, this.PolyEditor.Geometry.arrIndices, 0, this.AssetGeometry.PrimCount);
					}
					
				}
			}
		}

		#endregion

		#region Selected Triangle

		internal void Draw_SelectedTris()
		{
			if (this.PolyEditor != null)
			{
				if (this.PolyEditor.DrawEnabled)
				{
                    // These overlay states stay set for both passes and are restored at the end of
                    // the method.
                    Program.GameCore.GraphicsDevice.RasterizerState = UIGlobals.Rasterizer_Overlay;
                    Program.GameCore.GraphicsDevice.DepthStencilState = UIGlobals.DepthState_SelTri;

					//Load up hover technique for highlighting affected triangles in the edited mesh
					this.PartEffect.SetTechnique = 2;
					this.PartEffect.HoverMapColour = new Vector4(1f, 1f, 0f, 1f);

					//Perform the draw
					foreach (EffectPass pass in this.PartEffect.Effect.CurrentTechnique.Passes)
					{
						pass.Apply();
						if (this.AssetGeometry.Skinned)
						{
							// SelectionCount is a triangle count, so IndicesSelected needs at
							// least 3 × SelectionCount indices. For example, 4 triangles need 12
							// indices.
							Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives((PrimitiveType.TriangleList), this.PolyEditor.SkinnedVerts, 0, this.AssetGeometry.arrVerts.Length, this.PolyEditor.IndicesSelected, 0, this.PolyEditor.SelectionCount);
						}
						else
						{
							Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives((PrimitiveType.TriangleList), this.PolyEditor.StandardVerts, 0, this.AssetGeometry.arrVerts.Length, this.PolyEditor.IndicesSelected, 0, this.PolyEditor.SelectionCount);
                        }
					}

                    Program.GameCore.GraphicsDevice.RasterizerState = UIGlobals.Rasterizer_WireOverlay;

                    //reset shader
                    this.PartEffect.SetTechnique = 1;

                    //Perform the 2nd draw
                    foreach (EffectPass pass in this.PartEffect.Effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        if (this.AssetGeometry.Skinned)
                        {
                            Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives((PrimitiveType.TriangleList), this.PolyEditor.SkinnedVerts, 0, this.AssetGeometry.arrVerts.Length, this.PolyEditor.IndicesSelected, 0, this.PolyEditor.SelectionCount);
                        }
                        else
                        {
                            Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives((PrimitiveType.TriangleList), this.PolyEditor.StandardVerts, 0, this.AssetGeometry.arrVerts.Length, this.PolyEditor.IndicesSelected, 0, this.PolyEditor.SelectionCount);
                        }
                    }

                    // Leaves the effect, rasterizer and depth state as the normal draw path
                    // expects them.
                    this.PartEffect.SetTechnique = 0;

                    Program.GameCore.GraphicsDevice.RasterizerState = Galaxy.Viewer.GUI.UIGlobals.Rasterizer_Current;
					Program.GameCore.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
				}
			}
		}

		#endregion

		#endregion

		#region Interface: IDisposable

		public void Dispose()
        {
            // The buffers go back to the scene manager rather than being disposed here.
            Manager.Scene.ReleaseBuffer(this.Buffers);
        }

        #endregion
    }
}
