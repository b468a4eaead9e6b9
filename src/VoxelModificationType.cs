/// <summary>
/// No member is 0, so default(VoxelModificationType) names no modification.
/// </summary>
public enum VoxelModificationType : byte {
	
	/// <summary>
	/// Modifies a mix of type IDs at specified positions
	/// </summary>
	SET_TYPE = 1,
   
    /// <summary>
	/// Modifies the volume of a specified type
	/// </summary>
	SET_VOLUME = 2,
	
    /// <summary>
	/// Adds volume to specified positions
	/// </summary>
	ADD_VOLUME = 3,
	
    /// <summary>
	/// Removes volume from specified positions
	/// </summary>
	REMOVE_VOLUME = 4,

	/// <summary>
	/// Sets the volume as a fluid's level (YFlatAction's water mode)
	/// </summary>
	SET_WATER_LEVEL = 5,
	
	/// <summary>
	/// Set type and add volume
	/// </summary>
	
	SET_TYPE_ADD_VOLUME = 6,
	
	
	/// <summary>
	/// Set type and remove volume
	/// </summary>
	SET_TYPE_REMOVE_VOLUME = 7,

	SEND_EVENTS = 9,

	/// <summary>
	/// Removes volume if point is of CONSTRUCTABLE_TYPE
	/// </summary>
	REMOVE_VOLUME_IF_TYPE = 11,
	
	/// <summary>
	/// Adds volume if point is of CONSTRUCTABLE_TYPE
	/// </summary>
	ADD_VOLUME_IF_TYPE = 12,
	
	SET_TYPE_ADD_VOLUME_IF_EMPTY = 13,
	
	SET_TYPE_ADD_VOLUME_IF_EMPTY_OR_EQUAL = 14,
	
	SET_TYPE_IF_TYPE = 15,
	
	INTERNAL_FLOW_FLUIDS = 16,
	
	/// <summary>
	/// Shares value 20 with SET_TYPE_SET_VOLUME, so one switch cannot have case labels for both.
	/// </summary>
	_DOES_NOT_REQUIRE_LOAD_FIRST = 20,
	
	SET_TYPE_SET_VOLUME = 20,
	
	NETWORK = 21,
	
	/// <summary>
	/// 128 is the byte's high bit; GENERATE_MODIFICATION_BATCH (129) is that bit plus 1.
	/// </summary>
	FLAG_SPECIAL_COMMAND = 128,
	
	GENERATE_MODIFICATION_BATCH = 129
}
