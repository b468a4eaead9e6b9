using UnityEngine;

namespace UnitySampleAssets.ImageEffects {
  /// <summary>
  /// Colour grading post effect of a camera; the camera turns it off under water.
  /// </summary>
  public class ColorCorrectionCurves : MonoBehaviour {
  }
}
