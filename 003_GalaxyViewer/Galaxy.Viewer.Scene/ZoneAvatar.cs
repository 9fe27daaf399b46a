/*
 * Tracks the remote avatars in a zone by user ID. Adding an avatar hooks it into the zone's
 * DrawGroup draw and update lists, and removing it unhooks it. Network position and appearance
 * updates are forwarded to the stored avatar, and avatar mouse-pick hits are reported before model
 * hits. Adds and removes re-run CheckEventAttachState, because the avatar count decides whether
 * the zone's events stay attached.
 */
namespace Galaxy.Viewer.Scene
{
    using System;
    using System.Collections.Generic;
    using Galaxy.Common.Network.Packets;
    using Galaxy.Common.Utils;
    using Galaxy.Viewer.Avatar;
    using Galaxy.Viewer.Input;
    using Microsoft.Xna.Framework;

    internal class ZoneAvatar : ZoneModels
    {
        /// <summary>
        /// Keyed by UserID, so a user appears at most once per zone.
        /// </summary>
        private readonly Dictionary<Guid, AvatarRemote> mAvatarList;
        internal override int AvatarCount => mAvatarList.Count;

        internal ZoneAvatar(QuadNode terrainRef, ZoneBase anchorZone) : base(terrainRef, anchorZone)
        {
            mAvatarList = new Dictionary<Guid, AvatarRemote>();
        }

        internal override bool Avatar_Add(AvatarRemote avatar, Vector3 vPos_Relative, float rotation)
        {
            // A duplicate UserID returns false and leaves the existing avatar and its
            // subscriptions untouched.
            if (!mAvatarList.ContainsKey(avatar.UserID))
            {
                mAvatarList.Add(avatar.UserID, avatar);
                // The position is relative to the anchor zone's sea-level anchor, and the true
                // here fills the same flag that location updates pass from FromTeleport.
                avatar.SetPosition(AnchorPos, vPos_Relative, rotation, true);
                // The subscription indices are kept on the avatar so Avatar_Remove can unsubscribe
                // exactly these entries.
                avatar.DrawIndex_Model = DrawGroup.Subscribe(avatar.Draw_Model, Enum_DrawMode.Standard);
                avatar.DrawIndex_NameTag = DrawGroup.Subscribe(avatar.DrawNameTag, Enum_DrawMode.SpriteBatch);
                avatar.DrawIndex_AABB = DrawGroup.Subscribe(avatar.Draw_ClickAABB, Enum_DrawMode.ClickAABB);
                avatar.UpdateIndex = DrawGroup.SubscribeUpdate(avatar.Update);

                // The first avatar in a zone that is in render state can attach the zone's
                // mouse-pick and update events.
                CheckEventAttachState();
                return true;
            }

            return false;
        }

        internal override void Avatar_Remove(Guid AvatarID)
        {
            if (mAvatarList.ContainsKey(AvatarID))
            {
                var av = mAvatarList[AvatarID];
                av.DrawIndex_Model = DrawGroup.Unsubscribe(av.DrawIndex_Model);
                av.DrawIndex_NameTag = DrawGroup.Unsubscribe(av.DrawIndex_NameTag);
                av.DrawIndex_AABB = DrawGroup.Unsubscribe(av.DrawIndex_AABB);
                av.UpdateIndex = DrawGroup.UnsubscribeUpdate(av.UpdateIndex);

                mAvatarList.Remove(AvatarID);
                // Removing the last avatar detaches events unless the zone still has models or is
                // level 3.
                CheckEventAttachState();
            }
        }

        internal override bool Avatar_Get(Guid UserID, out AvatarRemote obAvatar)
        {
            if (mAvatarList.ContainsKey(UserID))
            {
                obAvatar = mAvatarList[UserID];
                return true;
            }
            else { obAvatar = null; }

            return false;
        }

        internal override void Avatar_GetAll(ref List<AvatarRemote> avatars)
        {
            // Appends to the caller's list without clearing it, so several zones can fill one
            // list.
            avatars.AddRange(mAvatarList.Values);
        }

        internal override void Avatar_UpdateLocation(Net_AvatarPosUpdate broadcast)
        {
            if (mAvatarList.ContainsKey(broadcast.AvatarID))
            {
                mAvatarList[broadcast.AvatarID].SetPosition(AnchorPos, broadcast.AvPosition, broadcast.AvRotation, broadcast.FromTeleport);
            }
        }

        internal override void Avatar_UpdateAppearance(NetUpdate_RemoteSceneAppearance pUpdate)
        {
            if (mAvatarList.ContainsKey(pUpdate.AvatarID))
            {
                AvatarRemote obAvatar = mAvatarList[pUpdate.AvatarID];
                obAvatar.SceneAppearance = pUpdate.Appearance;
                obAvatar.RefreshTextures();
                obAvatar.SetAttachments(pUpdate.Appearance.Attachments);
            }
        }

        internal override void GetMousePicks_Rough(ref List<MousePickResult> lstResults)
        {
            if (AvatarCount > 0)
            {
                foreach (KeyValuePair<Guid, AvatarRemote> kPair in mAvatarList)
                {
                    if (kPair.Value.TestMousePick_Rough(out MousePickResult ptrResult))
                    {
                        lstResults.Add(ptrResult);
                    }
                }
            }

            // Avatar hits are added before the base class adds model hits.
            base.GetMousePicks_Rough(ref lstResults);
        }

        internal override void UnloadZone()
        {
            // The base call first sets the state to unloaded, which detaches events; then each
            // remaining avatar is announced and dropped, leaving AvatarCount at zero.
            base.UnloadZone();

            foreach (KeyValuePair<Guid, AvatarRemote> kPair in mAvatarList)
            {
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Info, kPair.Value.UserName + " is out of range");
            }

            mAvatarList.Clear();
        }
    }
}
