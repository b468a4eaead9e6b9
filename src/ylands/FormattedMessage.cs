namespace ylands
{
	/// <summary>
	/// Structure containing data for localizable message.
	/// </summary>
	public struct FormattedMessage
	{
		/// <summary>
		/// The .NET Framework message format
		/// </summary>
		public string Format;

		/// <summary>
		/// The .NET Framework message parameters
		/// </summary>
		public object[] Parameters;
	}
}
