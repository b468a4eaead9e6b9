/*
 * Reduces a mesh by repeatedly removing the cheapest collapsible vertex and refilling its hole
 * with a fan of new triangles. Decimate loops over GetBestCostCollapse and CollapseVertexNode. A
 * collapse marks the vertex's old triangles Collapsed, appends the new ones to the shared triangle
 * list, and has each ring VertexNode rebuild its ring and cost. Triangulate tries each ring vertex
 * as the fan's apex until TryTriangulate accepts one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
	public class LODBuilder
	{
		public LODBuilder ()
		{
		}
		
		public static List<int> BuildLOD(MeshData originalData, float decimationFactor)
		{
			throw new NotImplementedException("don't call me now");
		}
		
		private static void Decimate(MeshData originalData, List<VertexNode> vertices, List<TriangleNode> triangles, float decimationFactor)
		{
			bool retry = true;
			
			int vertexCount = originalData.Indices[0].Count;
			// The target comes from the first submesh's index count: with 1200 indices and factor
			// 0.5, work stops once the counter falls below 600.
			int keepVertexCount = (int)(decimationFactor * vertexCount);
			while (retry)
			{
				retry = false;
				int bestIndex = GetBestCostCollapse(vertices);
				if (bestIndex != -1)
				{
					int triangleCount = triangles.Count;
					CollapseVertexNode(originalData, vertices, triangles, vertices[bestIndex]);
					// The counter only drops when the collapse appended triangles. A failed
					// triangulation still clears CanCollapse, so the next pass picks another
					// vertex, and the loop ends once none is collapsible or the target is reached.
					if (triangles.Count > triangleCount)
					{
						vertexCount--;
					}
					if (vertexCount >= keepVertexCount)
					{
						retry = true;
					}
				}
			}
		}
		
		public static int GetBestCostCollapse(List<VertexNode> vertices)
		{
			float bestCost = Single.MaxValue;
			int bestIndex = -1;
			// Scanning from the end with a strict less-than keeps the highest index among equal
			// costs; -1 means no vertex can collapse.
			for (int i = vertices.Count - 1; i >= 0; --i)
			{
				if ((vertices[i].CanCollapse) && (vertices[i].Cost < bestCost))
				{
					bestCost = vertices[i].Cost;
					bestIndex = i;
				}
			}
			return bestIndex;
		}
		
		private static void CollapseVertexNode(MeshData originalData, List<VertexNode> vertices, List<TriangleNode> triangles, VertexNode vertex)
		{
			List<TriangleNode> newTriangles = Triangulate(originalData, vertices, triangles, vertex.RingIndices);
			if (newTriangles != null)
			{
				// Old triangles stay in the shared list and are only flagged, so every triangle Id
				// keeps matching its list position.
				for (int j = vertex.Triangles.Count - 1; j >= 0; --j)
				{
					triangles[vertex.Triangles[j]].Collapsed = true;
				}
				for (int j = newTriangles.Count - 1; j >= 0; --j)
				{
					TriangleNode triangle = newTriangles[j];
					triangle.Id = triangles.Count;
					triangles.Add(triangle);
					vertices[triangle.Index1].AddTriangle(triangle.Id);
					vertices[triangle.Index2].AddTriangle(triangle.Id);
					vertices[triangle.Index3].AddTriangle(triangle.Id);
				}
				for (int j = vertex.RingIndices.Count - 1; j >= 0; --j)
				{
					vertices[vertex.RingIndices[j]].CreateStructure(originalData, vertices, triangles);
				}
			}
			// This is cleared whether or not triangulation worked, so the vertex is not picked
			// again unless a neighbour's collapse rebuilds its structure.
			vertex.CanCollapse = false;
		}
		
		private static List<TriangleNode> Triangulate(MeshData originalData, List<VertexNode> vertices, List<TriangleNode> triangles, List<int> ringIndices)
		{
			for (int i = 0; i < ringIndices.Count; ++i)
			{
				List<TriangleNode> newTriangles = TryTriangulate(originalData, vertices, triangles, ringIndices, i);
				if (newTriangles != null)
				{
					return newTriangles;
				}
			}
			return null;
		}
		
		private static List<TriangleNode> TryTriangulate(MeshData originalData, List<VertexNode> vertices, List<TriangleNode> triangles, List<int> ringIndices, int startIndex)
		{
			List<TriangleNode> newTriangles = new List<TriangleNode>();
			// A ring of n vertices gives n-2 fan triangles around ringIndices[startIndex], for
			// example 4 ring vertices give 2 triangles.
			for (int j = 1; j <= ringIndices.Count - 2; ++j)
			{
				int index1 = ringIndices[startIndex];
				int index2 = ringIndices[(startIndex + j) % ringIndices.Count];
				int index3 = ringIndices[(startIndex + j + 1) % ringIndices.Count];
				Vector3 v1 = originalData.Vertices[vertices[index1].OriginalVertexIndex];
				Vector3 v2 = originalData.Vertices[vertices[index2].OriginalVertexIndex];
				Vector3 v3 = originalData.Vertices[vertices[index3].OriginalVertexIndex];
				Vector3 d1 = (v2 - v1).normalized;
				Vector3 d2 = (v3 - v1).normalized;
				// Rejects the fan when two edges from the apex point almost the same way, meaning
				// their unit vectors are closer than about 0.032.
				if ((d1 - d2).sqrMagnitude < 0.001F)
				{
					return null; //degenerate triangle
				}
				// A negative y on Cross(d1, d2) means the triangle faces downward, so the whole
				// fan from this start is rejected.
				if (Vector3.Cross(d1, d2).y < 0)
				{
					return null; //backfacing
				}
				newTriangles.Add(new TriangleNode(-1, index1, index2, index3));
			}
			return newTriangles;
		}
	}
}
