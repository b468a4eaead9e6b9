/*
 * Holds one encounter occurrence: its encounter asset, a blueprint ID and two positions.
 */
using UnityEngine;

namespace ylands
{
	public class RandomEncounterOccurance
	{
		public Vector3 Position;
		public AssetID EncounterID;
		public int BlueprintID;
		public Vector3 RealWorldPosition;
	}
}
