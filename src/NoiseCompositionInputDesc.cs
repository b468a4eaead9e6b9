/// <summary>
/// Names one input of a noise composition and marks whether it may be left out.
/// </summary>
public struct NoiseCompositionInputDesc {
	public string Name;
	public bool Optional;
}
