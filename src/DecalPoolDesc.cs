/*
 * Serializable pair of a prefab and an unsigned capacity for a pool.
 */
using UnityEngine;
using System;

[Serializable]
public struct DecalPoolDesc
{
	public GameObject Prefab;
	public uint Capacity;
}
