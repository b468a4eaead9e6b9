/*
 * Base class for nodes whose input ports come first in Ports, followed by their output ports.
 * Subclasses must call Initialize before any port accessor is used, because the accessors depend
 * on _nInputs.
 */
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// In-out energy nodes have input and output ports
	/// </summary>
	public abstract class InOutEnergyNode : EnergyNetworkNode
	{
		public float _mod;
		public int _nInputs;
		public int _nOutputs;

		protected InOutEnergyNode()
		{
		}

		protected void Initialize(int nInputs, int nOutputs, float mod)
		{
			_mod = mod;
			_nInputs = nInputs;
			_nOutputs = nOutputs;

			// Layout example: 2 inputs and 1 output give inputs at indices 0 and 1 and output 0 at
			// index 2.
			var ports = new EnergyNetworkPort[nInputs + nOutputs];

			int i = 0;
			for (; i < nInputs; i++)
				ports[i] = new EnergyNetworkPort { Flags = EnergyNetworkPortFlags.TypeInput | EnergyNetworkPortFlags.FunctionInput };
			for (; i < ports.Length; i++)
				ports[i] = new EnergyNetworkPort { Flags = EnergyNetworkPortFlags.TypeOutput | EnergyNetworkPortFlags.FunctionOutput };

			SetupPorts(this, ports);
		}

		public EnergyNetworkPort GetInputPort(int i)
		{
			return Ports[i];
		}

		public EnergyNetworkPort GetOutputPort(int i)
		{
			return Ports[i + _nInputs];
		}

		/// <summary>
		/// A negative modifier marks a consumer, which is reported as generating 0.
		/// </summary>
		public override float EnergyGenerated => Mathf.Max(_mod, 0);

		public override EnergyNetworkPort GetPortFromInOutIndex(bool output, int index)
		{
			return Ports[output ? index + _nInputs : index];
		}
	}
}
