/*
 * Per-entity module paired with AmmoFacet that reserves one property slot when attached and keeps
 * no data of its own, so reading does nothing.
 */
using ylands.persistence;

namespace ylands
{
	public class AmmoModule : PermanentModuleBase
	{
		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			// The count of one matches AmmoFacet.ReservedPropertyCount.
			base._SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 1);
		}

		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
		{
		}

		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
			// Writes no bytes; it only asks the base class to remove the module if it is obsolete
			// for AmmoFacet.
			base.RemoveModuleIfObsolete<AmmoFacet>(1);
		}

		private const int BinaryFormatVersion = 0;

		public enum Properties
		{
			_BEGIN,
			_END,
			_COUNT = _END
		}
	}
}
