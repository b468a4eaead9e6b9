/*
 * Script entity for whatever entity triggered the script: GetEntities yields the triggerObject
 * argument unchanged, and there is no data to serialize.
 */
using System.Collections.Generic;
using ylands.persistence;

namespace ylands.scripts
{

[ScriptAttribute(Name="Trigger object")]
public class ScriptTriggerObjectEntity : ScriptEntity
{

	#region implementation of ScriptEntity

	public override IEnumerable<Entity> GetEntities(Entity triggerObject)
	{
		yield return triggerObject;
	}


	protected override void DoSerialize(BinarySerializer bs)
	{
	}

	protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		return true;
	}

	#endregion

}

}
