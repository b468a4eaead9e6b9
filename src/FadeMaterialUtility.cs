using UnityEngine;

public static class FadeMaterialUtility
{
    public const string FadeMaterialKeyword = "CUSTOM_FADE";

    /// <summary>
    /// Set alpha on a given material.
    /// </summary>
    /// <param name="fadeMaterial">The fade/transparent material.</param>
    /// <param name="alpha">The alpha between 0 and 1.</param>
    public static void SetFadeMaterialAlpha(Material fadeMaterial, float alpha)
    {
        float fadeParameterValue = ComputeFadeParameterValue(alpha);
        SetFadeParameterValue(fadeMaterial, fadeParameterValue);
    }

    public static void SetFadeParameterValue(Material material, float fadeParameterValue)
    {
        material.SetFloat(FadeParameterId, fadeParameterValue);
    }

    public static float ComputeFadeParameterValue(float alpha)
    {
        // Quantizes alpha to steps of 1/16, rounding down. For example, alpha 0.5 gives 8/16 = 0.5
        // and alpha 0.3 gives 4/16 = 0.25.
        float quantized = alpha * 16.0f;
        quantized = Mathf.Floor(quantized) / 16.0f; // min, because if the original alpha was 1, the error would lead to it being the next value up
        // Caps the value at 15/16, so alpha 1 also yields 0.9375.
        quantized = Mathf.Min(0.9375f, quantized); // only 4 bits to encode it and 1.0f does not make sense

        return quantized;
    }

    /// <summary>
    /// Id of the shader property we will use to set fade material transparency.
    /// </summary>
    /// <value>
    /// The fade parameter id.
    /// </value>
    public static int FadeParameterId { get; private set; }

    /// <summary>
    /// Static initialization method.
    /// </summary>
    [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        // Must run before any fade is set. Until then, FadeParameterId is 0.
        FadeParameterId = Shader.PropertyToID("_CustomFade");
    }
}
