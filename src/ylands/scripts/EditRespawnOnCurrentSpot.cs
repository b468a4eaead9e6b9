/*
 * Limited respawn strategy. When the base count check allows it, it returns the player's current
 * position and Euler angles, so the player comes back where they died.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{

[Script(Name = "Respawn where died")]
public class EditRespawnOnCurrentSpot : EditCanRespawn
{
	public EditRespawnOnCurrentSpot()
	{
	}

	#region Implementation of RespawnStratehy

	internal override bool GetRespawnPosition(Player player, out Vector3 position, out Vector3 rotation)
	{
		if (!base.GetRespawnPosition(player, out position, out rotation))
		{
			return false;
		}

		position = player.Position;
		rotation = player.EulerAngles;
		return true;
	}

	internal override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
	}
	#endregion
}

}
