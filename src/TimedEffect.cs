/// <summary>
/// An entry of a TimedEffectContainer's list, edited as part of the component. No code reads its
/// content.
/// </summary>
[System.Serializable]
public class TimedEffect
{
}
