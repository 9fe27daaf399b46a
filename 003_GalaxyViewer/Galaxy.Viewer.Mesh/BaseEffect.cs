/*
 * Wraps one XNA Effect so mesh parts can feed it per-draw values without looking up shader
 * parameters by name each time. The constructor fetches each named parameter handle once and
 * stores it in a field. The write-only properties push values straight into those handles.
 * SetTechnique switches which technique's passes the draw code applies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Mesh
{
    //Utility class for interacting with the shader methods
    class BaseEffect
    {
        #region Fields

        /// <summary>
        /// Left reachable so draw code can loop over CurrentTechnique.Passes and apply each pass
        /// before issuing a draw call.
        /// </summary>
        internal Effect Effect; //The active effect/shader program

        //Handles for shader paramters
        private EffectParameter paramTexture;
        private EffectParameter paramWorld;
        private EffectParameter paramWorldInverse;
        private EffectParameter paramView;
        private EffectParameter paramProjection;
        /// <summary>
        /// Stays null unless the constructor got skinned = true, so Bones may only be set on
        /// effects built for skinned geometry.
        /// </summary>
        private EffectParameter paramBones;
        private EffectParameter paramHoverMap;
        private EffectParameter paramAmbientIn;
        private EffectParameter paramDiffuseIn;
        private EffectParameter paramSpecularIn;
        private EffectParameter paramDiffuseDir;
        #endregion

        #region Properties

        //Setter methods for various shader paramters
        internal Texture2D Texture { set { paramTexture.SetValue(value); } }
        internal Matrix World { set { paramWorld.SetValue(value); } }
        internal Matrix WorldInverse { set { paramWorldInverse.SetValue(value); } }
        internal Matrix View { set { paramView.SetValue(value); } }
        internal Matrix Projection { set { paramProjection.SetValue(value); } }
        internal Matrix[] Bones { set { paramBones.SetValue(value); } }
        internal Vector4 HoverMapColour { set { paramHoverMap.SetValue(value); } }
        internal Vector4 AmbientIn { set { paramAmbientIn.SetValue(value); } }
        internal Vector4 DiffuseIn { set { paramDiffuseIn.SetValue(value); } }
        internal Vector3 DiffuseDirection { set { paramDiffuseDir.SetValue(value); } }
        /// <summary>
        /// Write-only index into the effect's technique collection. The mesh part code uses 0 for
        /// normal drawing, 1 for hover-map colouring and 2 for the selected-triangle fill, and sets
        /// it back to 0 afterwards.
        /// </summary>
        internal int SetTechnique { set { this.Effect.CurrentTechnique = this.Effect.Techniques[value]; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Every lookup uses the exact parameter name declared in the shader, so renaming a shader
        /// parameter means changing the matching string here.
        /// </summary>
        internal BaseEffect(Effect effect, bool skinned)
	    {
            this.Effect = effect;
            this.paramTexture = this.Effect.Parameters["xTexture"];
            this.paramWorld = this.Effect.Parameters["World"];
            this.paramWorldInverse = this.Effect.Parameters["WorldInverse"];
            this.paramView = this.Effect.Parameters["View"];
            this.paramProjection = this.Effect.Parameters["Projection"];
            if (skinned) { this.paramBones = this.Effect.Parameters["Bones"]; }
            this.paramHoverMap = this.Effect.Parameters["HoverMapData"];
            this.paramAmbientIn = this.Effect.Parameters["AmbientIn"];
            this.paramDiffuseIn = this.Effect.Parameters["DiffuseIn"];
            this.paramSpecularIn = this.Effect.Parameters["SpecularIn"];
            this.paramDiffuseDir = this.Effect.Parameters["DiffuseDirection"];
        }

        #endregion
    }
}
