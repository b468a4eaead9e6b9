/*
 * Replicates removing an entity by uid. On a client it notifies local listeners while the entity
 * is still in the world, removes its GameObject unless it is a Unit, clears its storage link and
 * then removes it from the world. An unknown uid only logs an error.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands {
    internal class WuEntityDestroy : EntityScopedWorldUpdateBase {
        public WuEntityDestroy() {
        }

        public static void Fire(Entity entity) {
            Dispatch(new WuEntityDestroy {
                _entityId = entity.Uid,
            });
        }

        public override bool UpdateClientState(ClientGameState state) {
            var entity = g.GameState.World.GetEntity(_entityId);
            if (entity != null) {
                NotifyLocalListeners(state);
                if (!(entity is Unit) && !entity.GO.IsNull()) {
                    entity.URemoveGO();
                }
                entity._storage = null;
                entity.RemoveFromWorld();
            } else {
                UnityEngine.Debug.LogErrorFormat("removing non-existing entitiy {0}", _entityId.ToString());
            }
            return false;
        }
    }
}
