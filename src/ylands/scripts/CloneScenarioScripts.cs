/*
 * Defers reference resolution while pasted objects are deserialized and redirects each reference
 * from an original object's uid to its copy's uid. InitDeserialization creates the request lists
 * that every AssignMeLater call appends to, so it must run first. The Add...UidChange methods fill
 * the old-to-new maps, and FinalizeDeserialization then resolves all queued requests through
 * Translate, looking up script objects via the CommonScenarioScripts given to the constructor. A
 * uid missing from a map is kept as is, so references to objects outside the pasted set still
 * point at the originals.
 */
using System.Collections.Generic;

namespace ylands.scripts
{
	//scripts used to assign uids in pasted object
	public class CloneScenarioScripts : IAssignMeLaterScripts
	{
		private Dictionary<Yuid, Yuid> _entityUidsDictionary;
		private Dictionary<Suid, Suid> _egloUidsDictionary;
		private Dictionary<uint, uint> _groupUidsDictionary;

		/// <summary>
		/// Each entry pairs a referencing object with the uids it asked for, in the order it asked;
		/// they stay unresolved until FinalizeDeserialization.
		/// </summary>
		private List< Tuple<IReferencingEglo, List<Suid> > > _egloToAssign;
		private List< Tuple<IReferencingEntity, List<Yuid> > > _entitiesToAssign;
		private CommonScenarioScripts _commonScripts;
		
		public CloneScenarioScripts(CommonScenarioScripts commonScripts)
		{
			_entityUidsDictionary = new Dictionary<Yuid, Yuid>();
			_egloUidsDictionary = new Dictionary<Suid, Suid>();
			_groupUidsDictionary = new Dictionary<uint, uint>();
			
			_commonScripts = commonScripts;
		}

		public void InitDeserialization()
		{
			_egloToAssign = new List<Tuple<IReferencingEglo, List<Suid>>>();
			_entitiesToAssign = new List<Tuple<IReferencingEntity, List<Yuid>>>();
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

		public void AssignMeLater(IReferencingEntity referencingEntity, Yuid uid)
		{
			List<Yuid> list = new List<Yuid>();
			list.Add(uid);
			AssignMeLater(referencingEntity, list);
		}
		
		public void AssignMeLater(IReferencingEntity referencingEntity, List<Yuid> uids)
		{
			_entitiesToAssign.Add(new Tuple<IReferencingEntity, List<Yuid>>(referencingEntity, uids));
		}
		
		public void FinalizeDeserialization()
		{
			foreach(Tuple<IReferencingEglo, List<Suid>> egloAssignmentRequest in _egloToAssign)
			{
				List<EditGameLogicObject> egloObjectsToBeAssigned = new List<EditGameLogicObject>();
				foreach(Suid uid in egloAssignmentRequest.second)
				{
					// An invalid uid adds null rather than being skipped, so the resolved list
					// keeps the same positions as the requested uids.
					if(uid.IsValid)
					{
						egloObjectsToBeAssigned.Add(_commonScripts.GetEditGameLogicObject(Translate(uid)));
					}
					else
					{
						egloObjectsToBeAssigned.Add(null);
					}
				}
				egloAssignmentRequest.first.AssignEditGameLogicObjects(egloObjectsToBeAssigned);
			}
			foreach(Tuple<IReferencingEntity, List<Yuid>> egloAssignmentRequest in _entitiesToAssign)
			{
				List<Yuid> entityObjectsToBeAssigned = new List<Yuid>();
				// Entity uids are translated without a validity check and assigned as uids, not
				// looked up as objects.
				foreach(Yuid uid in egloAssignmentRequest.second)
				{
					entityObjectsToBeAssigned.Add(Translate(uid));
				}
				egloAssignmentRequest.first.AssignEntities(entityObjectsToBeAssigned);
			}
		}

		public IEditorObject Translate(IEditorObject originalEditorObject)
		{
			// Picks the map by object type and returns the live object under the translated uid;
			// types other than entity, game logic and group throw NotSupportedException.
			switch(originalEditorObject.Type)
			{
				case EditorObjectType.Entity:
					Entity originalEntity = originalEditorObject as Entity;
					Yuid editedEntityUid = Translate(originalEntity.Uid);
					return g.World.GetEntity(editedEntityUid);
				case EditorObjectType.GameLogic:
					EditGameLogicObject originalEglo = originalEditorObject as EditGameLogicObject;
					Suid editedEntityGloUid = Translate(originalEglo.Uid);
					return g.EditScripts.GetEditGameLogicObject(editedEntityGloUid);
				case EditorObjectType.Group:
					return g.Editor.GetEditorGroup(TranslateGroupUid(originalEditorObject.Uid));
			}
			throw new System.NotSupportedException();
		}
		
		private uint TranslateGroupUid(uint uid)
		{
			uint translatedGroupUid;
			if(_groupUidsDictionary.TryGetValue(uid, out translatedGroupUid))
			{
				return translatedGroupUid;
			}
			return uid;
		}

		/// <summary>
		/// With a mapping A to B, Translate(A) gives B, while an unmapped C comes back as C.
		/// </summary>
		private Suid Translate(Suid uid)
		{
			Suid translatedUid;
			if(_egloUidsDictionary.TryGetValue(uid, out translatedUid))
			{
				return translatedUid;
			}
			return uid;
		}

		public Yuid Translate(Yuid uid)
		{
			Yuid translatedUid;
			if(_entityUidsDictionary.TryGetValue(uid, out translatedUid))
			{
				return translatedUid;
			}
			return uid;
		}
		
		public void RegisterNotCorrectlyDeserializedEGLO(Suid uid)
		{
		}

		internal void AssignNewUid(EditGameLogicObject eglo)
		{
		}

        internal void AddEntityUidChange(Yuid oldUid, Yuid newUid)
        {
            // The indexer overwrites, so registering the same old uid twice keeps only the latest
            // new uid.
            _entityUidsDictionary[oldUid] = newUid;
        }

	    public void AddEgloUidChange(Suid oldUid, Suid newUid)
	    {
	        _egloUidsDictionary[oldUid] = newUid;
	    }
        
        public void AddGroupUidChange(uint oldUid, uint newUid)
	    {
	        _groupUidsDictionary[oldUid] = newUid;
	    }

		public int EntityBinaryFormatVersion
		{
			get
			{
				return 45;
			}
		}
	}
}
