/*
 * Entity module with no persisted state. Its only work is adding a FloatingScript to the entity's
 * GameObject once it exists and initialising the script with the entity.
 */
using Bolt;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class FloatingModule : PermanentModuleBase
	{
		private const int BinaryFormatVersion = 1;

		public FloatingModule()
		{
		}

		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context,
			int selfFormatVersion)
		{
		}

		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
		}

		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset);
		}

		/// <summary>
		/// Runs whenever a GameObject is attached, so Init binds the script to this entity again
		/// each time.
		/// </summary>
		public override void OnGoAttached()
		{
			var script = this.Entity.GO.AddMissingComponent<FloatingScript>();
			script.Init(Entity);
		}
	}
}
