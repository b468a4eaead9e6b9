/*
 * Loot entry for a voxel: item reference, per-voxel probability and stack range.
 */
namespace ylands {
[DataVersion(0)]
public class VoxelLoot
{
	[SerializeAsReference, ReferenceEditor]
	public ItemPrototype Loot;
    public float ProbabilityPerVoxel = 0;
    public int MinStack = 0;
    public int MaxStack = 0;
}
}
