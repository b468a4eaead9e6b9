/*
 * Describes a spawn: either a standalone entity or a spawn chain link, along with its IDs and
 * whether placing mode is forced.
 */
using System;
using ylands;

[DataVersion (0)]
public class YSpawnActionPayload {
	public YSpawnActionSpawnType SpawnType;
	[Editor (Name = "Placing mode")]
	public bool ForcePlacingMode;
	public int PrimaryID;
	public string SecondaryID;
	
	public YSpawnActionPayload () {
	}
	
	public bool SpawnsStandalone {
		get { return SpawnType == YSpawnActionSpawnType.ENTITY; }
	}
	
	public bool SpawnsSC {
		get { return SpawnType == YSpawnActionSpawnType.SPAWN_CHAIN; }
	}
	
	/// <summary>
	/// For standalone spawns, registers SecondaryID as a resource prefab and returns its internal
	/// ID. For chains, returns the index of the link whose ID equals SecondaryID, or the root's
	/// index; if the root is absent from Links, that is -1.
	/// </summary>
	public int IntSecondaryID {
		get {
			if (SpawnsStandalone)
				return g.DB.PrefabDb.AddResourcePrefab (SecondaryID, true).InternalID;
			
			SpawnChain chain = g.DB.GetSC (new AssetID (PrimaryID));
			string id = SecondaryID;
			int index = Array.FindIndex (chain.Links, delegate(SpawnChainLink x) {
				return x.ID.Equals (id);
			});
			index = index >= 0 ? index : Array.IndexOf (chain.Links, chain.Root);
			return index;
		}
	}

	public override int GetHashCode () {
		// Mixes the fields in base 13 over the same fields Equals compares, so equal payloads hash
		// alike; a null SecondaryID adds 0.
		return ((((((byte)SpawnType) * 13 + (ForcePlacingMode ? 1 : 0)) * 13) + PrimaryID) * 13) + (SecondaryID != null ? SecondaryID.GetHashCode () : 0);
	}

	public override bool Equals (object obj) {
		if (obj is YSpawnActionPayload) {
			YSpawnActionPayload o = (YSpawnActionPayload)obj;
			return SpawnType == o.SpawnType && ForcePlacingMode == o.ForcePlacingMode && PrimaryID == o.PrimaryID && String.Equals (SecondaryID, o.SecondaryID);
		} else
			return false;
	}
}
