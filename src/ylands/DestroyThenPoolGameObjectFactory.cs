/*
 * Entity GameObject factory that creates nothing and, on the first destroy, destroys the object
 * outright. It then hands the entity over to the pooling factory, which handles later destroys.
 */
using UnityEngine;

namespace ylands {
    class DestroyThenPoolGameObjectFactory : Entity.GameObjectFactory {
	    private DestroyThenPoolGameObjectFactory() { }
        public readonly static DestroyThenPoolGameObjectFactory Instance = new DestroyThenPoolGameObjectFactory();

        public GameObject Create(Entity context) {
            return null;
        }

        public void Destroy(GameObject go, Entity context) {
            GameObject.Destroy(go);
            context.GOFactory = PoolingEntityGameObjectFactory.Instance;
        }
    }
}
