/*
 * Pairs an elevator connector, which is both an energy node and a rail, with a two-port connection
 * that relays power and draws that flow as a particle ray. The connector takes its power threshold
 * from its designation and joins the rail network manager when its game object attaches. The
 * connection copies power from whichever port is flagged as an output to the other port. It then
 * keeps the ray's direction, color and pause state in step with that flow.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ylands;

namespace ylands
{
	public class Enn_ElevatorConnector : ElevatorAbstractRail
	{
		public Enn_ElevatorConnector()
		{
		}

		/// <summary>
		/// Reserves no properties. When the module was not configured through
		/// Designation.SetupInstance, it reads the designation facet from the owner's prototype to
		/// set its threshold.
		/// </summary>
		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
			if (_designation == null)
			{
				Owner.Prototype.GetFacet<Enn_ElevatorConnector.Designation>().InitializeModule(this);
			}
		}

		public override void OnGoAttached()
        {
			base.OnGoAttached();
			// Registration needs the game object, because the manager compares collider bounds.
			ElevatorRailsManager.AddRailModule(this);
		}

		public override void SettleFlow(EnergyNetworkFlowContext context)
		{
		}

		private const int BinaryFormatVersion = 0;

		private Enn_ElevatorConnector.Designation _designation;

		[global::EditorDisplayName("Energy Elevator Connector")]
		public class Designation : EntityEnergyNetworkNodeDesignation
		{
			public Designation()
			{
			}

			public sealed override void SetupInstance(Entity newObject)
			{
				Enn_ElevatorConnector elevatorConnector = new Enn_ElevatorConnector();
				InitializeModule(elevatorConnector);
				newObject.AddModuleUnchecked(elevatorConnector);
			}

			/// <summary>
			/// Links the module back to this designation and sets the energy it needs to
			/// PowerThreshold.
			/// </summary>
			public void InitializeModule(Enn_ElevatorConnector module)
			{
				module._designation = this;
				module.Initialize(1, 0, 0f);
				module.EnergyNeeded = PowerThreshold;
			}

			public float PowerThreshold;
		}
	}

	public class Enc_Trivial : EnergyNetworkConnection
	{
		public Enc_Trivial()
		{
		}

		/// <summary>
		/// Port1 wins when both ports are flagged as outputs. When neither is flagged, no power
		/// moves and the ray keeps its last direction.
		/// </summary>
		public override void SettleFlow(EnergyNetworkFlowContext contextl)
		{
			EnergyNetworkPort sourcePort = null;
			EnergyNetworkPort targetPort = null;
			if ((this.Port1.Flags & EnergyNetworkPortFlags.FunctionOutput) != 0)
			{
				sourcePort = this.Port1;
				targetPort = this.Port2;
			}
			else if ((this.Port2.Flags & EnergyNetworkPortFlags.FunctionOutput) != 0)
			{
				sourcePort = this.Port2;
				targetPort = this.Port1;
			}
			if (sourcePort != null)
			{
				targetPort.Power = sourcePort.Power;
			}
			// Without a source, the stored direction is passed back unchanged, so UpdateVisual
			// sees no reversal and only refreshes the pause state.
			bool flowFromPort1 = (sourcePort == null) ? this._visualFlowPort1Origin : object.ReferenceEquals(sourcePort, this.Port1);
			this.UpdateVisual(flowFromPort1);
		}

		public override void DestroyVisual()
		{
			if (this._visual != null)
			{
				if (this._visualScript != null)
				{
					// The script is unregistered before the ray is destroyed, so the manager holds
					// no script for a ray that is gone.
					SegmentParticleRayManager.Remove(this._visualScript);
				}
				this._visual.Destroy();
				this._visual = null;
			}
		}

		public override void CreateVisual()
		{
			if (this._visual == null)
			{
				UnityEngine.Vector3 fromPosition = this.Port1.Transform.position;
				UnityEngine.Vector3 toPosition = this.Port2.Transform.position;
				if (!this._visualFlowPort1Origin)
				{
					global::Swapper.Swap<UnityEngine.Vector3>(ref fromPosition, ref toPosition);
				}
				SegmentParticleRay.Color color = SegmentParticleRay.Color.Green;
				UnityEngine.Color32? pauseColor = null;
				// A ray whose origin port carries no power is drawn white, using the pause color.
				if (this.IsVisualPaused())
				{
					color = SegmentParticleRay.Color.White;
					pauseColor = Enc_Trivial.PauseColor;
				}
				this._visual = SegmentParticleRay.Create(fromPosition, toPosition, color, pauseColor);
				// The script that tracks port positions is created and registered only when the
				// entity at either end has Storage; otherwise no script is kept.
				if (this.Port1.Node.Entity.Storage != null || this.Port2.Node.Entity.Storage != null)
				{
					this._visualScript = new SegmentParticleRayScript();
					SegmentParticleRayManager.Add(this._visualScript);
					this._visualScript.PortFrom = this.Port1;
					this._visualScript.PortTo = this.Port2;
					this._visualScript.From = fromPosition;
					this._visualScript.To = toPosition;
					this._visualScript.Connection = this;
				}
				else
				{
					this._visualScript = null;
				}
			}
		}

		public override void UpdateVisualPosition()
		{
			if (this._visual != null)
			{
				UnityEngine.Vector3 fromPosition = this.Port1.Transform.position;
				UnityEngine.Vector3 toPosition = this.Port2.Transform.position;
				if (!this._visualFlowPort1Origin)
				{
					global::Swapper.Swap<UnityEngine.Vector3>(ref fromPosition, ref toPosition);
				}
				SegmentParticleRay.Color color = SegmentParticleRay.Color.Green;
				UnityEngine.Color32? pauseColor = null;
				if (this.IsVisualPaused())
				{
					color = SegmentParticleRay.Color.White;
					pauseColor = Enc_Trivial.PauseColor;
				}
				this._visual.Setup(fromPosition, toPosition, color, pauseColor);
				if (this._visualScript != null)
				{
					this._visualScript.PortFrom = this.Port1;
					this._visualScript.PortTo = this.Port2;
					this._visualScript.From = fromPosition;
					this._visualScript.To = toPosition;
				}
			}
		}

		private bool IsVisualPaused()
		{
			// The origin is Port1 or Port2, chosen by the stored direction. Zero or negative power
			// at the origin counts as paused.
			EnergyNetworkPort originPort = this._visualFlowPort1Origin ? this.Port1 : this.Port2;
			return originPort.Power <= 0f;
		}

		private void UpdateVisual(bool flowFromPort1)
		{
			if (this._visual != null)
			{
				// A reversed flow needs the ray's endpoints swapped, so the ray is rebuilt.
				// Rebuilding also applies the pause state, which is why the method returns early
				// here.
				if (flowFromPort1 != this._visualFlowPort1Origin)
				{
					this._visualFlowPort1Origin = flowFromPort1;
					this.DestroyVisual();
					this.CreateVisual();
					return;
				}
				bool paused = this.IsVisualPaused();
				if (!paused)
				{
					this._visual.UnpauseAndRestoreColor();
				}
				else
				{
					this._visual.PauseWithColor(Enc_Trivial.PauseColor);
				}
				this._visual.SetColor(paused ? SegmentParticleRay.Color.White : SegmentParticleRay.Color.Green);
			}
		}

		private SegmentParticleRayScript _visualScript;

		private SegmentParticleRay _visual;

		/// <summary>
		/// Stays false until a flow from Port1 is seen, so a newly created ray runs from Port2 to
		/// Port1.
		/// </summary>
		private bool _visualFlowPort1Origin;

		public static readonly UnityEngine.Color32 PauseColor = new UnityEngine.Color32(189, 189, 189, 189);
	}
}
