namespace LibNoise.Modifiers
{
	///<summary>
	/// As WeightedAvgIfBigger, but the average is taken where the added module's value is
	/// smaller than the base module's.
	/// </summary>
	public class WeightedAvgIfSmaller : WeightedAvgIfBigger
	{
		public WeightedAvgIfSmaller(IModule baseModule, float baseWeight, IModule addedModule)
			: base(baseModule, baseWeight, addedModule)
		{
		}

		protected override bool Blends(double baseValue, double addedValue)
		{
			return addedValue < baseValue;
		}
	}
}
