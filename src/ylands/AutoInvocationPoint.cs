namespace ylands
{
	public enum AutoInvocationPoint
	{
		/// <summary>
		/// Kept last before _COUNT so _COUNT equals the number of startup points, here 2.
		/// </summary>
		StarterSceneStartup,
		YlandsSceneStartup,
		_COUNT,

		// Other names of the two points: the starter scene runs its hooks on Awake (Immediate), the ylands
		// scene when play begins (BeginPlay).
		StarterScene = StarterSceneStartup,
		Immediate = StarterSceneStartup,
		Game = YlandsSceneStartup,
		BeginPlay = YlandsSceneStartup,
	}
}
