/*
 * Stores mesh geometry as per-vertex lists and one index list per submesh. Clear hands those
 * containers back to pools and nulls the fields, so the instance is refilled before reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshData
{
    public List<Vector3> Vertices;
    public List<Vector3> Normals;
    public List<Color> Colors;
    public List<Vector2> Uvs;
    public List<Vector4> Tangents;
    public List<int>[] Indices;
    public Material[] Materials;

    /// <summary>
    /// True with at least one vertex and one index slot, even if that slot's list is empty.
    /// </summary>
    public bool IsValid()
    {
        return Vertices != null && Vertices.Count > 0 && Indices != null && Indices.Length > 0;
    }

    public void Clear()
    {
        ClearDataList(ref Vertices);
        ClearDataList(ref Normals);
        ClearDataList(ref Colors);
        Materials = null;

        if (Indices != null)
        {
            for (int i = 0; i < Indices.Length; i++)
            {
                Indices[i].PoolDataArray();
            }

            // The outer array is closed only after its lists, because the loop above reads its
            // slots.
            TerrainEngine.PoolManager.UPool.CloseIndicesArray(Indices);
            Indices = null;
        }
    }

    static void ClearDataList<T>(ref List<T> list) where T : struct
    {
        if (list != null)
        {
            list.PoolDataArray();
            list = null;
        }
    }

    /// <summary>
    /// Reports the index count of the first submesh only.
    /// </summary>
    public override string ToString()
    {
        return "Vertices:" + (Vertices == null ? 0 : Vertices.Count) + ",Indices:" + (Indices == null || Indices.Length == 0 ? 0 : Indices[0].Count);
    }
}
