/*
 * Passes movement input to the machine the player is operating, with the timestep and first-call
 * flag unchanged.
 */
using UnityEngine;

namespace ylands
{
    public static class InputOverriddenMotion
    {
		public static void ParseInput(Player player, MovementInstructions instructions, float dt, bool firstTime){
			if(player.IsOperatingMachine && player.UsedMachine != null){
				player.UsedMachine.HandleInput(instructions, dt, firstTime);
			}

			if(player.IsControllingVehicle){
			}
		}
    }
}
