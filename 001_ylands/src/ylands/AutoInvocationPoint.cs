namespace ylands
{
	public enum AutoInvocationPoint
	{
		/// <summary>
		/// Kept last before _COUNT so _COUNT equals the number of startup points, here 2.
		/// </summary>
		StarterSceneStartup,
		YlandsSceneStartup,
		_COUNT
	}
}
