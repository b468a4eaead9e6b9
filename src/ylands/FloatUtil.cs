namespace ylands {

	/// <summary>
	/// Helpful Float extensions. Improves code readability.
	/// </summary>
	public static class FloatUtil {
		public static bool IsSpecialNumber(this float value) {
			return float.IsNaN(value) || float.IsInfinity(value);
		}

		/// <summary>
		/// Checks if float is NaN, Inifinity or negative.
		/// </summary>
		public static bool IsSpecialOrNegative(this float value) {
			// NaN fails every comparison, so the NaN check is needed. Negative zero is not below
			// zero and passes.
			return IsSpecialNumber(value) || value < 0.0f;
		}

		/// <summary>
		/// Checks if value is not a number (NaN or Inifinity) or non positive.
		/// </summary>
		public static bool IsSpecialOrNonPositive(this float value) {
			// This also rejects 0 and -0, because -0f <= 0f is true.
			return IsSpecialNumber(value) || value <= 0f;
		}
	}
}
