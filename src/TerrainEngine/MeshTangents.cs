/*
 * Mesh helpers for the terrain engine: neighbour lookup by position, per-vertex tangent
 * generation, copying MeshData into a Unity Mesh, rotations and offsets of vertex arrays, and
 * procedural planes. ApplyMeshData forwards to ApplyMeshData_LodAttributesSmoothed, which fills
 * the Mesh and, when asked, calls the Mesh overload of calculateMeshTangents after normals and UVs
 * are set. Vector3IComparer orders positions by x, then y, then z.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TerrainEngine;

namespace TerrainEngine
{
	/// <summary>
	/// Differences no larger than float.Epsilon count as equal, and a larger one returns its sign,
	/// so Compare only ever yields -1, 0 or 1.
	/// </summary>
	public class Vector3IComparer: IComparer<Vector3> {
		public int Compare(Vector3 x, Vector3 y) { 
			if (Mathf.Abs(x.x - y.x) > float.Epsilon) {
				return (int)Mathf.Sign(x.x - y.x); 
			}
			if (Mathf.Abs(x.y - y.y) > float.Epsilon) {
				return (int)Mathf.Sign(x.y - y.y); 
			}
			if (Mathf.Abs(x.z - y.z) > float.Epsilon) {
				return (int)Mathf.Sign(x.z - y.z); 
			}
			return 0;
		}
	}
}

public class MeshUtils : MonoBehaviour {
	
	/// <summary>
	/// Collects the distinct positions that share a triangle with any vertex lying at the given
	/// position, so split copies of a vertex at seams contribute their neighbours too. Every
	/// triangle is scanned for each matching vertex, and skipT makes a triangle count only once
	/// across all matches.
	/// </summary>
	public static List<Vector3> findAdjacentNeighbors(Vector3[] v, int[] t, Vector3 vertex)
	{
		List<Vector3> adjacentV = new List<Vector3>();// number of adjacents is variable	
		List<int> skipT = new List<int>(); // to optimize the loop, we pass the adjacent triangles  
		int totalCounter = 0;// totalCounter is for profiling only
		for(int i=0;i<v.Length;++i)
		{
			if(Mathf.Approximately(vertex.x,v[i].x) && Mathf.Approximately(vertex.y,v[i].y) && Mathf.Approximately(vertex.z,v[i].z))
			{
				int firstAdjacent = 0;
				int secondAdjacent = 0;
				
				bool pairFlag = false;
				for(int j=0;j<t.Length;j=j+3)
				{	
					if(!skipT.Contains(j))
					{
						firstAdjacent = 0;
						secondAdjacent = 0;
						pairFlag = false;
						if(i==t[j]) {
							firstAdjacent = t[j+1];
							secondAdjacent = t[j+2];
							pairFlag = true; }
						if(i==t[j+1]) {
							firstAdjacent = t[j];
							secondAdjacent = t[j+2];
							pairFlag = true; }
						// If the vertex index appears in several corners of one triangle, the last
						// matching test decides the pair.
						if(i==t[j+2]) {
							firstAdjacent = t[j];
							secondAdjacent = t[j+1];
							pairFlag = true; }
						
						totalCounter++;
						
						if(pairFlag) {
							skipT.Add(j);
							// Duplicates are dropped by approximate position, so two vertices at
							// one spot add a single entry.
							if(!isVertexExist(adjacentV,v[firstAdjacent])) {
								adjacentV.Add(v[firstAdjacent]);
							}
							if(!isVertexExist(adjacentV,v[secondAdjacent])) {
								adjacentV.Add(v[secondAdjacent]);
							}
							pairFlag = false;
						}
					}
				}
			}
		}
		return adjacentV;
	}

	/// <summary>
	/// Same search as findAdjacentNeighbors, but it returns, for each distinct neighbouring
	/// position, the index of the first vertex found there.
	/// </summary>
	public static List<int> findAdjacentNeighborIndexes(Vector3[] v, int[] t, Vector3 vertex)
	{
		List<int> adjacentIndexV = new List<int>();
		List<Vector3> adjacentV = new List<Vector3>();// number of adjacents is variable	
		List<int> skipT = new List<int>(); // to optimize the loop, we pass the adjacent triangles  
		int totalCounter = 0;// totalCounter is for profiling only
		for(int i=0;i<v.Length;++i)
		{
			if(Mathf.Approximately(vertex.x,v[i].x) && Mathf.Approximately(vertex.y,v[i].y) && Mathf.Approximately(vertex.z,v[i].z))
			{
				int firstAdjacent = 0;
				int secondAdjacent = 0;

				bool pairFlag = false;
				for(int j=0;j<t.Length;j=j+3)
				{	
					if(!skipT.Contains(j))
					{
						firstAdjacent = 0;
						secondAdjacent = 0;
						pairFlag = false;
						if(i==t[j]) {
							firstAdjacent = t[j+1];
							secondAdjacent = t[j+2];
							pairFlag = true; }
						if(i==t[j+1]) {
							firstAdjacent = t[j];
							secondAdjacent = t[j+2];
							pairFlag = true; }
						if(i==t[j+2]) {
							firstAdjacent = t[j];
							secondAdjacent = t[j+1];
							pairFlag = true; }
						
						totalCounter++;
						
						if(pairFlag) {
							skipT.Add(j);
							if(!isVertexExist(adjacentV,v[firstAdjacent])) {
								adjacentV.Add(v[firstAdjacent]);
								adjacentIndexV.Add(firstAdjacent);
							}
							if(!isVertexExist(adjacentV,v[secondAdjacent])) {
								adjacentV.Add(v[secondAdjacent]);
								adjacentIndexV.Add(secondAdjacent);
							}
							pairFlag = false;
						}
					}
				}
			}
		}
		return adjacentIndexV;
	}
	
	static bool isVertexExist(List<Vector3> adjacentV, Vector3 v) 
	{
		bool isExist = false;
		foreach(Vector3 avertex in adjacentV)
		{
			if(Mathf.Approximately(avertex.x, v.x) && Mathf.Approximately(avertex.y, v.y) && Mathf.Approximately(avertex.z, v.z))
			{
				isExist = true;
				break;
			}
		}
		return isExist;
	}
	
	/// <summary>
	/// Builds a tangent per vertex. Each triangle's UV-space s and t directions are summed onto its
	/// three corners; then the summed s direction is made orthogonal to the normal, and w stores +1
	/// or -1 for handedness. Returns without touching the mesh when normals, UVs or vertices are
	/// empty.
	/// </summary>
	public static void calculateMeshTangents(Mesh mesh)
	{
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector3[] normals = mesh.normals;
		
		if (normals == null || normals.Length == 0)
			return;
		if (uv == null || uv.Length == 0)
			return;
		if (vertices == null || vertices.Length == 0)
			return;
		
		int triangleCount = triangles.Length;
		int vertexCount = vertices.Length;
		
		Vector3[] tangents1 = new Vector3[vertexCount];
		Vector3[] tangents2 = new Vector3[vertexCount];
		Vector4[] tangents3 = new Vector4[vertexCount];
		
		// Indices are read three at a time, and a vertex shared by several triangles accumulates
		// all their directions before normalisation.
		for (long i = 0; i < triangleCount; i += 3)
		{
			long idx0 = triangles[i];
			long idx1 = triangles[i + 1];
			long idx2 = triangles[i + 2];
			
			Vector3 v0 = vertices[idx0];
			Vector3 v1 = vertices[idx1];
			Vector3 v2 = vertices[idx2];
			
			Vector2 w0 = uv[idx0];
			Vector2 w1 = uv[idx1];
			Vector2 w2 = uv[idx2];
			
			float x1 = v1.x - v0.x;
			float x2 = v2.x - v0.x;
			float y1 = v1.y - v0.y;
			float y2 = v2.y - v0.y;
			float z1 = v1.z - v0.z;
			float z2 = v2.z - v0.z;
			
			float s1 = w1.x - w0.x;
			float s2 = w2.x - w0.x;
			float t1 = w1.y - w0.y;
			float t2 = w2.y - w0.y;
			
			// r is the inverse of the triangle's UV determinant; solving the 2x2 system with it
			// turns the position edges into the directions in which u and v grow.
			float r = 1.0F / (s1 * t2 - s2 * t1);
			
			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
			
			tangents1[idx0] += sdir;
			tangents1[idx1] += sdir;
			tangents1[idx2] += sdir;
			tangents2[idx0] += tdir;
			tangents2[idx1] += tdir;
			tangents2[idx2] += tdir;
		}
		for (long i = 0; i < vertexCount; i++)
		{
			var normal = normals[i];
			var tangent = tangents1[i];
			
			// OrthoNormalize normalises the normal and removes its component from the tangent,
			// leaving a unit tangent perpendicular to it.
			Vector3.OrthoNormalize(ref normal, ref tangent);
			
			tangents3[i].x = tangent.x;
			tangents3[i].y = tangent.y;
			tangents3[i].z = tangent.z;
			// w is -1 when Cross(normal, tangent) points away from the summed v direction, which
			// marks mirrored UVs.
			tangents3[i].w = (Vector3.Dot(Vector3.Cross(normal, tangent), tangents2[i]) < 0F) ? -1F : 1F;
			
		}
		
		mesh.tangents = tangents3;
	}
	
	public static void calculateMeshTangents(MeshData Data)
	{
		if(Data.Indices == null || Data.Indices.Length == 0 || Data.Indices[0] == null)
			return;
	}
	
	/// <summary>
	/// Same tangent computation on MeshData, but using only the first submesh's indices and writing
	/// into the first Size slots of Data.Tangents. Both Data.Tangents and Data.Normals must already
	/// hold at least Size entries.
	/// </summary>
	public static void calculateMeshTangents(MeshData Data, int Size)
	{
		int tCount = Data.Indices[0].Count;
		int vCount = Size;

		
		Vector3[] tangents1 = new Vector3[vCount];
		Vector3[] tangents2 = new Vector3[vCount];
		Vector4[] tangents3 = new Vector4[vCount];
		
		for(int i = 0;i < tCount;i+=3)
		{
			int idx0 = Data.Indices[0][i];
			int idx1 = Data.Indices[0][i+1];
			int idx2 = Data.Indices[0][i+2];
			
			Vector3 v0 = Data.Vertices[idx0];
			Vector3 v1 = Data.Vertices[idx1];
			Vector3 v2 = Data.Vertices[idx2];
			
			Vector2 w0 = Data.Uvs[idx0];
			Vector2 w1 = Data.Uvs[idx1];
			Vector2 w2 = Data.Uvs[idx2];
			
			float x1 = v1.x - v0.x;
			float x2 = v2.x - v0.x;
			float y1 = v1.y - v0.y;
			float y2 = v2.y - v0.y;
			float z1 = v1.z - v0.z;
			float z2 = v2.z - v0.z;
			
			float s1 = w1.x - w0.x;
			float s2 = w2.x - w0.x;
			float t1 = w1.y - w0.y;
			float t2 = w2.y - w0.y;
			
			float r = 1.0F / (s1 * t2 - s2 * t1);
			
			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
			tangents1[idx0] += sdir;
			tangents1[idx1] += sdir;
			tangents1[idx2] += sdir;
			tangents2[idx0] += tdir;
			tangents2[idx1] += tdir;
			tangents2[idx2] += tdir;
		}
		
		for(int i =0; i< vCount;++i)
		{
			var normal = Data.Normals[i];
			var tangent = tangents1[i];
			
			Vector3.OrthoNormalize(ref normal, ref tangent);
			
			tangents3[i].x = tangent.x;
			tangents3[i].y = tangent.y;
			tangents3[i].z = tangent.z;
			tangents3[i].w = (Vector3.Dot(Vector3.Cross(normal, tangent), tangents2[i]) < 0F) ? -1F : 1F;
		}

		for(int i =0; i< vCount;++i)
			Data.Tangents[i] = tangents3[i];
	}


	private static void ApplyMeshData_LodAttributesFlat(MeshData Data, Mesh CMesh, bool Normals = false, 
	                                                    bool Colors = false, bool Uvs = false, bool Tangents = false,
	                                                    MeshTopology Topology = MeshTopology.Triangles)
	{
		//added for LOD meshes, i do not want to do this for every mesh, since normal gen is too much on the cpu
		throw new System.NotImplementedException("Flat Lod Attributes not implemented");
	}
	
	/// <summary>
	/// Rebuilds CMesh from Data. Clear(false) drops the old vertex layout, vertices are set before
	/// any submesh so the index range checks pass, and one submesh is made per index list.
	/// </summary>
	public static void ApplyMeshData_LodAttributesSmoothed(MeshData Data, Mesh CMesh, bool Normals = false, 
	                                                       bool Colors = false, bool Uvs = false, bool Tangents = false,
	                                                       MeshTopology Topology =  MeshTopology.Triangles)
	{
		CMesh.Clear(false);
		
		CMesh.SetVertices(Data.Vertices);

		CMesh.subMeshCount = Data.Indices.Length;

		for(int i =0;i < Data.Indices.Length;i++)
			CMesh.SetTriangles(Data.Indices[i],i);
	
		if(Normals)
		{	
			// Without stored normals they are recomputed from the triangles just set; a count
			// mismatch is only logged, and SetNormals is still attempted.
			if(Data.Normals == null || Data.Normals.Count == 0)
				CMesh.RecalculateNormals();
			else
			{
				if(Data.Vertices.Count != Data.Normals.Count)
					Debug.LogWarning("Vertices count : "+Data.Vertices.Count+"  Normals count : "+Data.Normals.Count);
				CMesh.SetNormals(Data.Normals);
			}
		}
		
		if(Colors)
		{
			CMesh.SetColors(Data.Colors);
		}
		
		if(Uvs)
		{
			CMesh.SetUVs(0,Data.Uvs);
		}
		
		// calculateMeshTangents reads normals and UVs back from CMesh, which Clear emptied, so
		// tangents appear only when the Normals and Uvs flags were also set.
		if(Tangents)
			calculateMeshTangents(CMesh);
	}
	
	public static void ApplyMeshData(MeshData Data, Mesh CMesh, bool Normals = false, 
	                                 bool Colors = false, bool Uvs = false, bool Tangents = false,
	                                 MeshTopology Topology = MeshTopology.Triangles)
	{
		ApplyMeshData_LodAttributesSmoothed( Data,  CMesh,  Normals, Colors,  Uvs, Tangents, Topology);
	}
	
	public static Vector3 RotateVertice(Vector3 Vertice, float YAngle)
	{
		Vector3 v = Vertice;
		// 0.0174532925 converts degrees to radians. The point turns in the XZ plane with y kept,
		// so (1, 0, 0) at 90 degrees gives about (0, 0, 1).
		float d =0.0174532925f *  YAngle;
		Vertice.x = v.x * Mathf.Cos (d) - v.z * Mathf.Sin (d);
		Vertice.z = v.x * Mathf.Sin (d) + v.z * Mathf.Cos (d);
		return Vertice;
	}
	
	public static Vector3 RotateAxis(Vector3 Vertice, Vector3 Axis, float  Angle)
	{
		Quaternion r = Quaternion.AngleAxis(Angle, Axis);

		Vertice = r * Vertice;
		return Vertice;
	}
	
	public static Vector3 RotateVertice(Vector3 Center, Vector3 Vertice, float Angle)
	{
		Vector3 O = new Vector3();
		float R = 0.0174532925f * Angle;
		// Rotates around Center in the XZ plane; only x and z of the result are set, so its y is
		// 0.
		O.x = Center.x + (Vertice.x - Center.x) * Mathf.Cos(R) - (Vertice.z - Center.z) * Mathf.Sin(R);
		O.z = Center.z + (Vertice.x - Center.x) * Mathf.Sin(R) + (Vertice.z - Center.z) * Mathf.Cos(R);
		return O;
	}
	
	/// <summary>
	/// Rotates each vertex in place about the Y axis and returns the same array.
	/// </summary>
	public static Vector3[] RotateVertices(Vector3[] Vertices, float Angle)
	{
		Vector3 O= new Vector3();
		Vector3 t = new Vector3();
		
		float R = 0.0174532925f * Angle;
		
		for(int i =0;i < Vertices.Length;i++)
		{
			t = Vertices[i];
			O.x = t.x * Mathf.Cos(R) - t.z * Mathf.Sin (R);
			O.z = t.x * Mathf.Sin(R) + t.z * Mathf.Cos (R);
			O.y = t.y;
			
			Vertices[i] = O;
			
			Angle++;
		}
		return Vertices;
	}
	
	
	
	public static int[] AddOffsetIndice(int[] Indices, int Offset)
	{
		// Offset zero returns the caller's array itself; any other offset builds a new array, so
		// [0, 1, 2] with offset 4 becomes [4, 5, 6].
		if(Offset ==0) 
			return Indices;
		
		int l = Indices.Length;
		int[] FOut = new int[l];
		for(int i = 0;i < l; i++)
		{
			FOut[i] = Indices[i]+Offset;
		}
		return FOut;
	}
	
	public static Vector3[] AddOffsetVertices(Vector3[] Vertices, Vector3 Offset)
	{
		int l = Vertices.Length;
		Vector3[] fOut= new Vector3[l];
		for(int i =0; i < l; i++)
		{
			fOut[i] = Offset + Vertices[i];
		}
		return fOut;
	}
	
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}
	
	public enum AnchorPoint
	{
		TopLeft,
		TopHalf,
		TopRight,
		RightHalf,
		BottomRight,
		BottomHalf,
		BottomLeft,
		LeftHalf,
		Center
	}
	
	/// <summary>
	/// Builds a grid of (widthSegments+1) x (lengthSegments+1) vertices, one unit per segment, with
	/// UVs from 0 to 1. The grid is centred, then shifted by minus anchorOffset so the chosen
	/// corner or edge lies at the origin: a 2 x 2 TopLeft plane spans x 0 to 2 and z -2 to 0.
	/// </summary>
	public static void CreatePlane(Mesh m, int widthSegments, int lengthSegments, 
	                               Orientation orientation = Orientation.Horizontal, 
	                               AnchorPoint anchor = AnchorPoint.Center) {
		float width = (float) widthSegments;
		float length = (float) lengthSegments;
		Vector2 anchorOffset;
		switch (anchor) {
		case AnchorPoint.TopLeft:
			anchorOffset = new Vector2(-width * 0.5f, length * 0.5f);
			break;
		case AnchorPoint.TopHalf:
			anchorOffset = new Vector2(0, length * 0.5f);
			break;
		case AnchorPoint.TopRight:
			anchorOffset = new Vector2(width * 0.5f, length * 0.5f);
			break;
		case AnchorPoint.RightHalf:
			anchorOffset = new Vector2(width * 0.5f, 0);
			break;
		case AnchorPoint.BottomRight:
			anchorOffset = new Vector2(width * 0.5f, -length * 0.5f);
			break;
		case AnchorPoint.BottomHalf:
			anchorOffset = new Vector2(0, -length * 0.5f);
			break;
		case AnchorPoint.BottomLeft:
			anchorOffset = new Vector2(-width * 0.5f, -length * 0.5f);
			break;
		case AnchorPoint.LeftHalf:
			anchorOffset = new Vector2(-width * 0.5f, 0);
			break;
		case AnchorPoint.Center:
		default:
			anchorOffset = Vector2.zero;
			break;
		}
		
		int hCount2 = widthSegments + 1;
		int vCount2 = lengthSegments + 1;
		// This counts indices, six per cell, not triangles.
		int numTriangles = widthSegments * lengthSegments * 6;
		int numVertices = hCount2 * vCount2;
		
		Vector3[] vertices = new Vector3[numVertices];
		Vector2[] uvs = new Vector2[numVertices];
		int[] triangles = new int[numTriangles];
		
		int index = 0;
		float uvFactorX = 1.0f/widthSegments;
		float uvFactorY = 1.0f/lengthSegments;
		float scaleX = width/widthSegments;
		float scaleY = length/lengthSegments;
		for (float y = 0.0f; y < vCount2; y++) {
			// Vertices are laid out row by row, so column x of row y has index y * hCount2 + x;
			// with 2 segments wide, row 1 starts at index 3.
			for (float x = 0.0f; x < hCount2; x++) {
				if (orientation == Orientation.Horizontal) {
					vertices[index] = new Vector3(x*scaleX - width/2f - anchorOffset.x, 0.0f, y*scaleY - length/2f - 
					                              anchorOffset.y);
				} else {
					vertices[index] = new Vector3(x*scaleX - width/2f - anchorOffset.x, y*scaleY - length/2f - 
					                              anchorOffset.y, 0.0f);
				}
				uvs[index++] = new Vector2(x*uvFactorX, y*uvFactorY);
			}
		}
		
		index = 0;
		for (int y = 0; y < lengthSegments; y++) {
			for (int x = 0; x < widthSegments; x++) {
				// Two triangles per cell, wound so RecalculateNormals points a horizontal plane
				// toward +y and a vertical one toward -z.
				triangles[index]   = (y * hCount2) + x;
				triangles[index+1] = ((y + 1) * hCount2) + x;
				triangles[index+2] = (y * hCount2) + x + 1;
				
				triangles[index+3] = ((y + 1) * hCount2) + x;
				triangles[index+4] = ((y + 1) * hCount2) + x + 1;
				triangles[index+5] = (y * hCount2) + x + 1;
				index += 6;
			}
		}
		m.vertices = vertices;
		m.uv = uvs;
		m.triangles = triangles;
		m.RecalculateNormals();
	}
}
