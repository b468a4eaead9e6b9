using UnityEngine;

namespace Base.Utils
{
	/// <summary>
	/// The behaviour that hosts coroutines which must outlive the scene that starts them; the
	/// preloader sets it to ApplicationQuit's instance.
	/// </summary>
	public static class CoroHostProvider
	{
		public static MonoBehaviour CoroHost;
	}
}
