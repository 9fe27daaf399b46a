using Galaxy.Common.Assets.Modifiers;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Mesh;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Modifiers
{
    /// <summary>
    /// The running part of a model modifier: applied to a loaded model and removed from it; while applied, the model's zone
    /// calls Update if the modifier data asks for updates (AttachUpdate) and Draw in the modifier data's draw mode
    /// </summary>
    internal abstract class Mod_Base
    {
        internal BaseModel Model { get; }
        internal ISubAssetModelMod SubAsset { get; }

        internal int DrawIndex;
        internal int UpdateIndex;

        protected Mod_Base(BaseModel model, ISubAssetModelMod subAsset)
        {
            Model = model;
            SubAsset = subAsset;
        }

        internal virtual void Apply()
        {
        }

        internal virtual void Remove()
        {
        }

        internal virtual void Update(GameTime gTime)
        {
        }

        internal virtual void Draw(CameraData camera)
        {
        }
    }
}
