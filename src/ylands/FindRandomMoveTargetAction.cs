/*
 * Picks a random point within 20 units of the animal on the horizontal plane, snaps it to the
 * terrain surface and stores it as the animal's target; a nonzero target that is already set
 * counts as success.
 */
namespace ylands
{
    /// <summary>
    /// An action node that picks a random move target near the entity.
    /// </summary>
    public class FindRandomMoveTargetAction : Leaf
    {
        const float ACTION_RADIUS = 20f;

        public FindRandomMoveTargetAction(Animal animal) : base(animal){}

        public override Behaviour.BehaviourState Update()
        {
            // Vector3.zero stands for no target; MoveToTargetAction sets the target back to zero
            // when it finishes or gets stuck.
            if (_animal.Target != UnityEngine.Vector3.zero)
            {
                return Behaviour.BehaviourState.SUCCESS;
            }

            // Circle x maps to world x and circle y to world z; the height comes from the surface
            // lookup.
            var movementVector = UnityEngine.Random.insideUnitCircle * ACTION_RADIUS;

            UnityEngine.Vector3 randomTarget = _animal.Transform.position;
            randomTarget.x += movementVector.x;
            randomTarget.z += movementVector.y;

            TerrainEngine.TerrainBlock block = TerrainEngine.WorldEngineExt.GetBlockFromWorldPosition(_animal.World.Engine, randomTarget);
            if (block != null)
            {
                var localVoxelIndex = block.GetVoxelFromWorldPosition(randomTarget);
                _animal.Target = TerrainEngine.TerrainSurfaceUtility.GetWorldPosition(block, localVoxelIndex.x, localVoxelIndex.y, localVoxelIndex.z, true);
            }

            if (_animal.Target != UnityEngine.Vector3.zero)
            {
                return Behaviour.BehaviourState.SUCCESS;
            }
            // Without a block, or with a zero surface position, the target stays unset and the
            // next tick retries with a new point.
            return Behaviour.BehaviourState.RUNNING;
        }
    }
}
