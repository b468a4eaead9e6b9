/*
 * Keeps one pool of inactive GameObject copies per name in a static dictionary. GetInfo registers
 * or resets the pool for a template, GetGameObject takes an instance from it and CloseGameObject
 * returns one. A returned object is routed by its name, which Create sets to the pool's name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

namespace TerrainEngine
{
    public static class GameObjectPool
    {
        public static void Reset()
        {
            // Empties every queue but keeps the entries and their templates, so the names stay
            // registered.
            foreach (var kv in GameObjects)
            {
                kv.Value.Clear();
            }
        }
    
        /// <summary>
        /// Reuses the existing entry for the name or adds a new one. In both cases it then empties
        /// the queue, replaces the template with go and drops PoolObject.
        /// </summary>
        public static GameObjectPoolInfo GetInfo(string Name, GameObject go)
        {
            GameObjectPoolInfo i = null;
            if (!GameObjects.TryGetValue(Name, out i))
            {
                i = new GameObjectPoolInfo(Name, go);
                GameObjects.Add(Name, i);
            }
            i.Clear();
            i._go = go;
            i.PoolObject = null;
            return i;
        }
        public static GameObject GetGameObject(string Name)
        {


            // This is a Dictionary indexer, so an unregistered name throws KeyNotFoundException
            // and GetInfo must run first.
            return GameObjects[Name].GetObject();
        }
        public static void CloseGameObject(GameObject Obj)
        {
        
            // Looks the pool up by Obj.name, so an instance renamed after Create cannot find its
            // pool.
            GameObjects[Obj.name].CloseObject(Obj);
        }

        public static Dictionary<string, GameObjectPoolInfo> GameObjects = new Dictionary<string, GameObjectPoolInfo>();
    }
    public class GameObjectPoolInfo
    {
        private Queue<GameObject> _pool;
        public GameObject _go;
        public Transform PoolObject;
        private string _poolName;
        private static Transform _poolRoot;
        public GameObjectPoolInfo(string Name, GameObject go)
        {
            _pool = new Queue<GameObject>();
            _poolName = Name;
            _go = go;
        }
        public void Clear()
        {
          
            // Drops the queued references only, and the objects themselves are not destroyed here.
            _pool.Clear();
        }

        public void StackupDefault(int count)
        {

            // Tops the queue up to count: with count 10 and 4 already queued, 6 are created, and
            // when count is at or below the queue size, none are.
            for (int i = 0, c = count - _pool.Count; i < c; i++)
            {
              
            
               
                GameObject obj = Create();
                obj.SetActive(false);
                _pool.Enqueue(obj);
            }
        }
        /// <summary>
        /// Gives the same result as GetObject, and none of the three flags changes it.
        /// </summary>
        public GameObject GetDefaultObject(bool dummy = false,bool dummy2=false,bool dummy3=false)
        {return GetObject();    }
        private GameObject Create()
        {
            GameObject go = GameObject.Instantiate(_go);
            go.name = _poolName;
            return go;
        }



        public GameObject GetObject()
        {
          


            if (_pool.Count > 0)
            {
              
                GameObject go = _pool.Dequeue();
                go.SetActive(true);
                return go;
            }

            // When the queue is empty, a new copy of _go is made and named after the pool.
            return Create();
        }

        public void CloseObject(GameObject go)
        {
            go.SetActive(false);
            _pool.Enqueue(go);
            // The object is detached to the scene root with worldPositionStays false after it has
            // been queued.
            go.transform.SetParent(null, false);
        }

        /// <summary>
        /// Calls to this method are compiled only when UNITY_EDITOR is defined. It groups instances
        /// under a per-pool holder beneath one shared GOPools root.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private void ParentToPoolObject(GameObject go)
        {
          
            if (PoolObject == null)
            {
                GameObject o = new GameObject();
                o.name = "(Pool)" + _poolName;
                PoolObject = o.transform;

                if (!_poolRoot)
                {
                    _poolRoot = new GameObject("GOPools").transform;
                }

                PoolObject.transform.SetParent(_poolRoot, false);
            }

            go.transform.SetParent(PoolObject, false);
        }
    }

}
