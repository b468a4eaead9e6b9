/*
 * Sends its input, minus a loss, to one of two outputs, picked at random each time power returns.
 * Both outputs are zeroed while the input is unpowered.
 */
using System;
using System.Runtime.CompilerServices;
using ylands;

namespace ylands
{
	public class Enn_RandomDistributor : InOutEnergyNode
	{
		[global::EditorDisplayName("Energy Random Distributor")]
		public class Designation : TrivialNetworkNodeDesignation<Enn_RandomDistributor>
		{
			public Designation() : base()
			{
			}
		}

		public Enn_RandomDistributor()
		{
			base.Initialize(1, 2, -1f);
		}

		public sealed override void SettleFlow(EnergyNetworkFlowContext context)
		{
			bool isOn = this._isOn;
			float power = this.GetInputPort(0).Power;
			if (power > 0f)
			{
				this._isOn = true;
				// A new output is picked only on an off-to-on change, so the choice holds for as
				// long as power stays on.
				if (isOn != this._isOn)
				{
					// The upper bound is exclusive, so this yields 0 or 1.
					this._outputNo = UnityEngine.Random.Range(0, 2);
				}
				float outputPower = UnityEngine.Mathf.Max(0f, power + this._mod);
				this.GetOutputPort(this._outputNo).Power = outputPower;
				this.GetOutputPort(1 - this._outputNo).Power = 0f;
				this.EnergyUsed = -this._mod;
				this.EnergyNeeded = 0f;
				return;
			}
			this._isOn = false;
			this.GetOutputPort(0).Power = (this.GetOutputPort(1).Power = 0f);
			this.EnergyUsed = 0f;
			this.EnergyNeeded = -this._mod;
		}

		private const int BinaryFormatVersion = 0;

		private int _outputNo;

		private bool _isOn;
	}
}
