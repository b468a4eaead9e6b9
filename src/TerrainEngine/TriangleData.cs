/*
 * Holds mesh triangle data as vertex, index and normal lists and rewrites them in place. Optimize
 * merges equal vertices and remaps the indices to them. Simplify builds a graph of TempTriangle
 * nodes linked along triangle edges, moves links between nodes with equal normals, and re-emits
 * triangles from the nodes left with exactly two links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TerrainEngine
{
    public class TriangleData
    {
        public SList<Vector3> Vertices;
        public SList<Int32> Indices;
        public SList<Vector3> Normals;
        /// <summary>
        /// Scratch list that Optimize reuses to collect the distinct vertices.
        /// </summary>
        private SList<Vector3> OptimizedVertice;

        public TriangleData()
        {
			Vertices = new SList<Vector3>(500);
			Indices = new SList<Int32>(500);
			OptimizedVertice =new SList<Vector3>(500);
			Normals = new SList<Vector3>(500);
        }


		public void Clear()
		{
			Vertices.Clear();
			Indices.Clear();
			OptimizedVertice.Clear();
			Normals.Clear();
		}

        /// <summary>
        /// Index values are Vertices positions shifted by OffsetTriangle. With offset 0, Vertices
        /// [A,B,A,C] and Indices [0,1,2,2,1,3] become Vertices [A,B,C] and Indices [0,1,0,0,1,2].
        /// The search is quadratic in the vertex count.
        /// </summary>
        public void Optimize(int OffsetTriangle = 0)
        {
            if (Vertices.Count == 0)
                return;
            OptimizedVertice.ReserveExtra(Vertices.Count);
            OptimizedVertice.Clear();
            // fill OptimizedVertice
            Vector3 v1 = Vector3.zero;
            Vector3 v2 = Vector3.zero;
            for (int i = 0; i < Vertices.Count; i++)
            {
                v1 = Vertices[i];
                bool found = false;
                for (int j = 0; j < OptimizedVertice.Count; j++)
                {
                    v2 = OptimizedVertice[j];
                    // Unity's Vector3 == treats nearly equal vectors as equal, so close duplicates
                    // are merged as well.
                    if (v2 == v1)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    OptimizedVertice.Add(v1);
            }

            // make Indices point optimized point
            for (int i = 0; i < Indices.Count; i++)
            {
                for (int j = 0; j < OptimizedVertice.Count; j++)
                {
                    v2 = OptimizedVertice[j];
                    // Reads the original Vertices list, which is why Vertices is replaced only
                    // after every index has been remapped.
                    v1 = Vertices[Indices[i] - OffsetTriangle];
                    if (v2 == v1)
                    {
                        Indices[i] = OffsetTriangle + j;
                        break;
                    }
                }
            }

            Vertices.Set(OptimizedVertice.ToArray());
        }

        /// <summary>
        /// Normals needs an entry for every vertex, and Indices must hold whole triangles of valid
        /// vertex positions.
        /// </summary>
        public void Simplify()
        {
            List<TempTriangle> Temps = new List<TempTriangle>();
            for (int i = 0; i < Vertices.Count; i ++)
            {
                Temps.Add(new TempTriangle(Vertices[i], Normals[i]));
            }
            for (int i = 0; i < Indices.Count; i += 3)
            {
                TempTriangle t1 = Temps[Indices[i]];
                TempTriangle t2 = Temps[Indices[i + 2]];
                TempTriangle t3 = Temps[Indices[i + 1]];
                // Each vertex of the triangle is linked to the other two, so a vertex shared by
                // several triangles collects repeated links.
                t1.Link.Add(t3);
                t1.Link.Add(t2);
                t3.Link.Add(t1);
                t3.Link.Add(t2);
                t2.Link.Add(t1);
                t2.Link.Add(t3);
            }

            for (int i = 0; i < Vertices.Count; i++)
            {
                TempTriangle temp = Temps[i];
                // The loops run over ToArray snapshots so the lists can be edited inside them.
                // When a neighbor's own neighbor has the neighbor's normal, the link is moved past
                // the neighbor to that node.
                foreach (TempTriangle link in temp.Link.ToArray())
                {
                    foreach (TempTriangle LL in link.Link.ToArray())
                    {
                        if (LL.Normal == link.Normal)
                        {
                            temp.Link.Remove(link);
                            temp.Link.Add(LL);
                            link.Link.Remove(LL);
                        }
                    }
                }
            }
            // The vertex and normal values were copied into Temps, so the lists can be cleared and
            // refilled here.
            Vertices.Clear();
            Normals.Clear();
            Indices.Clear();
            int counter = 0;
            foreach (TempTriangle T1 in Temps)
            {
                // Only nodes left with exactly two links emit a triangle, made of the node and its
                // two linked nodes.
                if (T1.Link.Count == 2)
                {
                    // Indice -1 means not yet emitted. Each vertex is emitted once and later
                    // references to it reuse its index.
                    if (T1.Indice == -1)
                    {
                        Vertices.Add(T1.Vertex);
                        Normals.Add(T1.Normal);
                        T1.Indice = (counter);
                        Indices.Add(counter++);
                    }
                    else Indices.Add(T1.Indice);
                    if (T1.Link[0].Indice == -1)
                    {
                        Vertices.Add(T1.Link[0].Vertex);
                        Normals.Add(T1.Link[0].Normal);
                        T1.Link[0].Indice = (counter);
                        Indices.Add(counter++);
                    }
                    else Indices.Add(T1.Link[0].Indice);
                    if (T1.Link[1].Indice == -1)
                    {
                        Vertices.Add(T1.Link[1].Vertex);
                        Normals.Add(T1.Link[1].Normal);
                        T1.Link[1].Indice = (counter);
                        Indices.Add(counter++);
                    }
                    else Indices.Add(T1.Link[1].Indice);
                }
            }
         
        }
    }

    /// <summary>
    /// One vertex in Simplify's graph, holding its position, its normal, its output index once
    /// emitted and its linked nodes.
    /// </summary>
    public class TempTriangle
    {
        public Vector3 Vertex;
        public Vector3 Normal;
        public int Indice;
        public List<TempTriangle> Link = new List<TempTriangle>();
        public TempTriangle(Vector3 Vertex, Vector3 Normal)
        {
            this.Vertex = Vertex; this.Normal = Normal;
            Indice = -1;
        }
    }
}
