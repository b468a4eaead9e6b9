/*
 * Selectable antialiasing techniques: FXAA variants, NFAA, SSAA and DLAA.
 */
namespace UnitySampleAssets.ImageEffects {
  public enum AAMode{
    FXAA2,
    FXAA3Console,
    FXAA1PresetA,
    FXAA1PresetB,
    NFAA,
    SSAA,
    DLAA,
  }
}
