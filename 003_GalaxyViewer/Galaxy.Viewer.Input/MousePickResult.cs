/*
 * Holds one candidate hit from a mouse pick: its distance and location along the pick ray, the
 * pick type and axis, the object that was hit and, once narrowed down, its mesh, part and
 * triangle. The object is stored once in Pick_Base and the typed views below cast it.
 * Pick_PartList collects the hover-map IDs given to this candidate's parts during the colour-ID
 * pass.
 */
using Galaxy.Common.Utils;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Scene;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Galaxy.Viewer.Input
{
    internal class MousePickResult
    {
        internal float Pick_Distance { get; set; }
        internal DVector3 Pick_Location { get; set; }

        internal Enum_Axis Pick_Axis { get; set; }
        internal Enum_MousePickType Pick_Type { get; set; }

        internal BaseModel Pick_Base { get; set; }
        internal BaseMesh Pick_Mesh { get; set; }
        internal BaseMeshPart Pick_Part { get; set; }
        internal int Pick_Triangle { get; set; }

        /// <summary>
        /// Null unless Pick_Base is a WorldModel; the attachment and avatar views below work the
        /// same way for their own types.
        /// </summary>
        internal WorldModel Pick_Model
        {
            get
            {
                return Pick_Base as WorldModel;
            }
        }

        internal AvatarAttachment Pick_Attachment
        {
            get
            {
                return Pick_Base as AvatarAttachment;
            }
        }

        internal AvatarRemote Pick_Avatar
        {
            get
            {
                return Pick_Base as AvatarRemote;
            }
        }

        internal QuadNode Pick_QuadNode { get; set; }



        internal List<MousePickPart> Pick_PartList { get; }


        internal MousePickResult()
        {
            Pick_PartList = new List<MousePickPart>();
        }

    }

    internal class MousePickPart
    {
        internal int Pick_HoverMapID { get; }
        internal BaseMeshPart Pick_Part { get; }

        internal MousePickPart(int HoverID, BaseMeshPart part)
        {
            Pick_HoverMapID = HoverID;
            Pick_Part = part;
        }
    }
}
