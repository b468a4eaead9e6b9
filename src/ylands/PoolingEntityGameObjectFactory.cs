using UnityEngine;

namespace ylands {
    /// <summary>
    /// Gives an entity an object from its prefab's pool, placed where the entity is, and returns
    /// it to that pool when the entity lets go of it.
    /// </summary>
    public sealed class PoolingEntityGameObjectFactory : Entity.GameObjectFactory {
        private PoolingEntityGameObjectFactory() { }
        public readonly static PoolingEntityGameObjectFactory Instance = new PoolingEntityGameObjectFactory();

        public GameObject Create(Entity context) {
            GameObject go = context.Prefab.Pool.GetObject();
            Transform transform = go.transform;
            transform.position = context.Position;
            transform.rotation = context.Orientation;
            transform.localScale = Vector3.one * context.UniformScale;
            return go;
        }

        public void Destroy(GameObject go, Entity context) {
            context.Prefab.Pool.CloseObject(go);
        }
    }
}
