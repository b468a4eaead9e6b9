/*
 * Reusable scratch buffers for building one mesh: vertex attribute lists, per-material index
 * lists, voxel triangle sets and a running TriangleIndex. Clear empties each buffer in place and
 * nulls CurrentIndices. A pooled instance therefore keeps the same list objects across reuse,
 * including the readonly TempIndices and Triangles.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TerrainEngine
{
	public class TempMeshData
		: IPoolable
	{
		public readonly List<List<int>> TempIndices;

		public readonly TriangleData Triangles;

		public SList<Vector2> Uvs;

		public SList<Vector3> Vertices;

		public SList<Color> Colors;

		public SList<VoxelTriangleSet> VoxelTriangles;

		public SList<Vector3> Normals;

		public SList<Vector4> Tangents;

		public List<Material> TempMaterials;

		public int TriangleIndex;

		/// <summary>
		/// Null after construction and after Clear.
		/// </summary>
		public List<int>[] CurrentIndices;
	
		public TempMeshData()
		{
			TriangleIndex = 0;
			Triangles = new TriangleData();
			Uvs = SList<Vector2>.Empty;
			Vertices = SList<Vector3>.Empty;
			Colors = SList<Color>.Empty;
			Normals = SList<Vector3>.Empty;
			Tangents = SList<Vector4>.Empty;
			VoxelTriangles = SList<VoxelTriangleSet>.Empty;
			TempMaterials = new List<Material>(5);
			TempIndices = new List<List<int>>(5);
			CurrentIndices = null;
		}
		
		public override void Clear()
		{
			TriangleIndex = 0;
			Triangles.Clear();
			Uvs.Clear();
			Vertices.Clear ();
			Colors.Clear ();
			Normals.Clear();
			Tangents.Clear();
			TempMaterials.Clear();
			TempIndices.Clear();
			VoxelTriangles.Clear();
			CurrentIndices = null;
		}
	}
}
