using System.Collections.Generic;

namespace ylands
{
	/// <summary>
	/// Values by entity uid, keyed by the uid's value as int.
	/// </summary>
	public class YuidMap<T> : Dictionary<int, T>
	{
	}
}
