/*
 * Randomizes a character's look: each of four body-part lists is left with at most one active
 * object, and a belt and a bucket are each switched on or off with even odds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands;

public class CActorCustomizeTest : MonoBehaviour
{
	public GameObject m_Belt;
	public GameObject m_Bucket;
	public List<GameObject> m_Torso = new List<GameObject>();
	public List<GameObject> m_Head = new List<GameObject>();
	public List<GameObject> m_Pants = new List<GameObject>();
	public List<GameObject> m_Shoes = new List<GameObject>();

	private void Start()
	{
	}

	public void Randomize()
	{
		this.SelectBodyPart(this.m_Torso);
		this.SelectBodyPart(this.m_Head);
		this.SelectBodyPart(this.m_Pants);
		this.SelectBodyPart(this.m_Shoes);
		this.m_Belt.SetActive(UnityEngine.Random.value > 0.5f);
		this.m_Bucket.SetActive(UnityEngine.Random.value > 0.5f);
	}

	private void SelectBodyPart(List<GameObject> gos)
	{
		// The int overload of Random.Range excludes the upper bound, so the chosen index is 0 to
		// Count-1. An empty list activates nothing.
		int activeIndex = UnityEngine.Random.Range(0, gos.Count);
		for (int i = 0; i < gos.Count; i++)
		{
			gos[i].SetActive(i == activeIndex);
		}
	}
}
