/*
 * Spawn strategy that places a new player on a beach. It has no data of its own, so it writes
 * nothing, always deserializes successfully and reports no errors.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts {


[Script(Name= "Spawn on a beach")]
public sealed class EditBeachSpawnStrategy : EditSpawnStrategy
{
	public EditBeachSpawnStrategy() : base()
	{
	}

	protected override void DoSerialize(BinarySerializer bs)
	{
	}

	protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		return true;
	}

	#region Implementation of SpawnStrategy

	internal override void GetNewSpawnPosition(HeightMapGenerator heightMap, YlandSettings settings, out Vector3 playerPosition, out Vector3 playerRotation)
	{
		// The beach point is raised by the sea water level along the up axis: with a level of 12,
		// the position ends 12 units higher.
		playerPosition = TerrainUtil.GetBeachPositionAndRotation(heightMap, settings, out playerRotation) + (float) settings.mSeaWaterLevel*Vector3.up;

	}

	internal override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
	}

	#endregion
}
}
