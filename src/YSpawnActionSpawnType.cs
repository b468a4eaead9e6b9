/// <summary>
/// Byte-sized choice between spawning an entity or a spawn chain.
/// </summary>
public enum YSpawnActionSpawnType : byte {
	ENTITY,
	SPAWN_CHAIN
}
