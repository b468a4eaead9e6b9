/*
 * Explosive module with no persisted state and an empty Simulate, so the ExplosiveSimulation step
 * never detonates it. OnAttach only records the parent entity and the property buffer offset.
 */
using Bolt;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class StaticExplosive : Explosive
	{
		private const int BinaryFormatVersion = 0;

		public StaticExplosive()
		{
		}

		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset);
		}

		public override void Simulate( float dtReal )
		{
		}

		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context,
			int selfFormatVersion)
		{
		}

		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
		}
	}
}
