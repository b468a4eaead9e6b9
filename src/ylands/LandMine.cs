/*
 * Explosive module with no persisted state and an empty Simulate, so the ExplosiveSimulation step
 * never detonates it.
 */
using Bolt;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class LandMine : Explosive
	{
		private const int BinaryFormatVersion = 0;


		public LandMine()
		{
		}

		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context,
			int selfFormatVersion)
		{
		}

		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
		}

		public override void Simulate( float dtReal )
		{
		}
	}
}
