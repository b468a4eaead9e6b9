/*
 * Key side of the lock pairing: it holds the cylinder id that LockModule compares against its own
 * Key. The id is kept as a float property and persisted as a uint.
 */
using ylands.persistence;

namespace ylands
{
    [Script(Name = "Key")]
    public class KeyModule : PermanentModuleBase
    {
        const int BinaryFormatVersion = 2;

        public enum Properties { _BEGIN, LOCK = _BEGIN, _END, _COUNT = _END }

        [Script(Name = "Lock Cylinder ID")]
        public uint Lock
        {
            get { return (uint)GetProperty((int)Properties.LOCK); }
            set { SetProperty((int)Properties.LOCK, (float)value); }
        }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
            // LockModule.AssignKeyToLock reads key.Entity to find the player holding this key.
            this.Entity = parent;
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            s.Write(Lock);
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int formatVersion)
        {
            Lock = s.ReadUInt();
        }

        /// <summary>
        /// Id 0 means the key has no lock yet; ActLock lets a blank key pair with a blank lock.
        /// </summary>
        public bool LockIsEmpty
        {
            get { return Lock == 0; }
        }
    }
}
