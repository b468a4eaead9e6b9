/*
 * Supplies shared pools for terrain mesh building: three named PoolInfo queues taken from
 * PoolManager, a store of unique material arrays, and per-length queues of index-list arrays.
 * GetIndicesArray and CloseIndicesArray work as a pair: each array goes back to the queue for its
 * length with its slots emptied, ready to be handed out again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    public class UnityPoolManager
    {
        public PoolManager Pool;
        public PoolInfo TempChunkPool;
        public PoolInfo TerrainDatasPool;
        public PoolInfo UniqueMaterials;
        public List<Material[]> Materials = new List<Material[]>();
        public Dictionary<int, Queue<List<int>[]>> IndicesPool = new Dictionary<int, Queue<List<int>[]>>();

        public int IndicesEnqueue, IndicesDequeue, IndicesCreated;

        public UnityPoolManager(PoolManager Pool)
        {
            this.Pool = Pool;
            TempChunkPool = Pool.GetPool("TempMeshData");
            TerrainDatasPool = Pool.GetPool("TerrainDatas");
            UniqueMaterials = Pool.GetPool("UniqueMaterialsArray");
            // With this off, AddPool never trims the terrain data queue.
            TerrainDatasPool.CanFreeMemory = false;
        }

        /// <summary>
        /// Interns arrays by element identity. An existing array is returned when its length and
        /// its references match Mats in order, so callers share it and must not modify it;
        /// otherwise a copy is stored. Example: with [A,B] stored, Mats [A,B] matches at i=1 and
        /// then i=0 and returns that array, while [A,C] breaks at i=1 and adds a new array.
        /// </summary>
        public Material[] GetMaterials(List<Material> Mats)
        {
            if (Mats.Count == 0)
            {
                Debug.LogError("PoolManager : Empty materials list");
                return null;
            }

            lock (Materials)
            {
                for (int j = Materials.Count - 1; j > -1; j--)
                {
                    var arr = Materials[j];
                    if (arr.Length == Mats.Count)
                    {
                        for (int i = arr.Length - 1; i > -1; i--)
                        {
                            if (!ReferenceEquals(arr[i], Mats[i]))
                                break;
                            if (i == 0)
                                return arr;
                        }
                    }
                }

                // Stored arrays are never removed here, so the list grows with each new material
                // combination.
                UniqueMaterials.CreatedData++;
                var mats = Mats.ToArray();
                Materials.Add(mats);
                return mats;
            }
        }

        /// <summary>
        /// A fresh array has all null slots, the same as a pooled one, which CloseIndicesArray
        /// emptied.
        /// </summary>
        public List<int>[] GetIndicesArray(int Size)
        {
            Queue<List<int>[]> q = null;
            lock (IndicesPool)
            {
                if (IndicesPool.TryGetValue(Size, out q) && q.Count != 0)
                {
                    IndicesDequeue++;
                    return q.Dequeue();
                }
            }

            IndicesCreated++;
            return new List<int>[Size];
        }

        public void CloseIndicesArray(List<int>[] Indices)
        {
            if (Indices == null)
                return;

            int l = Indices.Length;
            Queue<List<int>[]> q = null;

            lock (IndicesPool)
            {
                if (!IndicesPool.TryGetValue(l, out q))
                {
                    q = new Queue<List<int>[]>();
                    IndicesPool.Add(l, q);
                }

                // Every slot is nulled so the queue does not keep the released lists alive; a
                // length of 0 gets its own queue and skips the loop.
                l--;
                for (; l >= 0; l--)
                    Indices[l] = null;

                IndicesEnqueue++;
                q.Enqueue(Indices);
            }
        }
    }
}
