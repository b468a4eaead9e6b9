/*
 * Adds cave shape, definition, radii, distances and danger to a biome piece. Animal placement
 * takes spawn points from shape for these pieces instead of sampling the height map.
 */
using UnityEngine;

namespace ylands
{
	public class CaveBiomePiece : BiomePiece
	{
		public float smallestRadius { get; set; }
		public float biggestRadius { get; set; }

		public int distanceToCaveRoom { get; set; }
		public int distanceToCaveEntrance { get; set; }
		public int distanceToCaveEnd { get; set; }
		public float danger { get; set; }

		public CaveBlueprintShape shape { get; set; }
		public CaveDefinition caveDefinition { get; set; }
	}
}
