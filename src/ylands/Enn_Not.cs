/*
 * Implements an inverter: any positive input blocks the output, and an unpowered input makes the
 * node emit the designation's GeneratedPower.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using ylands;
using Random = System.Random;
using Type = System.Type;

namespace ylands
{
	public class Enn_Not : InOutEnergyNode
	{
		public Enn_Not()
		{
			this.EnergyNeeded = (this.EnergyUsed = 0f);
		}

		public sealed override void SettleFlow(EnergyNetworkFlowContext context)
		{
			float power = this.GetInputPort(0).Power;
			if (power > 0f)
			{
				this.GetOutputPort(0).Power = 0f;
				// The whole input power counts as used. For example, input 3 reports 3 used and
				// gives output 0.
				this.EnergyUsed = power;
				this.EnergyNeeded = 0f;
				return;
			}
			// The output comes from the designation and the node reports no need for it. For
			// example, input 0 with a GeneratedPower of 5 emits 5.
			this.GetOutputPort(0).Power = this._designation.GeneratedPower;
			this.EnergyUsed = 0f;
			this.EnergyNeeded = 0f;
		}

		private const int BinaryFormatVersion = 0;

		private Enn_Not.Designation _designation;

		[global::EditorDisplayName("Energy Not")]
		public sealed class Designation : EntityEnergyNetworkNodeDesignation
		{
			public Designation()
			{
			}

			public sealed override void SetupInstance(Entity newObject)
			{
				Enn_Not module = new Enn_Not();
				this.InitializeModule(module);
				newObject.AddModule(module);
			}

			public void InitializeModule(Enn_Not module)
			{
				module._designation = this;
				module.Initialize(1, 1, this.GeneratedPower);
			}

			public float GeneratedPower;
		}
	}
}
