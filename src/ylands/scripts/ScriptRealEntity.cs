/*
 * Script entity that points to one world entity by its Yuid. The id is read as a raw uint and
 * passed to AssignEntities later. GetEntities yields the entity only while it exists, and
 * validation reports an error for an empty id or a missing entity.
 */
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

	public override IEnumerable<Entity> GetEntities(Entity triggerObject)
	{
		// A removed entity gives an empty sequence, not a null element.
		Entity entity = g.World.GetEntity(_entityID);
		if (entity != null)
		{
			yield return entity;
		}
	}

	protected override void DoSerialize(BinarySerializer bs)
	{
		bs.Write(_entityID);
	}

	protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		// The id is handed over once the whole level is read, as entity ids may be remapped.
		css.AssignMeLater(this, new Yuid(bd.ReadUInt()));
		return true;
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
		if (_entityID.IsEmpty || g.World.GetEntity(_entityID) == null)
		{
			errors.Add(new BadEntityReferenceError(GetType().GetField("_entityID"), ScriptDefinitionError.SeverinityType.Error));
		}
	}

}
}
