using System;

namespace quarero
{
	/// <summary>
	/// Helper class to hold a bunch of information about a scenario.
	/// </summary>
	public class Scenario
	{
		public string Name { get; set; }
		public Guid Guid { get; set; }
	}
}
