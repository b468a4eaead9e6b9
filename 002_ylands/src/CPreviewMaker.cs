using Base.Assets;
using TerrainEngine;
using UnityEngine;
using ylands;

public class CPreviewMaker : MonoBehaviour
{

}
