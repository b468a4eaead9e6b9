// Stand-in for the engine's Instantiate: copies a game object with its children and components; fields are
// copied as the engine serialises them (public or [SerializeField], arrays, lists and [Serializable] classes
// copied deep), references into the copied hierarchy point at the copies; Awake/OnEnable run when done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, KeyValuePair<Vector3, Quaternion>? placement)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject ?? (original is Component ? ((Component)original).m_GameObject : null);
            if (go == null) return original.CloneAsset();

            var map = new Dictionary<Object, Object>();
            EngineLoop.BeginDefer();
            try
            {
                GameObject copy = CopyTree(go, map);
                copy.name = go.name + "(Clone)";
                Transform t = copy.m_Transform;
                if (placement.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = placement.Value.Key;
                    t.rotation = placement.Value.Value;
                }
                else if (parent != null)
                {
                    if (worldPositionStays)
                    {
                        t.position = go.m_Transform.position;
                        t.rotation = go.m_Transform.rotation;
                    }
                    t.SetParent(parent, worldPositionStays);
                }
                foreach (var pair in map)
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            finally
            {
                EngineLoop.EndDefer();
            }
            return map[original];
        }

        static GameObject CopyTree(GameObject go, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(go.name, go.m_Transform.GetType());
            map[go] = copy;
            map[go.m_Transform] = copy.m_Transform;
            copy.m_ActiveSelf = go.m_ActiveSelf;
            copy.tag = go.tag;
            copy.layer = go.layer;
            copy.hideFlags = go.hideFlags;
            Transform src = go.m_Transform, dst = copy.m_Transform;
            dst.localPosition = src.localPosition;
            dst.localRotation = src.localRotation;
            dst.localScale = src.localScale;
            CopyFields(src, dst, map);
            foreach (Component c in go.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = copy;
                copy.m_Components.Add(cc);
                map[c] = cc;
                if (c is Behaviour) ((Behaviour)cc).enabled = ((Behaviour)c).enabled;
                cc.hideFlags = c.hideFlags;
                EngineLoop.ComponentAdded(cc);
            }
            foreach (Transform child in src.m_Children)
            {
                GameObject childCopy = CopyTree(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = dst;
                dst.m_Children.Add(childCopy.m_Transform);
            }
            return copy;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && !IsEngineBase(t) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineType ? f.IsNotSerialized : !IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, engineType, 0));
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
            return t.IsSerializable || t.Assembly == typeof(Object).Assembly;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, bool engineType, int depth)
        {
            // A null serialised array, list or [Serializable] class field stays null in the copy;
            // Unity's serialiser keeps no null for these and gives the clone an empty array or
            // list, or a new instance.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : value;
            }
            if (depth > 10) return value;
            Type t = value.GetType();
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, engineType, depth + 1), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in src) dst.Add(CopyValue(item, map, engineType, depth + 1));
                return dst;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
                return Activator.CreateInstance(t, value);
            if (!t.IsValueType && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(t, true);
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in AllFields(t))
                    if (engine ? !f.IsNotSerialized : IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map, engine, depth + 1));
                return copy;
            }
            // Structs reach this line and are copied as a whole, so an array, list or class held
            // inside a [Serializable] struct stays shared with the original; Unity's serialised
            // copy gives the clone its own.
            return value;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }
}
