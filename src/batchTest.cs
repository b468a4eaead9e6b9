/*
 * Gathers, among this object's descendants, every object whose name contains "Vegetation" together
 * with everything under it. It then statically batches them with this object as the root at Start.
 * FindObjects walks down until a name matches, and CollectObjects takes the whole subtree below a
 * match.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class batchTest : MonoBehaviour
{
    public UnityEngine.GameObject[] Objects;
    public List<UnityEngine.GameObject> objs = new List<GameObject>();

    // Use this for initialization
    void Start()
    {
        FindObjects(this.gameObject);
        // Static batching combines the collected meshes, so these objects must not move after
        // Start.
        StaticBatchingUtility.Combine(objs.ToArray(), this.gameObject);
    }

    private void FindObjects(GameObject parent)
    {
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            var c = parent.transform.GetChild(i).gameObject;
            // Once a name matches, its subtree is not searched for further matches; CollectObjects
            // adds every child regardless of name.
            if (c.name.Contains("Vegetation"))
            {
                objs.Add(c);
                CollectObjects(c);
            }
            else
            {
                FindObjects(c);
            }
        }
    }

    private void CollectObjects(GameObject parent)
    {
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject c = parent.transform.GetChild(i).gameObject;
            objs.Add(c);
            CollectObjects(c);
        }
    }


    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
        }

    }
}
