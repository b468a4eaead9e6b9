/*
 * An empty component with no fields or behaviour beyond MonoBehaviour.
 */
using Base.Assets;
using Base.Utils;
using TerrainEngine;
using UnityEngine;
using ylands;

public class CPreviewMaker : MonoBehaviour
{

}
