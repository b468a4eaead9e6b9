/*
 * Runs a step-by-step path search from the animal toward its target and reports RUNNING until the
 * search ends. OnInitialize starts a search only when none is in flight and the current path is
 * finished. Update then advances the search each tick through UpdatePathFinding. When the search
 * stops, the stored callback hands the path to OnPathFound, which sets the flags that Update turns
 * into SUCCESS or FAILURE, and the finder is released.
 */
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// An action node that finds a path to the entity's target.
    /// </summary>
    public class FindPathAction : Leaf
    {
        /// <summary>
        /// _pathFound persists across runs and is cleared only when no finder can be acquired, so
        /// when OnInitialize skips a search, an earlier success is reported again at once.
        /// </summary>
        private bool _pathFound;
        private bool _searching;
        private TerrainEngine.PathFinder _currentPathFinder;
        /// <summary>
        /// One shared static delegate; the action instance is passed as the callback state and cast
        /// back in OnPathFound.
        /// </summary>
        private static readonly System.Action<PathToFollow, object> OnPathFoundDelegate = OnPathFound;
        private Callback<PathToFollow> _currentPathFindCb;

        public FindPathAction(Animal animal) : base(animal){}
        
        /// <summary>
        /// Returns false without starting when a search is already in flight, when no terrain block
        /// contains the target, or when the animal has no transform or script.
        /// </summary>
        private bool FindPath(Vector3 worldPosition, TerrainEngine.PathTypes pathType, int pathVoxelLimit = 5000)
        {
            if (_currentPathFinder != null)
            {
                return false;
            }

            TerrainEngine.TerrainBlock sourceBlock = TerrainEngine.WorldEngineExt.GetBlockFromWorldPosition(_animal.World.Engine, worldPosition);
            if(sourceBlock == null || _animal.Transform == null || _animal.Script == null)
            {
                return false;
            }
            VectorI3 worldVoxel = sourceBlock.GetWorldVoxel(sourceBlock.GetVoxelFromWorldPosition(worldPosition));
            if (pathType == TerrainEngine.PathTypes.GROUND_PATH)
            {
                // For ground paths, moves the goal up from the target voxel to the first voxel in
                // its column whose GetFloat value is below 0.5.
                for (int height = worldVoxel.y; height < sourceBlock.Information.BlockSizeY; height++)
                {
                    if (sourceBlock.GetFloat(worldVoxel.x, height, worldVoxel.z, false) < 0.5f)
                    {
                        worldVoxel.y = height;
                        break;
                    }
                }
                for (int height = worldVoxel.y; height > sourceBlock.Information.BlockSizeY; height--)
                {
                    if (sourceBlock.GetFloat(worldVoxel.x, height, worldVoxel.z, false) < 0.5f)
                    {
                        worldVoxel.y = height;
                        break;
                    }
                }
            }
            // The start voxel lies 0.3 units behind the animal along its horizontal facing, and it
            // is resolved through the target's block.
            Vector3 flatForward = new Vector3(_animal.Transform.forward.x, 0f, _animal.Transform.forward.z).normalized;
            VectorI3 startVoxel = sourceBlock.GetWorldVoxel(sourceBlock.GetVoxelFromWorldPosition(_animal.Transform.position - flatForward * 0.3f));
            _currentPathFinder = TerrainEngine.PathFinderUtility.AcquireType(sourceBlock, startVoxel, worldVoxel, pathType, 2, pathVoxelLimit);
            // Both flags are cleared here, so Update reports FAILURE.
            if (_currentPathFinder == null)
            {
                _pathFound = false;
                _searching = false;
                _currentPathFindCb = default(Callback<PathToFollow>);
                return false;
            }
            _searching = true;
            _currentPathFindCb = new Callback<PathToFollow>(OnPathFoundDelegate, this);
            return true;
        }

        private static void OnPathFound(PathToFollow path, object self)
        {
            FindPathAction movementAction = (FindPathAction)self;
            // Moves the index to just after the waypoint nearest the animal, so it does not head
            // back to points behind it.
            path.UpdateToPosition(movementAction._animal.Position);
            movementAction._pathFound = true;
            movementAction._searching = false;
            movementAction._animal.Path = path;
        }

        public override void OnInitialize()
        {
            // Reads _animal.Path, so a path object must already exist. Flying takes precedence
            // over walking, and an animal that can do neither gets a fluid path.
            if (!_searching && _animal.Path.IsInTheEnd())
            {
                FindPath(_animal.Target, _animal.Prototype.CanFly
                    ? TerrainEngine.PathTypes.FLYING_PATH :
                    (_animal.Prototype.CanWalk ? TerrainEngine.PathTypes.GROUND_PATH : TerrainEngine.PathTypes.FLUID_PATH));
            }
        }

        public override Behaviour.BehaviourState Update()
        {
            // The search is stepped before the flags are read, so a search that ends this tick is
            // reported on this tick.
            UpdatePathFinding();
            if (_searching)
            {
                return Behaviour.BehaviourState.RUNNING;
            }
            if (_pathFound)
            {
                return Behaviour.BehaviourState.SUCCESS;
            }
            return Behaviour.BehaviourState.FAILURE;
        }

        private void UpdatePathFinding()
        {
            if (_currentPathFinder == null)
            {
                return;
            }
            // While Find(2) still returns Searching, nothing changes until the next tick.
            if (_currentPathFinder.Find(2) == TerrainEngine.PathFinderState.Searching)
            {
                return;
            }
            // Only a search that did not fail replaces the path; after a failure the callback
            // still runs, with the previous path.
            if (_currentPathFinder.State != TerrainEngine.PathFinderState.Failed)
            {
                _animal.Path = new PathToFollow();
                _currentPathFinder.GetWorldSpacePath(_animal.Path._breads);
            }

            // The callback runs first, then the finder is released and both fields are cleared so
            // FindPath can start a new search.
            _currentPathFindCb.Invoke(_animal.Path);
            TerrainEngine.PathFinder.Release(_currentPathFinder);
            _currentPathFinder = null;
            _currentPathFindCb = default(Callback<PathToFollow>);
        }
    }
}
