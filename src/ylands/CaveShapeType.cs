namespace ylands
{
	public enum CaveShapeType
	{
		/// <summary>
		/// The explicit values must stay in step with __COUNT, which is 10.
		/// </summary>
		Block = 0,
		
		Cylinder = 1,
		
		CylinderWithRoundEnds = 2,
		
		/// <summary>
		/// Cone with its tip cut off
		/// </summary>
		TruncatedCone = 3,
		
		/// <summary>
		/// Cone with its tip cut off and round closed ends
		/// </summary>
		TruncatedConeWithRoundEnds = 4,
		
		/// <summary>
		/// A side slanted cube
		/// </summary>
		TruncatedPyramid = 5,
		
		Room = 6,
		
		Ellipsoid = 7,
		
		AABB = 8,
		
		Diamond = 9,
		
		/// <summary>
		/// Equals the number of shapes; update it when adding one.
		/// </summary>
		__COUNT = 10
	}
} // namespace ylands
