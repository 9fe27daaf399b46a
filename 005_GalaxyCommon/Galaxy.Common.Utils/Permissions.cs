/*
 * Packs an item's permissions into one byte and unpacks them. The byte holds three current rights
 * (copy, modify, transfer), three rights for the next owner, and two inventory flags that can only
 * be narrowed. Effective copy and transfer require both the current right and its inventory flag.
 * UpdateNextPerms and ApplyNextPerms move next-owner rights into the current ones. Because this is
 * a struct, the mutating methods change only the copy they are called on.
 */
namespace Galaxy.Common.Utils
{
    public struct Permissions
    {
        /// <summary>
        /// These are the bit positions within the packed byte, 0 to 7. GetByteData, the byte
        /// constructor and SetByteData all use the same map, so packing and unpacking round-trip.
        /// </summary>
        private static readonly byte PERM_COPY = 0;
        private static readonly byte PERM_MOD = 1;
        private static readonly byte PERM_TRANS = 2;
        private static readonly byte PERM_NEXT_COPY = 3;
        private static readonly byte PERM_NEXT_MOD = 4;
        private static readonly byte PERM_NEXT_TRANS = 5;
        private static readonly byte PERM_INV_COPY = 6;
        private static readonly byte PERM_INV_TRANS = 7;

        public bool Copy { get; set; }

        public bool Modify { get; set; }

        public bool Transfer { get; set; }

        public bool CopyNext { get; set; }

        public bool ModifyNext { get; set; }

        public bool TransNext { get; set; }

        // Raw InvPerms
        public bool InvCopy { get; private set; }

        public bool InvTrans { get; private set; }

        // InvPerms ready for comparison.
        public bool EffectiveCopy => Copy && InvCopy;

        public bool EffectiveTrans => Transfer && InvTrans;

        public bool IsFullPerm => Modify && EffectiveCopy && EffectiveTrans;

        public static Permissions GetFullPerm => new Permissions(true, true, true);

        /// <summary>
        /// Every one of the eight positions is written as true.
        /// </summary>
        public static byte GetFullPermByte => new Permissions(true, true, true).GetByteData();

        /// <summary>
        /// Next-owner rights start equal to the current ones, and both inventory flags start
        /// permissive.
        /// </summary>
        public Permissions(bool copy, bool modify, bool transfer)
        {
            Copy = copy;
            Modify = modify;
            Transfer = transfer;

            CopyNext = copy;
            ModifyNext = modify;
            TransNext = transfer;

            InvTrans = true;
            InvCopy = true;
        }

        public Permissions(byte flags)
        {
            Copy = BitMaskHelper.GetBit(flags, PERM_COPY);
            Modify = BitMaskHelper.GetBit(flags, PERM_MOD);
            Transfer = BitMaskHelper.GetBit(flags, PERM_TRANS);

            CopyNext = BitMaskHelper.GetBit(flags, PERM_NEXT_COPY);
            ModifyNext = BitMaskHelper.GetBit(flags, PERM_NEXT_MOD);
            TransNext = BitMaskHelper.GetBit(flags, PERM_NEXT_TRANS);

            InvTrans = BitMaskHelper.GetBit(flags, PERM_INV_TRANS);
            InvCopy = BitMaskHelper.GetBit(flags, PERM_INV_COPY);
        }

        /// <summary>
        /// This overwrites all eight flags, including the inventory flags that otherwise can only
        /// be narrowed.
        /// </summary>
        public void SetByteData(byte flags)
        {
            Copy = BitMaskHelper.GetBit(flags, PERM_COPY);
            Modify = BitMaskHelper.GetBit(flags, PERM_MOD);
            Transfer = BitMaskHelper.GetBit(flags, PERM_TRANS);

            CopyNext = BitMaskHelper.GetBit(flags, PERM_NEXT_COPY);
            ModifyNext = BitMaskHelper.GetBit(flags, PERM_NEXT_MOD);
            TransNext = BitMaskHelper.GetBit(flags, PERM_NEXT_TRANS);

            InvTrans = BitMaskHelper.GetBit(flags, PERM_INV_TRANS);
            InvCopy = BitMaskHelper.GetBit(flags, PERM_INV_COPY);
        }

        public byte GetByteData()
        {
            byte flags = 0;

            BitMaskHelper.SetBit(ref flags, PERM_COPY, Copy);
            BitMaskHelper.SetBit(ref flags, PERM_MOD, Modify);
            BitMaskHelper.SetBit(ref flags, PERM_TRANS, Transfer);

            BitMaskHelper.SetBit(ref flags, PERM_NEXT_COPY, CopyNext);
            BitMaskHelper.SetBit(ref flags, PERM_NEXT_MOD, ModifyNext);
            BitMaskHelper.SetBit(ref flags, PERM_NEXT_TRANS, TransNext);

            BitMaskHelper.SetBit(ref flags, PERM_INV_TRANS, InvTrans);
            BitMaskHelper.SetBit(ref flags, PERM_INV_COPY, InvCopy);

            return flags;
        }

        /// <summary>
        /// Only the three next-owner rights are copied from the update; current rights and
        /// inventory flags stay as they are.
        /// </summary>
        public void UpdateNextPerms(Permissions update)
        {
            CopyNext = update.CopyNext;
            ModifyNext = update.ModifyNext;
            TransNext = update.TransNext;
        }

        /// <summary>
        /// The inventory flags are left untouched, so a cleared InvCopy still blocks EffectiveCopy
        /// after this runs.
        /// </summary>
        public void ApplyNextPerms()
        {
            Copy = CopyNext;
            Transfer = TransNext;
            Modify = ModifyNext;
        }

        public void ClearFoldedPerms()
        {
            InvTrans = true;
            InvCopy = true;
        }

        /// <summary>
        /// The flags are only ever cleared here, never set, so repeated calls accumulate. For
        /// example, calling (true, false) and then (true, true) leaves InvCopy false until
        /// ClearFoldedPerms runs.
        /// </summary>
        public void UpdateFoldedPerms(bool trans, bool copy)
        {
            if (!trans)
                InvTrans = false;
            if (!copy)
                InvCopy = false;
        }
    }
}
