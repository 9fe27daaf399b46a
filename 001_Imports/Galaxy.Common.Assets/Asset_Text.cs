/*
 * A note asset with a title and body, both starting empty. Clone copies them under a new ID, and
 * equality compares title and body only, so notes with different IDs or states can be equal.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A note: a title and a body of text
    /// </summary>
    public class Asset_Text : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public string Title { get; set; }
        public string TextBody { get; set; }

        public Asset_Text(Guid assetID) : base(assetID, Enum_AssetType.Text)
        {
            Title = string.Empty;
            TextBody = string.Empty;
        }

        /// <summary>
        /// Only the title, body and state carry over; flags and counters start fresh.
        /// </summary>
        public static Asset_Text Clone(Asset_Text source, Guid newID)
        {
            return new Asset_Text(newID)
            {
                Title = source.Title,
                TextBody = source.TextBody,
                GetState = source.GetState
            };
        }

        /// <summary>
        /// Texts are equal when their content is, whatever their IDs
        /// </summary>
        public override bool Equals(object obj)
        {
            // String == is an ordinal comparison, so case and accents must match exactly.
            return obj is Asset_Text other && Title == other.Title && TextBody == other.TextBody;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Title, TextBody);
        }

        public static bool operator ==(Asset_Text a, Asset_Text b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(Asset_Text a, Asset_Text b)
        {
            return !(a == b);
        }
    }
}
