/*
 * Implements an appliance that switches on when its single input reaches the designation's
 * PowerThreshold and off when the input drops below it. Each change of state raises energy_on or
 * energy_off on the owner, on the master only. It also enables or disables the first Light under
 * the game object.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using ylands;

namespace ylands
{
	public sealed class Enn_Switchable : InOutEnergyNode
	{
		[global::EditorDisplayName("Energy Appliance")]
		public sealed class Designation : EntityEnergyNetworkNodeDesignation
		{
			public Designation()
			{
			}

			public sealed override void SetupInstance(Entity newObject)
			{
				Enn_Switchable module = new Enn_Switchable();
				this.InitializeModule(module);
				newObject.AddModule(module);
			}

			public void InitializeModule(Enn_Switchable module)
			{
				module._designation = this;
				module.Initialize(1, 0, 0f);
				module.EnergyNeeded = this.PowerThreshold;
			}

			public float PowerThreshold;
		}

		public Enn_Switchable()
		{
		}

		public sealed override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			base._SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
			if (this._designation == null)
			{
				Enn_Switchable.Designation facet = parent.Prototype.GetFacet<Enn_Switchable.Designation>();
				if (facet != null)
				{
					facet.InitializeModule(this);
				}
			}
		}

		public sealed override void SettleFlow(EnergyNetworkFlowContext context)
		{
			bool isOn = this._isOn;
			// For example, with threshold 2, input 2 turns the appliance on and uses 2. Input 1.9
			// turns it off and reports 2 as needed.
			if (this.GetInputPort(0).Power >= this._designation.PowerThreshold)
			{
				this._isOn = true;
				this.EnergyUsed = this._designation.PowerThreshold;
				this.EnergyNeeded = 0f;
				// Events and visual updates fire only when the state changes, not on every settle.
				if (this._isOn != isOn)
				{
					// Only the master raises the event, while every instance updates its own
					// visual.
					if (g.IsMaster)
					{
						this.Owner.HandleEvent("energy_on", null);
					}
					this.SynchronizeGameObjectState();
				}
				return;
			}
			this._isOn = false;
			this.EnergyUsed = 0f;
			this.EnergyNeeded = this._designation.PowerThreshold;
			if (this._isOn != isOn)
			{
				if (g.IsMaster)
				{
					this.Owner.HandleEvent("energy_off", null);
				}
				this.SynchronizeGameObjectState();
			}
		}

		public sealed override void DeserializeFromBinary(global::ylands.persistence.BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
		{
			base.DeserializeFromBinary(s, context, selfFormatVersion);
			// On a save load, if the entity's prototype has no energy node designation, the module
			// removes itself from the entity and from its network's node list.
			if (context.IsSaveLoad && this.Entity.Prototype.GetFacet<EntityEnergyNetworkNodeDesignation>() == null)
			{
				this.Entity.RemoveModule(this);
				if (this.Network != null)
				{
					this.Network.Nodes.Remove(this);
				}
			}
		}

		public sealed override void OnGoAttached()
		{
			base.OnGoAttached();
			this.SynchronizeGameObjectState();
		}

		private void SynchronizeGameObjectState()
		{
			if (this.Owner.GO)
			{
				// Only the first Light found on the game object or its children is toggled.
				UnityEngine.Light componentInChildren = this.Owner.GO.GetComponentInChildren<UnityEngine.Light>();
				if (componentInChildren != null)
				{
					componentInChildren.enabled = this._isOn;
				}
			}
		}

		private const int BinaryFormatVersion = 0;

		private Enn_Switchable.Designation _designation;

		private bool _isOn;
	}
}
