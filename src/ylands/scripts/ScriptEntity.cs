using System.Collections.Generic;

namespace ylands.scripts
{

/// <summary>
/// The entities a script action works on, found when the action runs.
/// </summary>
public abstract class ScriptEntity : NotSealedClassSeriazable<ScriptEntity>
{
	protected ScriptEntity() : base()
	{
	}

	/// <summary>
	/// triggerObject is the entity that set the script off, or null.
	/// </summary>
	public abstract IEnumerable<Entity> GetEntities(Entity triggerObject);

	public virtual void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
	}
}
}
