namespace Base.Assets
{
	/// <summary>
	/// Whether the build carries the game's resources itself or leaves them to the downloaded
	/// bundles; the preloader loads local resources only when they are included.
	/// </summary>
	public enum ResourceExcludeState
	{
		Included,
		Excluded
	}
}
