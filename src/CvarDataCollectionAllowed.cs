/// <summary>
/// Registers the boolean setting "analytics.enabled" when this type is first used.
/// </summary>
public class CvarDataCollectionAllowed : CvarBase<bool, CvarDataCollectionAllowed>
{
	static CvarDataCollectionAllowed()
	{
		CvarBase<bool, CvarDataCollectionAllowed>.Setup("analytics.enabled", true, true);
	}
}
