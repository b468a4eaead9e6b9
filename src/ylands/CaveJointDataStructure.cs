namespace ylands {
	public enum CaveJointDataStructure {
		/// <summary>
		/// Stack or Queue selects the container used for cave joints.
		/// </summary>
		Stack,
		Queue
	}
	
} // namespace ylands
