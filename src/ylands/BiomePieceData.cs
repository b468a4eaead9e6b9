/*
 * Pairs a 2D center point with a biotope id, both set by the constructor.
 */
using TerrainEngine;
using UnityEngine;
using ylands;

namespace ylands {
public class BiomePieceData {
	public Vector2 center;
	public AssetID biotopeID;
	public BiomePieceData(Vector2 center, AssetID biotopeID) {
		this.center = center;
		this.biotopeID = biotopeID;
	}
}
}
