/*
 * Respawn strategy that refuses every respawn: GetRespawnPosition returns false with zero position
 * and rotation, the count is 0, and there is nothing to serialize or validate.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{

[Script(Name = "Cannot respawn")]
public class EditCannotRespawn : EditRespawnStrategy
{
	public EditCannotRespawn()
	{
	}

	internal override bool GetRespawnPosition(Player player, out Vector3 position, out Vector3 rotation)
	{
		position = Vector3.zero;
		rotation = Vector3.zero;
		return false;
	}

	internal override int GetRespawnCount()
	{
		return 0;
	}

	protected override void DoSerialize(BinarySerializer bs)
	{
	}

	protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		return true;
	}

	internal override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
	}
}

}
