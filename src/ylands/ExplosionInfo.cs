namespace ylands
{
	/// <summary>
	/// Structure containing information about explosion - where it is and how big it is
	/// </summary>
	public struct ExplosionInfo
	{
		/// <summary>
		/// Center of the explosion
		/// </summary>
		public UnityEngine.Vector3 Center;

		/// <summary>
		/// Radius of the explosion
		/// </summary>
		public float Radius;
	}
}
