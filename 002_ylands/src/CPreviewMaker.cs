using Base.Assets;
using Base.Serialization;
using Base.Utils;
using CodeStage.AntiCheat.Storage;
using DayNight;
using I2.Loc;
using TerrainEngine;
using UnityEngine;
using ylands;

public class CPreviewMaker : MonoBehaviour
{

}
