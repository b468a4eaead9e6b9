/*
 * Keeps an anchor lever's up or down state as entity property 0. It changes that state through
 * script events and switch actions, and mirrors it to the owning Boat's IsAnchored flag and to the
 * lever's rotation. The state is saved as one bool, and clients apply it again when the property
 * changes.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class ShipAnchorLeverModule : ShipPartModule
	{
		public enum Properties
		{
			_BEGIN,
			/// <summary>
			/// SWITCH_ON shares the value 0 with _BEGIN, so the single property sits at index 0.
			/// </summary>
			SWITCH_ON = 0,
			_END = 1,
			_COUNT = 1
		}

		private const int BinaryFormatVersion = 0;

		private Transform _lever;

		[Script(Description = "", Name = "Is Down")]
		public bool Down
		{
			get
			{
				// The property is stored as a float, 1 for down and 0 for up.
				return GetProperty(0) != 0f;
			}
			private set
			{
				SetProperty(0, value ? 1 : 0);
			}
		}

		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 1);
		}

		public override YAction SelectAction(Player player)
		{
			// Only a lever stored in something offers an action, and the action toggles the
			// current state.
			if (base.Entity.Storage != null)
			{
				if (Down)
				{
					return ActSwitchOff.Instance;
				}
				return ActSwitchOn.Instance;
			}
			return null;
		}

		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
		{
			Down = s.ReadBool();
		}

		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
			s.Write(Down);
		}

		public override bool HandleEvent(string type, object data)
		{
			switch (type)
			{
			case "switch":
				SetActive(!Down);
				return true;
			case "switch_on":
				SetActive(true);
				return true;
			case "switch_off":
				SetActive(false);
				return true;
			default:
				return false;
			}
		}

		private void SetActive(bool active)
		{
			// Does nothing when the state is unchanged, so repeated switch_on events do not flush
			// again.
			if (active == Down)
			{
				return;
			}
			Down = active;
			if (base.Entity.Storage != null)
			{
				(base.Entity.Storage as Boat).IsAnchored = Down;
			}
			SynchronizeGameObjectState(Down);
			global::ylands.Entity.FlushPropertyChanges(base.Entity);
		}

		public override void OnGoAttached()
		{
			base.OnGoAttached();
			// Looks through direct children and their own children for a name containing _Lever.
			foreach (Transform transform in base.Entity.GO.transform)
			{
				if (transform.name.Contains("_Lever"))
				{
					_lever = transform;
					break;
				}
				foreach (Transform child in transform)
				{
					if (child.name.Contains("_Lever"))
					{
						_lever = child;
						break;
					}
				}
			}
			SynchronizeGameObjectState(Down);
		}

		public override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
		{
			// Tests this module's own bit in the changed flags. With offset 3, flags 0b1000
			// trigger the update.
			if ((changedPropertyFlags >> base._propertyBufferOffset & 1uL) != 0L)
			{
				if (base.Entity.Storage != null)
				{
					(base.Entity.Storage as Boat).IsAnchored = Down;
				}
				SynchronizeGameObjectState(Down);
			}
		}

		private void SynchronizeGameObjectState(bool on)
		{
			if ((bool)base.Entity.GO)
			{
				// Down tilts the lever to 315 degrees about its local z axis; up resets its
				// rotation.
				_lever.localEulerAngles = (on ? new Vector3(0f, 0f, 315f) : Vector3.zero);
			}
		}
	}
}
