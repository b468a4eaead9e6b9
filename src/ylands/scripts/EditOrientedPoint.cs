/*
 * Game logic object for a plain oriented point. It adds no data or checks to its world base,
 * becomes a PlayOrientedPoint at play time and uses the OrientedPoint prefab.
 */
using System.Collections.Generic;

namespace ylands.scripts
{
public sealed class EditOrientedPoint : EditWorldGameLogicObject
{
	public EditOrientedPoint()
	{
	}


	protected override PlayGameLogicObject NewPlayObject()
	{
		return new PlayOrientedPoint();
	}

	internal override EditGameLogicObject.GameLogicType EgloType()
	{
		return EditGameLogicObject.GameLogicType.OrientedPoint;
	}

	public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
	}

	public override string GetPrefabRelativePath()
	{
		return "OrientedPoint";
	}

}
}
