/*
 * Base of the model modifiers: subclasses supply type, name and description and override the read
 * and write of their fields, and equality compares what two modifiers write rather than their
 * references.
 */
using System.Linq;
using Galaxy.Common.Network;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets.Modifiers
{
    /// <summary>
    /// Shared part of the model modifier data: identity, and equality by written content
    /// </summary>
    public abstract class ModSub_Base : ISubAssetModelMod
    {
        public abstract short ModifierType { get; }
        public virtual byte ModifierVersion { get { return 1; } }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public virtual bool AttachUpdate { get { return false; } }
        public virtual Enum_DrawMode DrawMode { get { return Enum_DrawMode.None; } }

        public virtual void IO_Load(Packet_Reader reader)
        {
        }

        public virtual void IO_Write(Packet_Writer writer)
        {
        }

        /// <summary>
        /// A shallow copy: fields are copied and any referenced objects are shared.
        /// </summary>
        public ISubAssetModelMod Clone()
        {
            return (ISubAssetModelMod)MemberwiseClone();
        }

        public bool Equals(ISubAssetModelMod other)
        {
            if (other == null || other.ModifierType != ModifierType)
            {
                return false;
            }
            // Both sides are written and compared byte by byte; a type without fields writes
            // nothing, so two such modifiers of one type are equal.
            Packet_Writer mine = new Packet_Writer();
            Packet_Writer theirs = new Packet_Writer();
            IO_Write(mine);
            other.IO_Write(theirs);
            return mine.ToArray().SequenceEqual(theirs.ToArray());
        }
    }
}
