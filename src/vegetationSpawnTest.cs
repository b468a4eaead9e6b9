/*
 * On Awake, lays out every bush, plant and tree prefab found in the data source's spawn chains.
 * Matching links are gathered from all chains. Each world prefab of each link is then placed five
 * times on a grid with 8-unit spacing, filling a row from x -180 to 180 before stepping z.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands;

public class VegetationSpawnTest : MonoBehaviour
{
    public bool EntityRandomRotation;
    private SpawnChainLink CurrentLink;
    
    private List<SpawnChain> ChainList = new List<SpawnChain> ();

    private List<SpawnChainLink> LinksList = new List<SpawnChainLink> ();

    private Vector3 Position = new Vector3(-180, 0,-180);

    private void Awake ()
    {
        // The data source must be initialised before Instance is read.
        DataSource.InitSingleton ();

        foreach (SpawnChain chain in DataSource.Instance.SpawnChains) {
            ChainList.Add (chain);
        }

        for (int i = 0; i < ChainList.Count; i++) {
            for (int k = 0; k < ChainList [i].Links.Length; k++) {
                // The class is compared by its string form; a link listed in several chains is
                // added once for each listing.
                if (ChainList [i].Links [k].Prototype.Class.ToString () == "BUSH") {
                    LinksList.Add (ChainList [i].Links [k]);	
                } if (ChainList [i].Links [k].Prototype.Class.ToString () == "PLANT") {
                    LinksList.Add (ChainList [i].Links [k]);	
                } if (ChainList [i].Links [k].Prototype.Class.ToString () == "TREE") {
                    LinksList.Add (ChainList [i].Links [k]);	
                }
            }
        }
        for (int i = 0; i < LinksList.Count; i++) {
            for (int k = 0; k < LinksList [i].Prototype.WorldPrefabs.Length; k++) {
                // u runs from 0 to 4 inclusive, so each prefab is placed five times.
                for (int u = 0; u <= 4; u++) {
                    // The step comes before placement, so the first copy lands at x -172. From 176
                    // the next step reaches 184, which wraps to x -180 on the row 8 units further
                    // along z.
                    Position.x += 8;
                    if (Position.x > 180) {
                        Position.x = -180;
                        Position.z += 8;
                    }
                    if (EntityRandomRotation) {
                        // The int overload of Random.Range gives whole degrees from 0 to 359.
                        Instantiate (LinksList [i].Prototype.WorldPrefabs [k].Prefab, Position, Quaternion.AngleAxis (Random.Range (0, 360), Vector3.up));
                    } else {
                        Instantiate (LinksList [i].Prototype.WorldPrefabs [k].Prefab, Position, Quaternion.identity);
                    }
                }
            }
        }
    }



	
}
