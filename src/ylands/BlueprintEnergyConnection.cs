namespace ylands {
	/// <summary>
	/// Blueprint structure to track energy connection between CubePieces
	/// </summary>
	public struct BlueprintEnergyConnection {

		/// <summary>
		/// CubePiece.Id of the piece
		/// </summary>
		public short structurePiece1Id;

		/// <summary>
		/// id of the output port of the structure piece
		/// (piece that is sending energy)
		/// </summary>
		public byte portId1;

		/// <summary>
		/// CubePiece.Id of the piece
		/// </summary>
		public short structurePiece2Id;

		/// <summary>
		/// id of the input port of the structure piece
		/// (piece that is receiving energy)
		/// </summary>
		public byte portId2;

	}
}
