/*
 * Defers returning game objects to their pools. UnpoolLater queues each object with its pool. On
 * this component's LateUpdate, every queued object is closed into its pool in queue order, which
 * empties the queue.
 */
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
    internal class DelayedUnpooler : CSystemComponentBase<DelayedUnpooler>
    {
        private Queue<Tuple<GameObject, GameObjectPoolInfo>> _queue = new Queue<Tuple<GameObject, GameObjectPoolInfo>>();

        public void UnpoolLater(GameObject go, GameObjectPoolInfo pool)
        {
            _queue.Enqueue(Tuple.Create(go, pool));
        }

        private void LateUpdate()
        {
            while (_queue.Count > 0)
            {
                var item = _queue.Dequeue();
                item._2.CloseObject(item._1);
            }
        }
    }
}
