/*
 * Turns a set of world blocks into a load-progress fraction. Each Update call drops the blocks
 * whose objects have finished spawning and sets ProgressEstimate to the share already dropped.
 * Callers poll Update until it returns true; the list only shrinks, so progress never goes
 * backwards.
 */
using System.Collections.Generic;
using System.Linq;

namespace ylands
{
    public class BlockLoadProgressObserver {
        List<WorldBlockData> _blocks;
        int _initialBlockCount;

        public BlockLoadProgressObserver(IEnumerable<WorldBlockData> blockDatas) {
            _blocks = blockDatas.ToList();
            _initialBlockCount = _blocks.Count;
        }

        public float ProgressEstimate { get; private set; }
        public bool IsDone => _blocks.Count == 0;

        public bool Update() {
            // When this cvar is set, blocks that have no terrain block are counted as finished
            // straight away rather than waited on.
            if(CvarLoadMinimumBlocks.Value) {
                for(int i = 0; i < _blocks.Count;) {
                    var block = _blocks[i].TerrainBlock;
                    if(block == null) {
                        // RemoveAtViaEndSwap moves another element into slot i, so i is not
                        // advanced and that element is checked next.
                        _blocks.RemoveAtViaEndSwap(i);
                    } else {
                        ++i;
                    }
                }
            }

            for(int i = 0; i < _blocks.Count;) {
                var block = _blocks[i].TerrainBlock;
                if(EntityProcessor.AreObjectsSpawned(block)) {
                    _blocks.RemoveAtViaEndSwap(i);
                } else {
                    ++i;
                }
            }

            if(_initialBlockCount > 0) {
                // For example, with 10 blocks at the start and 4 left, the estimate is (10 - 4) /
                // 10 = 0.6. With no blocks at all, the estimate is set to 1 and nothing is
                // divided.
                ProgressEstimate = (float)(_initialBlockCount - _blocks.Count) / _initialBlockCount;
            } else {
                ProgressEstimate = 1;
            }
            return IsDone;
        }
    }
}
