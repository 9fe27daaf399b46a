using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Inventory
{
    /// <summary>
    /// The flag byte the servers send with an inventory item (bit 0: the item's model carries the avatar attach modifier)
    /// </summary>
    internal struct InventoryFlags
    {
        private static readonly byte FLAG_ATTACHMENT = 0;

        internal bool Attachment { get; }

        internal InventoryFlags(byte flags)
        {
            Attachment = BitMaskHelper.GetBit(flags, FLAG_ATTACHMENT);
        }
    }
}
