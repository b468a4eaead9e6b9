/*
 * Resolves references in the same call that requests them instead of deferring them: each
 * AssignMeLater call looks up or forwards the uids and hands them to the referencing object
 * straight away, and the static Instance serves every caller.
 */
using System.Collections.Generic;

namespace ylands.scripts
{
	public class AssignImmidiatelyScripts : IAssignMeLaterScripts
	{
		private List<EditGameLogicObject > _eglos = new List<EditGameLogicObject>();
		private List<Yuid> _entities = new List<Yuid>();
		public void AssignMeLater(IReferencingEglo referencingEglo, Suid uid)
		{
			_eglos.Add(g.CurrentScripts.GetEditGameLogicObject(uid));
			referencingEglo.AssignEditGameLogicObjects(_eglos);
			// The buffer lists are reused by every call and emptied once the assignment returns.
			_eglos.Clear();
		}

		public void AssignMeLater(IReferencingEglo referencingEglo, List<Suid> uids)
		{
			foreach(Suid uid in uids)
			{
				_eglos.Add(g.CurrentScripts.GetEditGameLogicObject(uid));
			}
			referencingEglo.AssignEditGameLogicObjects(_eglos);
			_eglos.Clear();
		}

		public void RegisterNotCorrectlyDeserializedEGLO(Suid uid)
		{
			UnityEngine.Debug.LogError("RegisterNotCorrectlyDeserializedEGLO should not ever happen");
		}

		public void AssignMeLater(IReferencingEntity referencingEntity, Yuid uid)
		{
			_entities.Add(uid);
			referencingEntity.AssignEntities(_entities);
			_entities.Clear();
		}

		static public AssignImmidiatelyScripts Instance = new AssignImmidiatelyScripts();

		public int EntityBinaryFormatVersion
		{
			get
			{
				return 45;
			}
		}
	}
}
