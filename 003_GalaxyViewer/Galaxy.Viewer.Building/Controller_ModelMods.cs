/*
 * Creates, registers and removes the modifier objects attached to a model. ApplyInitialModifiers
 * passes each modifier listed on the model's asset to AddModifier. AddModifier builds the matching
 * Mod_Base through CreateModifier, stores it in the model's applied-mods dictionary keyed by
 * modifier type and applies it. When its sub-asset asks, it also subscribes the modifier's Update
 * and Draw callbacks on the build zone's draw group. RemoveModifier reverses these steps using the
 * stored subscription indices.
 */
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Modifiers;

namespace Galaxy.Viewer.Building
{
    internal class Controller_ModelMods
    {
        #region Internal Methods

        internal static void ApplyInitialModifiers(BaseModel model)
        {
            foreach (ISubAssetModelMod modifier in model.Asset_Model.GetModifiers.Values)
                AddModifier(model, modifier);
        }

        internal static void AddModifier(BaseModel model, ISubAssetModelMod subAssetMod)
        {
            // Only world models get modifiers, and at most one per modifier type: a second
            // sub-asset of a type already present is ignored rather than replacing the first.
            if (model is WorldModel WMdl && !model.GetAppliedMods.ContainsKey((int)subAssetMod.ModifierType))
            {
                Mod_Base ModObj = CreateModifier(model, subAssetMod);
                model.GetAppliedMods.Add((int)subAssetMod.ModifierType, ModObj);
                ModObj.Apply();

                // The subscription indices are kept on the modifier so RemoveModifier can
                // unsubscribe it later.
                if (ModObj.SubAsset.AttachUpdate)
                    ModObj.UpdateIndex = WMdl.mBuildZone.DrawGroup.SubscribeUpdate(ModObj.Update);
                if (ModObj.SubAsset.DrawMode != Galaxy.Common.Utils.Enum_DrawMode.None)
                    ModObj.DrawIndex = WMdl.mBuildZone.DrawGroup.Subscribe(ModObj.Draw, ModObj.SubAsset.DrawMode);
            }
        }
        internal static void RemoveModifier(BaseModel model, ISubAssetModelMod subAssetMod)
        {
            if (model.GetAppliedMods.ContainsKey((int)subAssetMod.ModifierType))
            {
                Mod_Base ModObj = model.GetAppliedMods[(int)subAssetMod.ModifierType];
                ModObj.Remove();
                model.GetAppliedMods.Remove((int)subAssetMod.ModifierType);

                WorldModel WMdl = model as WorldModel;
                // An index of zero or less is skipped; the value returned by the unsubscribe call
                // is written back into the index.
                if (ModObj.DrawIndex > 0)
                    ModObj.DrawIndex = WMdl.mBuildZone.DrawGroup.Unsubscribe(ModObj.DrawIndex);
                if (ModObj.UpdateIndex > 0)
                    ModObj.UpdateIndex = WMdl.mBuildZone.DrawGroup.UnsubscribeUpdate(ModObj.UpdateIndex);
            }
        }
        #endregion


        #region Private Methods
        private static Mod_Base CreateModifier(BaseModel model, ISubAssetModelMod modifier)
        {
            switch ((ModelMod_Types)modifier.ModifierType)
            {
                case ModelMod_Types.DynamicPhysics: return new Mod_DynamicPhysics(model, modifier);
                case ModelMod_Types.AvatarAttach: return new Mod_AvatarAttach(model, modifier);
                case ModelMod_Types.ParticleEffect: return new Mod_Particles(model, modifier);
                case ModelMod_Types.HoverText: return new Mod_HoverText(model, modifier);
                // A type with no case here throws before AddModifier stores anything in the
                // dictionary.
                default: throw new System.Exception("Create model modifier failed, modifier type was not found!");
            }
        }

        #endregion
    }
}
