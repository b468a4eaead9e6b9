/*
 * Tracks which colliders are currently inside this object's trigger and answers queries over them.
 * Awake creates the set, OnTriggerEnter and OnTriggerExit add and remove entries, and the query
 * methods filter the set by layer, by the falling state of CItemDropMovement and by entity
 * ownership. Entries whose Unity object has been destroyed test false and are skipped by the
 * checks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    internal class CollisionComponent : MonoBehaviour
    {
        /// <summary>
        /// Filled only by trigger callbacks, so it reflects overlaps with this object's trigger; a
        /// HashSet keeps each collider once.
        /// </summary>
        private HashSet<Collider> m_collidingColliders;

        //Returns the list of objects in the layer mask which are colliding with our proxy
        public List<GameObject> GetCollidingGameObjects(int layerMask)
        {
            var collisionObjects = new List<GameObject>();
            if (m_collidingColliders == null) return collisionObjects;

            foreach (var collider in m_collidingColliders)
            {
                if (collider)
                {
                      // Check if we are colliding with an object from our collision layer
                    var objectLayerMask = 1 << collider.gameObject.layer;
                    if ((objectLayerMask & layerMask) != 0)
                        collisionObjects.Add(collider.gameObject);
                }
            }
            return collisionObjects;
        }

        public bool IsCollidingWithFallingObject()
        {
            foreach (var collider in m_collidingColliders)
            {
                if (collider != null)
                {
                    // A collider counts as falling when its own GameObject carries a
                    // CItemDropMovement reporting IsFalling; children and parents are not searched
                    // here.
                    var item = collider.gameObject.GetComponent<CItemDropMovement>();

                    if (item != null && item.IsFalling)
                        return true;
                }
            }
            return false;
        }

        public GameObject GetCollidingGameObject(List<int> layers, bool excludeFallingObjects = true)
        {
            if (m_collidingColliders == null) return null;

            // Layers are tried in list order, so a match on an earlier layer wins over one on a
            // later layer; within a layer, the first qualifying collider in set iteration order is
            // returned.
            foreach (var layer in layers)
            {
                foreach (var collider in m_collidingColliders)
                {
                    if (collider != null && collider.gameObject.layer == layer)
                    {
                        if (excludeFallingObjects)
                        {
                            var item = collider.gameObject.GetComponent<CItemDropMovement>();
                            if (item != null && item.IsFalling)
                                continue;
                        }
                        return collider.gameObject;
                    }
                }
            }
            return null;
        }

        public bool IsInCollisionWithStaticObject(out Entity entity)
        {
            entity = null;
            if (m_collidingColliders != null && m_collidingColliders.Count > 0)
            {
                foreach (var collider in m_collidingColliders)
                {
                    if (collider)
                    {
                        // proxies are also triggers so exclude all trigger colliders
                        if (collider.isTrigger) continue;

                        // Terrain returns true with entity left null; the units and ignore-raycast
                        // layers, and falling items on the object or its parent, are skipped.
                        var collidedObject = collider.gameObject;

                        // terrain is a static object
                        if (collidedObject.layer == g.Constant.LayerTerrain)
                            return true;

                        // we only care about the static objects
                        if (collidedObject.layer == g.Constant.LayerUnits)
                            continue;

                        if (collidedObject.layer == g.Constant.LayerIgnoreRaycast)
                            continue;

                        var item = collidedObject.GetComponentInChildren<CItemDropMovement>();
                        if (item && item.IsFalling)
                            continue;

                        if (collidedObject.transform.parent)
                        {
                            item = collidedObject.transform.parent.GetComponentInChildren<CItemDropMovement>();
                            if (item && item.IsFalling)
                                continue;
                        }

                        // The first collider that passes every filter decides the result: true
                        // with its Entity when an ancestor has a CEntityScript, otherwise false,
                        // and no further colliders are examined.
                        var entityScript = collidedObject.GetComponentInParent<CEntityScript>();
                        entity = entityScript ? entityScript.Entity : null;

                        return (entityScript != null);
                    }
                }
                return false;
            }
            return false;
        }

        public bool IsInCollision
        {
            // Counts every tracked entry, including ones whose object has been destroyed.
            get { return m_collidingColliders.Count > 0; }
        }

        void Awake()
        {
            m_collidingColliders = new HashSet<Collider>();
        }

        void OnTriggerEnter(Collider other)
        {
            m_collidingColliders.Add(other);
        }

        void OnTriggerExit(Collider other)
        {
            m_collidingColliders.Remove(other);
        }

        internal void DebugLogColliders()
        {
            string str = string.Empty;
            str += "!!! COlliders count: " + m_collidingColliders.Count + "\n";
            foreach (var collider in m_collidingColliders)
            {
                if (!collider)
                    continue;

                // Per collider, logs its name, whether no CItemDropMovement is in its children,
                // the same for its parent, and whether its layer is not the units layer.
                str += "!!! " + collider.gameObject.name;
                var item = collider.gameObject.GetComponentInChildren<CItemDropMovement>();
                str += " " + (item == null);
                if (item)
                    str += " " + item.gameObject.name;

                item = collider.gameObject.transform.parent ? collider.gameObject.transform.parent.GetComponentInChildren<CItemDropMovement>() : null;
                str += " " + (item == null);
                if (item)
                    str += " " + item.gameObject.name;
                str += " " + (!(collider.gameObject.layer == g.Constant.LayerUnits));
                str += "\n";
            }
            Debug.Log(str);
        }
    }
}
