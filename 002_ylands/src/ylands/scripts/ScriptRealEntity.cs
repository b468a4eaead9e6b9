using System.Collections.Generic;
using ylands.persistence;

namespace ylands.scripts
{

[Script(Name = "Entity")]
public class ScriptRealEntity : ScriptEntity, IReferencingEntity
{
	[Script(Name="Entity")]
	public Yuid _entityID;

	public ScriptRealEntity()
	{
		_entityID = Yuid.Empty;
	}

	#region ScriptEntity

	/// <summary>
	/// This yields nothing when the id is empty or the entity is no longer in the world.
	/// </summary>
	public override IEnumerable<Entity> GetEntities(Entity triggerObject)
	{
		Entity entity = g.World.GetEntity(_entityID);
		if (entity != null)
		{
			yield return entity;
		}
	}

	#endregion


	#region IReferencingEntity

	public void AssignEntities(List<Yuid> uids)
	{
		_entityID = uids[0];
	}
	
	#endregion

	public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
		// An empty or dangling id is an error, not a warning, because the script would have no
		// target.
		if (_entityID.IsEmpty || g.World.GetEntity(_entityID) == null)
		{
			errors.Add(new BadEntityReferenceError(GetType().GetField("_entityID"), ScriptDefinitionError.SeverinityType.Error));
		}
	}

}
}
