/*
 * Holds one vertex's connectivity for decimation: the ids of the triangles that use it and an
 * ordered ring of neighbouring vertex ids. CreateStructure rebuilds that ring by walking from
 * triangle to triangle around the vertex. It then marks the vertex collapsible and prices it by
 * the ring's perimeter, with GetRingEdgeVertex supplying each step of the walk.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
	public class VertexNode
	{
	
		public int OriginalVertexIndex;
	
		public int VertexNodeId;
	
		public List<int> Triangles;

		public List<int> RingIndices;

		public bool CanCollapse;

		public float Cost;

		public VertexNode(int originalVertexIndex, int vertexNodeId)
		{
			OriginalVertexIndex = originalVertexIndex;
			VertexNodeId =vertexNodeId;
			Triangles = new List<int>();
			RingIndices = new List<int>();
			CanCollapse = false;
		}
		
		public void AddTriangle(int triangleId)
		{
			Triangles.Add(triangleId);
		}

		public void RemoveTriangle(int triangleId)
		{
			Triangles.Remove(triangleId);
		}
		
		public void CreateStructure(MeshData originalData, List<VertexNode> vertices, List<TriangleNode> triangles)
		{
			RingIndices.Clear();
			CanCollapse = false;
			Cost = 10.0F;
			TriangleNode triangle = null;
			int count;
			// Needs at least one triangle that is not Collapsed; the search starts from the most
			// recently added one.
			for (count = Triangles.Count - 1; count >= 0; count--) {
				if(!triangles[Triangles[count]].Collapsed)
				{
					triangle = triangles[Triangles[count]];
					break;
				}
			}
			
			int ringVertex = triangle.Index1;
			if (ringVertex == VertexNodeId)
			{
				ringVertex = triangle.Index2;
			}
			RingIndices.Add(ringVertex);
			bool retry = true;
			int isZeroOfInRing = 0;
			// Counts live triangles; a closed ring around an interior vertex has exactly this many
			// vertices.
			for (int i = Triangles.Count - 1; i >= 0; --i) {
				if(!triangles[Triangles[i]].Collapsed)
					isZeroOfInRing++;
			}
			
			while (retry)
			{
				retry = false;
				ringVertex = -1;
				for (int i = Triangles.Count - 1; i >= 0; --i) {
					if(!triangles[Triangles[i]].Collapsed)
					{
						ringVertex = GetRingEdgeVertex(triangles[Triangles[i]], RingIndices[RingIndices.Count - 1]);
						if(ringVertex == VertexNodeId)
							ringVertex = -1;
						if (ringVertex != -1)
						{
							break;
						}
					}
				}
				
				if (ringVertex != -1) {

					// The walk has come back to its first vertex with one ring vertex per live
					// triangle, so the fan is closed; only rings of 4 or 5 vertices may collapse.
					if (RingIndices[0] == ringVertex && RingIndices.Count == isZeroOfInRing)
					{
						if(RingIndices.Count >= 4 && RingIndices.Count <= 5)
							CanCollapse = true;
					}
					else
					{	
						// Caps the ring at one more than the live triangle count so the walk
						// always ends; a boundary vertex stops earlier when no triangle continues
						// the walk.
						if(RingIndices.Count <= isZeroOfInRing)
						{
							RingIndices.Add(ringVertex);
							retry = true;
						}
					}
				}
			}

			if (CanCollapse)
			{
				for (int i = RingIndices.Count - 1; i >= 0; --i)
				{
					Vector3 ringVertex1 = originalData.Vertices[vertices[RingIndices[i]].OriginalVertexIndex];
					Vector3 ringVertex2 = originalData.Vertices[vertices[RingIndices[(i + 1) % RingIndices.Count]].OriginalVertexIndex];
					// Cost is 10 plus the ring's perimeter, so a ring forming a unit square costs
					// 14.
					Cost += (ringVertex1 - ringVertex2).magnitude;
				}
			}
		}
		
		private int GetRingEdgeVertex(TriangleNode triangle, int ringVertex)
		{
			if (triangle.Collapsed)
			{
				return -1;
			}
			// Only follows the triangle's winding: when this vertex is followed by ringVertex in
			// cyclic order, the third corner comes next, so the ring is collected in one
			// direction.
			if ((VertexNodeId == triangle.Index1) && (ringVertex == triangle.Index2))
			{
				return triangle.Index3;
			}
			if ((VertexNodeId == triangle.Index2) && (ringVertex == triangle.Index3))
			{
				return triangle.Index1;
			}
			if ((VertexNodeId == triangle.Index3) && (ringVertex == triangle.Index1))
			{
				return triangle.Index2;
			}
			return -1;
		}
	}
}
