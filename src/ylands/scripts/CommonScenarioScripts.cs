/*
 * Base for scenario script stores that load scripts in two phases. InitDeserialization opens a
 * phase in which references to game logic objects are only queued, because the objects they point
 * to may not exist yet. FinalizeDeserialization resolves the queue through the subclass's
 * GetEditGameLogicObject and closes the phase, which IsDeserializationInProgress reports. Entity
 * references, by contrast, are handed over at once as plain uids.
 */
using System;
using System.Collections.Generic;

namespace ylands.scripts
{
	public abstract class CommonScenarioScripts : IAssignMeLaterScripts
	{
		private bool _deserializationInProgress;
		/// <summary>
		/// Collects uids reported by RegisterNotCorrectlyDeserializedEGLO; recreated empty by each
		/// InitDeserialization.
		/// </summary>
		protected List<Suid> _notCorrectlyDeserializedEglos;
		
		protected List< Tuple<IReferencingEglo, List<Suid> > > _egloToAssign;
		
		public abstract EditGameLogicObject GetEditGameLogicObject(Suid uid);
		
		/// <summary>
		/// Stays null until a subclass sets it; until then reading EntityBinaryFormatVersion
		/// through the interface throws InvalidOperationException.
		/// </summary>
		protected int? _entityBinaryFormatVersion;
	
		internal abstract void AddEditGameLogicObject(EditGameLogicObject eglo, CommonScenarioScripts css, WorldData worldData, bool addCloneOfEglo = false);
		internal abstract void Init(WorldData data);
		internal abstract void Start();
		internal abstract void End();
		internal abstract void Delete(EditGameLogicObject eglo);
		
		protected CommonScenarioScripts()
		{
		}

		public bool IsDeserializationInProgress()
		{
			return _deserializationInProgress;
		}

		public void InitDeserialization()
		{
			_deserializationInProgress = true;
			_egloToAssign = new List<Tuple<IReferencingEglo, List<Suid>>>();
			_notCorrectlyDeserializedEglos = new List<Suid>();
		}

		public void AssignMeLater(IReferencingEglo referencingEglo, Suid uid)
		{
			List<Suid> list = new List<Suid>();
			list.Add(uid);
			AssignMeLater(referencingEglo, list);	
		}

		public void AssignMeLater(IReferencingEglo referencingEglo, List<Suid> uids)
		{
			_egloToAssign.Add(new Tuple<IReferencingEglo, List<Suid>>(referencingEglo, uids));
		}

		public void AssignMeLater(IReferencingEntity referencingEglo, Yuid uid)
		{
			List<Yuid> list = new List<Yuid>();
			list.Add(uid);
			AssignMeLater(referencingEglo, list);	
		}

		public void AssignMeLater(IReferencingEntity referencingEglo, List<Yuid> uids)
		{
			// The list is passed on as is, without translation or lookup.
			referencingEglo.AssignEntities(uids);
		}

		public void FinalizeDeserialization()
		{
			foreach(Tuple<IReferencingEglo, List<Suid>> egloAssignmentRequest in _egloToAssign)
			{
				List<EditGameLogicObject> egloObjectsToBeAssigned = new List<EditGameLogicObject>();
				foreach(Suid uid in egloAssignmentRequest.second)
				{
					// Invalid uids become null entries, so each resolved object stays at the index
					// of its uid.
					if(uid.IsValid)
					{
						egloObjectsToBeAssigned.Add(GetEditGameLogicObject(uid));
					}
					else
					{
						egloObjectsToBeAssigned.Add(null);
					}
				}
				egloAssignmentRequest.first.AssignEditGameLogicObjects(egloObjectsToBeAssigned);
			}
			_deserializationInProgress = false;
		}
		
		public void RegisterNotCorrectlyDeserializedEGLO(Suid uid)
		{
			_notCorrectlyDeserializedEglos.Add(uid);
		}

		int IAssignMeLaterScripts.EntityBinaryFormatVersion
		{
			get
			{
				if(_entityBinaryFormatVersion.HasValue)
				{
					return _entityBinaryFormatVersion.Value;
				}
				throw new System.InvalidOperationException("EntityBinaryFormatVersion only accessible in scope where it is explicitly assigned");
			}
		}
	}
}
