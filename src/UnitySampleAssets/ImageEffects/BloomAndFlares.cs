/*
 * Option enums for bloom and lens flares: tweak detail, HDR mode, screen blend and flare style.
 */
namespace UnitySampleAssets.ImageEffects {
  public enum TweakMode34{
    Basic,
    Complex,
  }

  public enum HDRBloomMode{
    Auto,
    On,
    Off,
  }

  public enum BloomScreenBlendMode{
    Screen,
    Add,
  }

  public enum LensflareStyle34{
    Ghosting,
    Anamorphic,
    Combined,
  }
}
