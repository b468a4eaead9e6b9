/*
 * A two-port conductor whose universal ports have no fixed direction. Which port acts as input is
 * read from each port's Function at query time, and the node itself generates no energy.
 */
using ylands.persistence;

namespace ylands
{
	public abstract class PassthroughNetworkNode : EnergyNetworkNode
	{
		public float _mod;

		public PassthroughNetworkNode()
		{
			// Setup ports
			var port0 = new EnergyNetworkPort { Flags = EnergyNetworkPortFlags.TypeUniversal }; 
			var port1 = new EnergyNetworkPort { Flags = EnergyNetworkPortFlags.TypeUniversal };

			SetupPorts(this, port0, port1);
		}

		/// <summary>
		/// Get the output and input ports of the conductor; false if all couplings output
		/// </summary>
		public bool GetOutInPorts(out EnergyNetworkPort output, out EnergyNetworkPort input)
		{
			output = input = null;

			// Port 0 is tested first. If neither port is an input, both out values stay null and
			// the result is false.
			if (Ports[0].Function == EnergyNetworkPortFlags.FunctionInput)
			{
				input = Ports[0];
				output = Ports[1];
			}
			else if (Ports[1].Function == EnergyNetworkPortFlags.FunctionInput)
			{
				output = Ports[0];
				input = Ports[1];
			}
			return output != null;
		}

		public override EnergyNetworkPort GetPortFromInOutIndex(bool output, int index)
		{
			// The index is ignored: input always maps to port 0 and output to port 1, whatever the
			// ports' current functions.
			return Ports[output ? 1 : 0];
		}

		public override EnergyNetworkPort GetPairedPort(EnergyNetworkPort port)
		{
			// Any port other than Ports[0], including one not on this node, yields Ports[0].
			return port == Ports[0] ? Ports[1] : Ports[0];
		}

		#region private stuff
		
		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
		{
			base.DeserializeFromBinary(s, context, selfFormatVersion);
			
			// Data saved with format versions 22 through 29 carries one extra bool, which is read
			// and discarded to keep the stream aligned.
			if (context.FormatVersion >= 22 && context.FormatVersion < 30)
			{
				s.ReadBool(); // isInput which is unused
			}
		}

		#endregion
		#region IEnergyGenerator

		public override float EnergyGenerated => 0f;
		#endregion //IEnergyGenerator
	}
}
