using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A saved place: planet, position on it, facing and a picture
    /// </summary>
    public class Asset_Landmark : Asset_Base
    {
        /// <summary>
        /// Format version stored with a landmark upload; change it when the stored layout changes.
        /// </summary>
        public const ushort CurrentFormat = 1;

        public string Name { get; set; }
        public string Description { get; set; }
        public Guid PlanetID { get; set; }
        public DVector3 PositionP { get; set; }
        public float Rotation { get; set; }
        public Guid ImageID { get; set; }

        public Asset_Landmark(Guid assetID) : base(assetID, Enum_AssetType.Landmark)
        {
            // Text fields start empty, not null, on a new landmark.
            Name = string.Empty;
            Description = string.Empty;
        }
    }
}
