// Stand-in for the engine (UnityEngine.Animator): parameters kept by name hash; each layer is in the state last
// played on it, a state lasting one second at speed 1. Its controller's states (RuntimeAnimatorController) run one at a
// time in game time, started by their parameter or played by name: each event crossed is sent to the object's scripts
// as SendMessage sends, and the state's behaviours are told as it is entered and left. Bones are the child transforms
// named after them.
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
        static readonly List<Animator> s_Enabled = new List<Animator>();
        RuntimeAnimatorController m_Controller;
        [NonSerialized] RuntimeAnimatorController.State m_Running;
        [NonSerialized] float m_RunTime;
        [NonSerialized] Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> m_Behaviours;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool isInitialized => isActiveAndEnabled;
        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; m_Running = null; m_Behaviours = null; } }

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

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; Started(id, value != 0f, false); }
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

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value)
        {
            bool changed = GetBool(id) != value;
            m_Bools[id] = value;
            Started(id, value, changed);
        }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

        // A trigger is a bool that stays set until reset or used up by a state it starts.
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
            if (m_Controller != null) Enter(m_Controller.States.Find(s => s.Name == stateName));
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
            m_Running = null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var found = new List<T>();
            if (m_Controller != null)
                foreach (var state in m_Controller.States)
                    foreach (var b in Behaviours(state))
                        if (b is T) found.Add((T)b);
            return found.ToArray();
        }

        // Each animator has its own behaviours of each state, made as they are first asked for.
        StateMachineBehaviour[] Behaviours(RuntimeAnimatorController.State state)
        {
            if (m_Behaviours == null) m_Behaviours = new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();
            StateMachineBehaviour[] made;
            if (!m_Behaviours.TryGetValue(state, out made))
                m_Behaviours[state] = made = state.Behaviours.ConvertAll(t => (StateMachineBehaviour)ScriptableObject.CreateInstance(t)).ToArray();
            return made;
        }

        // The state that the parameter's new value starts (a trigger used up), leaving the one running.
        void Started(int id, bool value, bool changed)
        {
            if (m_Controller == null) return;
            var state = m_Controller.States.Find(s => s.Parameter == id && (s.Value == null ? value : changed && value == s.Value));
            if (state == null) return;
            if (state.Value == null && m_Bools.ContainsKey(id)) m_Bools[id] = false;
            Enter(state);
        }

        void Enter(RuntimeAnimatorController.State state)
        {
            RuntimeAnimatorController.State left = m_Running;
            m_Running = null;
            if (left != null)
                foreach (var b in Behaviours(left)) b.OnStateExit(this, StateInfo(left), 0);
            if (state == null) return;
            m_Running = state;
            m_RunTime = 0f;
            foreach (var b in Behaviours(state)) b.OnStateEnter(this, StateInfo(state), 0);
        }

        AnimatorStateInfo StateInfo(RuntimeAnimatorController.State state)
        {
            return new AnimatorStateInfo(StringToHash(BaseLayer + "." + state.Name), StringToHash(state.Name), m_RunTime / state.Length, state.Length);
        }

        // The player loop moves the running states of the enabled animators on by the frame's game time.
        internal static void AdvanceAll(float deltaTime)
        {
            foreach (Animator a in s_Enabled.ToArray())
                if (a.m_Running != null) a.Advance(a.m_Running, deltaTime * a.speed);
        }

        // Sends the events crossed; at the clip's end a looping state goes round while its bool keeps its value, else it is left.
        void Advance(RuntimeAnimatorController.State state, float deltaTime)
        {
            bool holds = state.Value != null && GetBool(state.Parameter) == state.Value;
            if (state.Value != null && !holds)
            {
                Enter(null);
                return;
            }
            float from = m_RunTime;
            m_RunTime += deltaTime;
            foreach (var e in state.Events)
                if (m_Running == state && e.Key >= from && (e.Key < m_RunTime || m_RunTime >= state.Length))
                    gameObject.SendMessage(e.Value[1], RuntimeAnimatorController.Argument(e.Value), SendMessageOptions.DontRequireReceiver);
            if (m_Running != state || m_RunTime < state.Length) return;
            if (state.Loop && GetBool(state.Parameter) == state.Value) m_RunTime = 0f;
            else Enter(null);
        }

        internal override void OnEngineMessage(string message)
        {
            if (message == "OnEnable") s_Enabled.Add(this);
            else if (message == "OnDisable") s_Enabled.Remove(this);
        }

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
