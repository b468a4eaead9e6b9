/*
 * Implements a plain pass-through node that forwards its input to its output minus a 1-unit loss,
 * never going below zero.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using ylands;

namespace ylands
{
	public sealed class Enn_Node : PassthroughNetworkNode
	{
		[global::EditorDisplayName("Energy Node")]
		public class Designation : TrivialNetworkNodeDesignation<Enn_Node>
		{
			public Designation() : base()
			{
			}
		}

		public Enn_Node()
		{
			this._mod = -1f;
		}

		public void ChangeDirection()
		{
			UnityEngine.Debug.LogErrorFormat("obsolte", new object[0]);
		}

		public bool ArePortsReverted
		{
			get
			{
				UnityEngine.Debug.LogErrorFormat("obsolte", new object[0]);
				return false;
			}
		}

		public bool IsDirected
		{
			get
			{
				UnityEngine.Debug.LogErrorFormat("obsolte", new object[0]);
				return false;
			}
		}

		public sealed override void SettleFlow(EnergyNetworkFlowContext context)
		{
			this.EnergyUsed = 0f;
			// These defaults hold when the ports cannot be resolved or nothing passes through:
			// nothing is used and 1 unit is needed.
			this.EnergyNeeded = -this._mod;
			EnergyNetworkPort output;
			EnergyNetworkPort input;
			if (base.GetOutInPorts(out output, out input))
			{
				// For example, input 3 gives output 2 and uses 1. Input 0.5 gives 0 and leaves the
				// need at 1.
				float outputPower = UnityEngine.Mathf.Max(input.Power + this._mod, 0f);
				if (outputPower > 0f)
				{
					this.EnergyUsed = -this._mod;
					this.EnergyNeeded = 0f;
				}
				output.Power = outputPower;
			}
		}

		private const int BinaryFormatVersion = 1;
	}
}
