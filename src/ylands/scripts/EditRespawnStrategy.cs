/*
 * Abstract base for the respawn rules a player role holds, serialized polymorphically. Subclasses
 * decide whether and where a player respawns, report a respawn limit and validate themselves.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{
	public abstract class EditRespawnStrategy : NotSealedClassSeriazable<EditRespawnStrategy>
	{
		internal abstract bool GetRespawnPosition(Player player, out Vector3 position, out Vector3 rotation);
		internal abstract int GetRespawnCount();
		internal abstract void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess);
	}
}
