using System;
using System.Collections.Generic;

namespace ylands {

	/// <summary>
	/// List of different cave pasage types corresponding to their Index in "Prefabs/Layouts/Caves/CaveJoints/"
	/// </summary>
	public enum CavePassageJoints {
		/// <summary>
		/// The values are prefab indices, so reordering them breaks the prefab lookup.
		/// </summary>
		EndPoint = 0,
		CrossT = 1,
		EndPerpendicularCrossT = 2,
		HorizontalBranch = 3,
		PerpendicularBranch = 4,
		Chimney = 5,
		ChimneyDown = 6,
		ChimneyUp = 7,
		ChimneyThrough = 8
	}
	
} // namespace ylands
