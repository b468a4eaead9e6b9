/*
 * Serializable base for ways to choose where a player spawns. Subclasses produce a position and
 * rotation and report errors in their settings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands.scripts
{
    public abstract class EditSpawnStrategy : NotSealedClassSeriazable<EditSpawnStrategy>
    {
        internal abstract void GetNewSpawnPosition(HeightMapGenerator heighMap, YlandSettings settings, out Vector3 playerPosition, out Vector3 playerRotation );

        internal abstract void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess);
    }
}
