namespace TerrainEngine
{
	/// <summary>
	/// Level to take a block to.
	/// </summary>
	/// 
	public enum BlockLoadLevel {
		
		/// <summary>
		/// Make sure block is generated and is retrieved from network, if applicable.
		/// </summary> 
		Load,
		
		/// <summary>
		/// Make sure block is generated, presentated, built and ready to be rendered.
		/// </summary> 
		Build
	}
}
