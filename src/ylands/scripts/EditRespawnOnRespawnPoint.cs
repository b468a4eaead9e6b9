/*
 * Limited respawn strategy that sends players to a chosen spawn point. The point is saved as its
 * uid and filled in later by IAssignMeLaterScripts through AssignEditGameLogicObjects. Validation
 * flags the reference as an error when the point is not in the world.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{

[Script(Name = "Respawn point")]
public class EditRespawnOnRespawnPoint : EditCanRespawn, IReferencingEglo
{
	[Script(Name = "Respawn point")]
	public EditSpawnPoint RespawnPoint;

	public EditRespawnOnRespawnPoint()
	{
	}


	#region Implementation of RespawnStratehy

	internal override bool GetRespawnPosition(Player player, out Vector3 position, out Vector3 rotation)
	{
		if (!base.GetRespawnPosition(player, out position, out rotation))
		{
			return false;
		}

		position = RespawnPoint.Position;
		position.y = Mathf.Max(-1000, position.y); // just in case anybody has placed a rolespawn point under the floor or really high..
		// Clamped to the range -1000 to 2000: a point at y 2500 gives 2000 and one at -1200 gives
		// -1000.
		position.y = Mathf.Min(2000, position.y); 
		rotation = RespawnPoint.EulerAngles;
		return true;
	}

	protected override void DoSerialize(BinarySerializer bs)
	{
		base.DoSerialize(bs);
		// A missing point is written as Suid.Empty.
		bs.Write(RespawnPoint == null ? Suid.Empty : RespawnPoint.Uid);
		
	}

	protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts ess)
	{		
		base.DoDeserialize(bd, version, ess);
		ess.AssignMeLater(this, bd.ReadSuid());
		return true;
	}

	#endregion

	public void AssignEditGameLogicObjects(List<EditGameLogicObject> eglos)
	{
		// If the first element is not an EditSpawnPoint, the field becomes null.
		RespawnPoint = eglos[0] as EditSpawnPoint;
	}

	internal override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
		if (!ess.IsEgloInWorld(RespawnPoint))
		{
			errors.Add(new BadEgloReferenceError(GetType().GetField("RespawnPoint"), ScriptDefinitionError.SeverinityType.Error));
		}
	}
}
}
