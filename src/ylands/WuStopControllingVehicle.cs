/*
 * World update that takes a player out of a vehicle. Fire dispatches the update with both ids and
 * applies it locally at once; clients look up both ids and apply it when both exist. Apply calls
 * Leave on the player's current anchor, resets walking and animation, relocates the player to the
 * vehicle's character anchor, and lets the script stop controlling.
 */
using System;
using ylands.gui;

namespace ylands
{
	//=============================================================================
	public class WuStopControllingVehicle : EntityScopedWorldUpdateBase
	{
		//===============================================================================================
		public Yuid ControlledVehicle;
		public Yuid VehicleOwner;

		//===============================================================================================
		public static void Fire(Vehicle vehicle,
								Player newMaster)
		{
			WorldUpdate.Dispatch(new WuStopControllingVehicle() {
				VehicleOwner = newMaster.Uid,
				ControlledVehicle = vehicle.Uid,
			});

			Apply(vehicle, newMaster);
		}

		//---------------------------------------------------------------------------------------------
		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    base.DoSerialize(s);
		    s.Write(ControlledVehicle);
		    // Same field order as DoDeserialize, which reads both ids back as unsigned ints.
		    s.Write(VehicleOwner);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    base.DoDeserialize(d);
		    ControlledVehicle = new Yuid(d.ReadUInt());
		    VehicleOwner = new Yuid(d.ReadUInt());
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			Player newMaster = g.World.GetEntity(this.VehicleOwner) as Player;
			Vehicle vehicle = g.World.GetEntity(this.ControlledVehicle) as Vehicle;
			if (vehicle != null && newMaster != null)
			{
				Apply(vehicle, newMaster);
			}
			
			return base.UpdateClientState(state);
		}

		//===============================================================================================
		public static void Apply(Vehicle vehicle, Player player)
		{
			// When the anchor is this vehicle, Leave sets the motion to FREE_FALL; the next line
			// then overrides it to WALK.
			player.Anchor.Leave(player);
			player.Motion.Type = MotionType.WALK;
			player.UsedVehicle = null;
			player.Script.Animations.SetBoolParam(AnimatorNameHash.ControlVehicle, false);
			
			// The player is placed at the seat's world position, which is read before
			// StopControlling runs.
			player.Relocate(vehicle.Script.GetCharacterAnchor().position, true);
			
			// The base VehicleScript.StopControlling unsubscribes its trial-panel handler.
			vehicle.Script.StopControlling();
			
			if (player.IsLocal)
			{
				g.Focusables.SetActive(true);
			}
		}
	}
}
