using Base.Assets;
using Base.Serialization;
using Base.Utils;
using DayNight;
using TerrainEngine;
using UnityEngine;
using ylands;

public class CPreviewMaker : MonoBehaviour
{

}
