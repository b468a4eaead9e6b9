/*
 * World game logic object that marks a spawn point and has no data of its own.
 * EditRespawnOnRespawnPoint refers to it by uid and reads its position and angles. At play time it
 * becomes a PlaySpawnPoint.
 */
using System.Collections.Generic;
using ylands.persistence;

namespace ylands.scripts
{
	public sealed class EditSpawnPoint : EditWorldGameLogicObject
	{
		public EditSpawnPoint()
		{
		}


		protected override PlayGameLogicObject NewPlayObject()
		{
			return new PlaySpawnPoint();
		}

		internal override EditGameLogicObject.GameLogicType EgloType()
		{
			return EditGameLogicObject.GameLogicType.SpawnPoint;
		}

		public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
		{
		}

		public override string GetPrefabRelativePath()
		{
			return "SpawnPoint";
		}
	}
}
