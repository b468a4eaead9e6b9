// Stand-in for the engine (UnityEngine.Animator): parameters kept by name hash; each layer is in the state last
// played on it, a state lasting one second at speed 1. With no controller asset there are no transitions and no
// state scripts, and bones are the child transforms named after them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class Animator : Behaviour
    {
        const string BaseLayer = "Base Layer";

        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly List<string> m_Layers = new List<string> { BaseLayer };
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, string> m_States = new Dictionary<int, string>();
        readonly Dictionary<int, float> m_StateStart = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool isInitialized => isActiveAndEnabled;

        // The engine's hash of a state or parameter name.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        public void SetFloat(string name, float value) { m_Floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        /// <summary> Moves the parameter towards value, reaching it over about dampTime seconds. </summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            m_Floats[id] = dampTime > 0f ? current + (value - current) * Mathf.Clamp01(deltaTime / dampTime) : value;
        }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetInteger(string name, int value) { m_Ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }

        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

        // A trigger is a bool that stays set until reset (nothing consumes it without a controller).
        public void SetTrigger(string name) { SetBool(name, true); }
        public void SetTrigger(int id) { SetBool(id, true); }
        public void ResetTrigger(string name) { SetBool(name, false); }
        public void ResetTrigger(int id) { SetBool(id, false); }

        public int GetLayerIndex(string layerName)
        {
            int index = m_Layers.IndexOf(layerName);
            if (index < 0)
            {
                m_Layers.Add(layerName);
                index = m_Layers.Count - 1;
            }
            return index;
        }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        public void Play(string stateName, int layer = -1)
        {
            int l = layer < 0 ? 0 : layer;
            m_States[l] = stateName;
            m_StateStart[l] = Time.time;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) { Play(stateName, layer); }

        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state;
            m_States.TryGetValue(layerIndex, out state);
            float start;
            if (!m_StateStart.TryGetValue(layerIndex, out start))
                start = 0f;
            string layerName = layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex] : BaseLayer;
            state = state ?? string.Empty;
            return new AnimatorStateInfo(StringToHash(layerName + "." + state), StringToHash(state), (Time.time - start) * speed, 1f);
        }

        // There are no transitions, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(0, 0, 0f, 0f); }

        // Moves the current states on by deltaTime, as a manual update does.
        public void Update(float deltaTime)
        {
            foreach (var layer in new List<int>(m_StateStart.Keys))
                m_StateStart[layer] -= deltaTime;
        }

        // Back to the start: parameters cleared, every layer in its default state.
        public void Rebind()
        {
            m_Floats.Clear();
            m_Ints.Clear();
            m_Bools.Clear();
            m_States.Clear();
            m_StateStart.Clear();
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return new T[0]; }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string boneName = humanBoneId.ToString();
            var pending = new Stack<Transform>();
            pending.Push(transform);
            while (pending.Count > 0)
            {
                Transform t = pending.Pop();
                if (string.Equals(t.name, boneName, StringComparison.OrdinalIgnoreCase))
                    return t;
                for (int i = t.childCount - 1; i >= 0; i--)
                    pending.Push(t.GetChild(i));
            }
            return null;
        }

        // Inverse kinematics moves no bones here: there is no solver.
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
    }
}
