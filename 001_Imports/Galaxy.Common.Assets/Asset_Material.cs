/*
 * A material asset referring to three texture assets by ID. Clone copies it under a new ID, and
 * equality compares the bytes IO_Material produces rather than references, with == and != routed
 * through it.
 */
using System;
using System.Linq;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A material: the texture, normal map and specular map a mesh part is drawn with
    /// </summary>
    public class Asset_Material : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public Guid TextureRef { get; set; }
        public Guid NormalMapRef { get; set; }
        public Guid SpecularMapRef { get; set; }

        public Asset_Material(Guid assetID) : base(assetID, Enum_AssetType.Material)
        {
        }

        public static Asset_Material Clone(Asset_Material source, Guid newID)
        {
            // Copies the flags, references and state; the ID is the new one and counters such as
            // GetRefCount start at zero.
            return new Asset_Material(newID)
            {
                GetFlags = source.GetFlags,
                TextureRef = source.TextureRef,
                NormalMapRef = source.NormalMapRef,
                SpecularMapRef = source.SpecularMapRef,
                GetState = source.GetState
            };
        }

        /// <summary>
        /// Materials are equal when their content is, whatever their IDs
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Asset_Material other && new IO_Material().GetByteData(this).SequenceEqual(new IO_Material().GetByteData(other));
        }

        public override int GetHashCode()
        {
            // The hash leaves out the ID and flags, combining only the three references.
            return HashCode.Combine(TextureRef, NormalMapRef, SpecularMapRef);
        }

        public static bool operator ==(Asset_Material a, Asset_Material b)
        {
            // Two nulls are equal, a null and a material are not, and otherwise Equals decides.
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(Asset_Material a, Asset_Material b)
        {
            return !(a == b);
        }
    }
}
