using UnityEngine;

namespace UnitySampleAssets.ImageEffects {
  /// <summary>
  /// Depth of field post effect of a camera; the free camera opens and closes its aperture.
  /// </summary>
  public class DepthOfField : MonoBehaviour {
    public float aperture = 11.5f;
  }
}
