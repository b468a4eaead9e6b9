using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// An energy generator which simply generates power.
	/// </summary>
	internal sealed class Enn_YlandiumGenerator : InOutEnergyNode
	{
		[EditorDisplayName("Energy Generator")]
		public sealed class Designation : EntityEnergyNetworkNodeDesignation
		{
			public float GeneratedPower;
			/// <summary>
			/// Power is split evenly among connected output ports only; unconnected ports keep
			/// their previous value.
			/// </summary>
			public int OutputPortCount;

			public override void SetupInstance(Entity newObject)
			{
				var module = new Enn_YlandiumGenerator();
				InitializeModule(module);
				newObject.AddModule(module);
			}
			
			public void InitializeModule(Enn_YlandiumGenerator module)
			{
				module._designation = this;
				module.Initialize(0, OutputPortCount, GeneratedPower);
			}
		}

		private const int BinaryFormatVersion = 0;

		private Designation _designation;

		#region Lifetime

		public Enn_YlandiumGenerator()
		{
			EnergyNeeded = EnergyUsed = 0;
		}

		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset);
			if (_designation == null)
			{
				var fac = parent.Prototype.GetFacet<Designation>();
				fac.InitializeModule(this);
			}
		}

		#endregion
		
		#region EnergyNetworkNode

		/// <summary>
		/// Reports _mod as it stands, without the clamp at zero the base class applies.
		/// </summary>
		public override float EnergyGenerated => _mod;

		public override void SettleFlow(EnergyNetworkFlowContext context)
		{
			// Find number of ports we are connected to and how much power we should provide to each port
			int nPorts = 0;
			for (int i = 0; i < _nOutputs; i++)
					if (GetOutputPort(i).IsConnected)
						nPorts++;
			// When no outputs are connected nPorts is 0 and the float division gives infinity or
			// NaN, but no port takes that value. GeneratedPower 12 over 3 connected ports gives 4
			// per port.
			float powerPerPort = _mod / nPorts;
			
			EnergyUsed = 0;
			for (int i = 0; i < _nOutputs; i++)
			{
				var port = GetOutputPort(i);
				if (port.IsConnected)
					port.Power = powerPerPort;
			}
			
			// EnergyUsed was reset above, so this sum replaces rather than adds to the last value.
			CalculateUsedEnergy();
		}

		/// <summary>
		/// Iterate over every connected node and sum up their EnergyUsed.
		/// </summary>
		private void CalculateUsedEnergy()
		{
			// Depth-first walk along output ports that adds the EnergyUsed of every downstream
			// node. Each node is visited and counted once, even when reached by two paths.
			var toBeVisited = StaticListInstance<EnergyNetworkNode>.ClearAndGet();
			var visited = new HashSet<EnergyNetworkNode> { this };
			toBeVisited.PushBack(this);
			
			while (toBeVisited.Count > 0)
			{
				var node = toBeVisited.Back();
				toBeVisited.PopBack();
				
				// Iterate over all ports of the node
				for (int i = 0; i < node.Ports.Length; i++)
				{
					var port = node.Ports[i];
					// Enqueue an output port for visiting if it has a connected node
					if (port.Function == EnergyNetworkPortFlags.FunctionOutput)
					{
						if (port.IsConnected && visited.Add(port.ConnectedPort.Node))
						{
							toBeVisited.PushBack(port.ConnectedPort.Node);
							EnergyUsed += port.ConnectedPort.Node.EnergyUsed;
						}
					}
				}
			}
		}

		#endregion
	}
}
