/*
 * Script entity that resolves to the players who hold a given role. The role is saved as its uid
 * and filled in later through AssignEditGameLogicObjects. A role that is not in the world gives
 * only a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts {


[Script(Name = "Player Role")]
public class ScriptPlayerRoleEntity : ScriptEntity, IReferencingEglo
{
	[Script(Name="Role")]
	public EditPlayerRole PlayerRole;

	#region Implementation of ScriptEntity

	public override IEnumerable<Entity> GetEntities(Entity triggerObject)
	{
		// In scenario editor mode the role filter is skipped and g.Player is yielded.
		if (g.IsScenarioEditorMode)
		{
			yield return g.Player;
		}
		else if (PlayerRole != null)
		{
			foreach (Player player in g.Players)
			{
				// Players match when their role's edit object has this role's uid. With no role
				// set, nothing is yielded.
				if (player.PlayerRole.Eglo.Uid == PlayerRole.Uid)
				{
					yield return player;
				}
			}
		}
	}

	protected override void DoSerialize(BinarySerializer bs)
	{
		bs.Write(PlayerRole == null ? Suid.Empty : PlayerRole.Uid);
	}

	protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		css.AssignMeLater(this, bd.ReadSuid());
		return true;
	}

	#endregion

	#region Implementation of IReferencingEglo

	public void AssignEditGameLogicObjects(List<EditGameLogicObject> eglos)
	{
		PlayerRole = eglos[0] as EditPlayerRole;
	}


	#endregion

	public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
		if (!ess.IsEgloInWorld(PlayerRole))
		{
			errors.Add(new BadEgloReferenceError(GetType().GetField("PlayerRole"), ScriptDefinitionError.SeverinityType.Warning));
		}
	}
}
}
