/*
 * Loads an animation asset and binds its bones by name to a model's skeleton so the clip can be
 * played on that model. The public constructors request the asset from the asset manager and pass
 * AssetCallBack_Animation as the load callback. That callback builds ClipBones, one per animation
 * bone, each paired with the bind model bone of the same name. It then notifies the caller through
 * the optional ready delegate. Position and BlendAmount hold playback progress and are reset
 * whenever Playing changes.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using System;

namespace Galaxy.Viewer.Animation
{
    internal class AnimationClip
    {
		//Properties
		//------------------------------------------------------		
		internal Asset_Animation mAsset;
		/// <summary>
		/// Null until the asset callback runs, then the same length and order as mAsset.Bones, so
		/// index i here matches index i there.
		/// </summary>
		internal ClipBone[] ClipBones;
		//------------------------------------------------------

		//Animation Properties
		//------------------------------------------------------
		internal float SpeedModifier;
		internal float BlendDuration;
		internal float StopPreviousAnimationTime;

		private bool _playing;
		internal bool Playing
		{
			get { return _playing; }
			set
			{
				// Reset runs only when the value really changes, so setting Playing to its current
				// value keeps Position and BlendAmount.
				if (_playing != value) Reset();
				_playing = value;
			}
		}
		//------------------------------------------------------

		//Playing Properties
		//------------------------------------------------------
		internal float Position;
		internal float BlendAmount;
		//------------------------------------------------------

		//Private Variables
		//------------------------------------------------------
		private readonly Mesh.BaseModel BindModel;
		private readonly Delegate_AnimationReady Event_ExternalLoadNotice;
		//------------------------------------------------------

        //-------------------------------------------------------
        //-------------------------------------------------------
        internal AnimationClip(Guid assetID, Mesh.BaseModel bindModel, Delegate_AnimationReady Callback) : this(bindModel, Callback)
		{
			mAsset = Manager.Assets.GetAsset <Asset_Animation>(assetID, AssetCallBack_Animation);
		}
		//-------------------------------------------------------
		internal AnimationClip(Guid assetID, Mesh.BaseModel bindModel, string LoadPath, Delegate_AnimationReady Callback) : this(bindModel, Callback)
		{
			mAsset = Manager.Assets.GetAsset<Asset_Animation>(assetID, AssetCallBack_Animation, LoadPath);
		}
		//-------------------------------------------------------
		//-------------------------------------------------------
		protected AnimationClip(Mesh.BaseModel bindModel, Delegate_AnimationReady callback)
		{
			_playing = false;
			Position = 0;
			BlendAmount = 0;
			SpeedModifier = 1.0f;
			// Default blend of 0.25 at normal speed (modifier 1.0), with no delay before stopping
			// the previous animation.
			BlendDuration = 0.25f;
			StopPreviousAnimationTime = 0.00f;
			BindModel = bindModel;

			// With a null callback the field stays null, and the ready notification is skipped.
			if (callback != null) Event_ExternalLoadNotice = callback;
		}
		//-------------------------------------------------------
		//-------------------------------------------------------
		private void AssetCallBack_Animation(BaseTaskEventArgs e)
		{
			// Rebuilt from scratch on every load callback; an animation bone with no same-named
			// model bone gets a ClipBone with a null model bone.
			ClipBones = new ClipBone[mAsset.Bones.Count];

			for(int i = 0; i < mAsset.Bones.Count; i++)
			{
				Asset_Animation.Bone assetBone = mAsset.Bones[i];
				Mesh.ModelBone bone = FindBone(assetBone.Name);
				ClipBones[i] = new ClipBone(assetBone, bone);
			}

			// Runs only after every ClipBone exists, so a listener can use ClipBones at once.
			Event_ExternalLoadNotice?.Invoke(this);
		}
		//-------------------------------------------------------
		//-------------------------------------------------------
		//-------------------------------------------------------
		private Mesh.ModelBone FindBone(string name)
        {
			// Linear search with an exact, case-sensitive match; if names repeat, the first bone
			// in GetBones wins.
			foreach (Mesh.ModelBone modelBone in BindModel.GetBones)
			{
				if (modelBone.Name == name) return modelBone;
			}

			return null;
		}
		//-------------------------------------------------------
		internal void Reset()
		{
			Position = 0;
			BlendAmount = 0;
		}
		//-------------------------------------------------------
		//-------------------------------------------------------
	}
}
