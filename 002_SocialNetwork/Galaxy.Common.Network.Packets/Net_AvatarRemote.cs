/*
 * Holds a remote avatar's ID, position, rotation, scale and appearance, plus a separate appearance
 * update keyed by avatar ID. Both constructors create an empty appearance object, so Appearance is
 * set from the start.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Network.Packets
{
    public class Net_AvatarRemote
    {
        public Net_AvatarRemote()
        {
            Appearance = new Net_SceneAppearance();
        }
        public Guid UserID;
        public Vector3 Position;
        public Single Rotation;
        public Vector3 Scale;
        public Net_SceneAppearance Appearance;
    }

    public class NetUpdate_RemoteSceneAppearance
    {
        public NetUpdate_RemoteSceneAppearance()
        {
            Appearance = new Net_SceneAppearance();
        }

        public Guid AvatarID;
        public Net_SceneAppearance Appearance;
    }
}
