/*
 * Holds one terrain piece: its height and slope statistics, center, area, links to adjacent
 * pieces, and the biome and biotope it is given. CascadeRulesStrategy tests pieces against rule
 * conditions, then writes biome, biotope, biotopID and distanceToBiomeBorder.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class BiomePiece
	{
		public int biotopID { get; set; }
		public float heightAvg { get; set; }
		public float heightMin { get; set; }
		public float heightMax { get; set; }
		public Vector3 normal { get; set; }
		public float steepness { get; set; }
		public float aspect { get; set; }
		public float orientation { get; set; }
		public float aspectOrientation { get; set; }
		public int distanceToBiomeBorder { get; set; }

		/// <summary>
		/// Adjacent pieces. The flood fills and the border-distance search walk these links,
		/// filtering by ylandID.
		/// </summary>
		public List<BiomePiece> neightbours { get; set; }
		public const int InvalidID = int.MaxValue;
		public Vector2 Center { get; set; }

		public float projectedArea { get; set; }
		public float perimeter { get; set; }
		public int carnivoreCount { get; set; }
		public int herbivoreCount { get; set; }

		public AssetID biomeAreaID { get; set; }
		public Biome biome { get; set; }
		public Biotope biotope { get; set; }

		public int ylandID { get; set; }

		public bool VoronoiBorder { get; set; }
	}
}
