/*
 * World update that puts a player in control of a vehicle. Fire dispatches the update with both
 * ids and applies it locally at once. Clients receiving it look up both ids and apply the same
 * change, skipping it when either entity is missing. Apply clears the player's active hotbar slot,
 * enters the vehicle, and for the local player turns focusables off.
 */
using ylands.gui;

namespace ylands
{
	//=============================================================================
	public class WuStartControlVehicle : EntityScopedWorldUpdateBase
	{
		//===============================================================================================
		public Yuid ControlledVehicle;
		public Yuid VehicleOwner;


		//===============================================================================================
		public static void Fire(Vehicle vehicle, Player newMaster)
		{
			WorldUpdate.Dispatch(new WuStartControlVehicle() {
				VehicleOwner = newMaster.Uid,
				ControlledVehicle = vehicle.Uid,
			});

			Apply(vehicle, newMaster);
		}

		//---------------------------------------------------------------------------------------------
		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    base.DoSerialize(s);
		    // The ids are written in the order DoDeserialize reads them back, as unsigned ints.
		    s.Write(ControlledVehicle);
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
			if (vehicle != null && newMaster != null && vehicle != null)
			{
				Apply(vehicle, newMaster);
			}
			
			return base.UpdateClientState(state);
		}

		//===============================================================================================
		public static void Apply(Vehicle vehicle, Player player)
		{
			// Index -1 means no active slot. Player state, hotbar GUI and change callbacks are
			// updated in that order before the player enters.
			player._activeHotbarIndex = -1;
			
			player._MatchStateWithActiveHotbarSlot();
			ylands.gui.g.YHotbar
				.RequestActivateHotbarSlotIndex(-1, true);
			player.Callbacks.OnActiveHotbarSlotChange.Invoke();
			
			vehicle.Enter(player);
			if (player.IsLocal)
			{
				g.Focusables.SetActive(false);
			}
		}
	}
}
