// Stand-in for the engine's player loop: keeps the live objects, runs the life-cycle messages, coroutines,
// Invoke and Destroy, steps frames and runs until Application.Quit. The start drives it (Start, Step, Run).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<GameObject> s_Assets = new List<GameObject>();
        static readonly List<Object> s_OtherObjects = new List<Object>();
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<Behaviour> s_Unstarted = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_TimedDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<Component> s_PendingAwake = new List<Component>();
        // Per type, the messages found so far by name: [0] the parameterless ones, [1] those with one parameter.
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>[]> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>[]>();
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static int s_DeferDepth;
        static bool s_HasDestroyed;
        static double s_LastFrameClock;
        static float s_FixedAccumulator;

        internal static bool BuildingAsset;
        internal static bool QuitRequested;

        class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
        }

        internal static double RealTime { get { return s_Clock.Elapsed.TotalSeconds; } }

        // ---- start, frames, quit ----

        // Runs the game's BeforeSceneLoad hooks, loads the first scene, then runs the AfterSceneLoad hooks.
        public static void Start(string firstScene, params Assembly[] gameAssemblies)
        {
            RunInitializeHooks(gameAssemblies, true);
            SceneManager.LoadSceneNow(firstScene);
            RunInitializeHooks(gameAssemblies, false);
        }

        static void RunInitializeHooks(Assembly[] assemblies, bool beforeSceneLoad)
        {
            foreach (Assembly asm in assemblies)
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        foreach (RuntimeInitializeOnLoadMethodAttribute a in m.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                            if ((a.loadType != RuntimeInitializeLoadType.AfterSceneLoad) == beforeSceneLoad)
                                Call(() => m.Invoke(null, null));
            }
        }

        // Runs frames until Application.Quit, paced to Application.targetFrameRate (60 when unset), then quits.
        public static void Run()
        {
            while (true)
            {
                if (QuitRequested)
                {
                    Shutdown();
                    if (QuitRequested) return;
                }
                double frameStart = RealTime;
                Step();
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = 1.0 / rate - (RealTime - frameStart);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        // One frame with the real time elapsed since the last one.
        public static void Step()
        {
            double now = RealTime;
            float dt = s_LastFrameClock == 0 ? 0.02f : (float)(now - s_LastFrameClock);
            Step(Math.Min(dt, Time.maximumDeltaTime));
        }

        // One frame of the given length: scene loads (and the destroys their Awakes asked for, so a destroyed object never
        // starts), FixedUpdate and trigger events, Start, Update, Invoke, coroutines, the animators, LateUpdate, the cameras' render
        // callbacks, end of frame, then the destroys of the frame.
        public static void Step(float deltaTime)
        {
            s_LastFrameClock = RealTime;
            Time.BeginFrame(deltaTime);
            SceneManager.ProcessPendingLoads();
            FlushDestroyQueue();

            s_FixedAccumulator += Time.deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                RunStarts();
                Broadcast("FixedUpdate");
                Rigidbody.Simulate(Time.fixedDeltaTime);
                PhysicsTriggers.Step();
                Time.inFixedTimeStep = false;
            }

            RunStarts();
            Broadcast("Update");
            RunInvokes();
            RunCoroutines(IsReadyInUpdate);
            RunTimedDestroys();
            Animator.AdvanceAll(Time.deltaTime);
            Broadcast("LateUpdate");
            RenderCameras();
            RunCoroutines(c => c.m_Wait is WaitForEndOfFrame);
            FlushDestroyQueue();
            DropDestroyed();
        }

        // Sends OnApplicationQuit (Application.CancelQuit stops the quit), then disables every object before it destroys them, as the engine quits.
        internal static void Shutdown()
        {
            Application.s_QuitCancelled = false;
            foreach (GameObject go in s_GameObjects.ToArray())
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour) Send(c, "OnApplicationQuit");
            if (Application.s_QuitCancelled) { QuitRequested = false; return; }
            foreach (GameObject go in s_GameObjects.ToArray())
                foreach (Component c in go.m_Components.ToArray())
                    if (c is Behaviour) Disable((Behaviour)c);
            foreach (GameObject go in s_GameObjects.ToArray())
                if (go.m_Transform.m_Parent == null) DestroyNow(go);
        }

        // ---- objects ----

        internal static void Register(GameObject go)
        {
            if (go.m_IsAsset) s_Assets.Add(go);
            else s_GameObjects.Add(go);
        }

        internal static void Register(Object obj) { s_OtherObjects.Add(obj); }

        internal static IEnumerable<GameObject> AllGameObjects() { return s_GameObjects.Where(go => !go.m_Destroyed).ToArray(); }

        internal static List<Object> FindObjects(Type type, bool includeInactiveAndAssets)
        {
            var result = new List<Object>();
            IEnumerable<GameObject> gos = includeInactiveAndAssets ? s_GameObjects.Concat(s_Assets) : s_GameObjects;
            foreach (GameObject go in gos.ToArray())
            {
                if (go.m_Destroyed || (!includeInactiveAndAssets && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (Object o in s_OtherObjects.ToArray())
                if (!o.m_Destroyed && type.IsInstanceOfType(o)) result.Add(o);
            return result;
        }

        // Awake and OnEnable of components added while objects are being built run when the building ends.
        internal static void BeginDefer() { s_DeferDepth++; }

        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            while (s_PendingAwake.Count > 0)
            {
                Component[] pending = s_PendingAwake.ToArray();
                s_PendingAwake.Clear();
                foreach (Component c in pending)
                {
                    c.m_PendingAwake = false;
                    if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) AwakeAndEnable(c);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour) s_Behaviours.Add((Behaviour)c);
            if (c.m_GameObject.m_IsAsset) return;
            if (c is Behaviour) s_Unstarted.Add((Behaviour)c);
            if (s_DeferDepth > 0)
            {
                c.m_PendingAwake = true;
                s_PendingAwake.Add(c);
            }
            else if (c.m_GameObject.activeInHierarchy) AwakeAndEnable(c);
        }

        static void AwakeAndEnable(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.enabled && !c.m_Destroyed && c.m_GameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.m_OnEnableCalled) return;
            b.m_OnEnableCalled = true;
            Send(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.m_OnEnableCalled) return;
            b.m_OnEnableCalled = false;
            Send(b, "OnDisable");
        }

        // Runs Awake/OnEnable or OnDisable on the objects below go whose activeInHierarchy changed.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || go.m_IsAsset) return;
            SetActiveRecursive(go, now);
        }

        // The children that are inactive themselves keep their state.
        static void SetActiveRecursive(GameObject go, bool active)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || c.m_PendingAwake) continue;
                if (active) AwakeAndEnable(c);
                else if (c is Behaviour)
                {
                    Disable((Behaviour)c);
                    if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, x => true);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) SetActiveRecursive(child.m_GameObject, active);
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0f) s_TimedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else if (!s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj);
        }

        static void RunTimedDestroys()
        {
            foreach (var entry in s_TimedDestroys.ToArray())
                if (entry.Value <= Time.time)
                {
                    s_TimedDestroys.Remove(entry);
                    QueueDestroy(entry.Key, 0f);
                }
        }

        internal static void FlushDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                Object obj = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        // Destroys at once: OnDisable then OnDestroy of the components (children included), then unlinks.
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                var all = new List<GameObject>();
                CollectTree(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components)
                        if (c is Behaviour) Disable((Behaviour)c);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray())
                        DestroyComponent(c);
                foreach (GameObject g in all) g.m_Destroyed = true;
                s_HasDestroyed = true;
                if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                // The engine frees a destroyed object's native side, and with it the links to its components, parent and children:
                // what still refers to one of them (a static event's subscriber) keeps that object alone, not the scene it was in.
                foreach (GameObject g in all)
                {
                    g.m_Components.RemoveAll(c => c != g.m_Transform);
                    g.m_Transform.m_Children.Clear();
                    g.m_Transform.m_Parent = null;
                }
            }
            else if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
                    return;
                }
                if (comp is Behaviour) Disable((Behaviour)comp);
                DestroyComponent(comp);
                comp.m_GameObject.m_Components.Remove(comp);
            }
            else
            {
                if (obj is ScriptableObject) Send(obj, "OnDestroy");
                obj.m_Destroyed = true;
                s_OtherObjects.Remove(obj);
                obj.OnDestroyedByEngine();
            }
        }

        // Destroyed objects are only marked (every reader skips them); the lists drop them once a frame.
        internal static void DropDestroyed()
        {
            if (!s_HasDestroyed) return;
            s_HasDestroyed = false;
            s_GameObjects.RemoveAll(go => go.m_Destroyed);
            s_Assets.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) CollectTree(child.m_GameObject, all);
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c.m_Awoken) Send(c, "OnDestroy");
            c.m_Destroyed = true;
            c.OnDestroyedByEngine();
            s_HasDestroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
            }
        }

        // ---- messages ----

        static bool IsRunning(Behaviour b) { return !b.m_Destroyed && b.m_Awoken && b.enabled && b.m_GameObject.activeInHierarchy; }

        // The behaviours not started yet are kept apart (in the order they were added), so a frame does not go through all of them.
        static void RunStarts()
        {
            if (s_Unstarted.Count == 0) return;
            bool started = false;
            foreach (Behaviour b in s_Unstarted.ToArray())
            {
                if (b.m_Started || !IsRunning(b)) continue;
                b.m_Started = started = true;
                object result = Send(b, "Start");
                if (result is IEnumerator && b.m_GameObject.activeInHierarchy) StartCoroutine((MonoBehaviour)b, (IEnumerator)result, "Start");
            }
            if (started || s_HasDestroyed) s_Unstarted.RemoveAll(b => b.m_Started || b.m_Destroyed);
        }

        // Each enabled camera renders (nothing is drawn): the scripts on its object get OnPreCull, OnPreRender and OnPostRender.
        static void RenderCameras()
        {
            foreach (Camera camera in Camera.allCameras)
                foreach (MonoBehaviour b in camera.GetComponents<MonoBehaviour>())
                    foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                        if (b.m_Started && IsRunning(b)) Send(b, message);
        }

        static void Broadcast(string message)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (b.m_Started && b is MonoBehaviour && FindMessage(b.GetType(), message, 0) != null && IsRunning(b)) Send(b, message);
        }

        internal static object Send(Object c, string message)
        {
            if (c is Component) ((Component)c).OnEngineMessage(message);
            if (!(c is MonoBehaviour) && !(c is ScriptableObject)) return null;
            MethodInfo m = FindMessage(c.GetType(), message, 0);
            if (m == null) return null;
            object result = null;
            Call(() => result = m.Invoke(c, null));
            return result;
        }

        // SendMessage: calls the method of that name (with the value when it takes one); true when found.
        internal static bool SendMessage(MonoBehaviour mb, string methodName, object value)
        {
            MethodInfo m = FindMessage(mb.GetType(), methodName, 1);
            // A value the one-parameter form can't take goes to the parameterless form of that name.
            if (m != null && value != null && !Accepts(m.GetParameters()[0].ParameterType, value)) m = null;
            m = m ?? FindMessage(mb.GetType(), methodName, 0);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            Call(() => m.Invoke(mb, args));
            return true;
        }

        static bool Accepts(Type parameter, object value)
        {
            return parameter.IsInstanceOfType(value) || (parameter.IsPrimitive && parameter != typeof(bool) && value.GetType().IsPrimitive && !(value is bool));
        }

        static void Call(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // The instance method of that name and parameter count on the class or its bases, private ones included.
        internal static MethodInfo FindMessage(Type type, string name, int parameterCount)
        {
            Dictionary<string, MethodInfo>[] byCount;
            if (!s_Messages.TryGetValue(type, out byCount)) s_Messages[type] = byCount = new[] { new Dictionary<string, MethodInfo>(), new Dictionary<string, MethodInfo>() };
            Dictionary<string, MethodInfo> messages = byCount[parameterCount];
            MethodInfo found;
            if (messages.TryGetValue(name, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition) { found = m; break; }
            messages[name] = found;
            return found;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine(owner, routine, methodName);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            if (c.m_Done) return;
            bool more = false;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); }
            if (!more || c.m_Done)
            {
                c.m_Done = true;
                s_Coroutines.Remove(c);
                foreach (Coroutine waiter in s_Coroutines.ToArray())
                    if (waiter.m_Wait == c && !waiter.m_Done) Advance(waiter);
                return;
            }
            object wait = c.m_Routine.Current;
            c.m_ResumeFrame = Time.frameCount + 1;
            if (wait is WaitForSeconds) c.m_ResumeTime = Time.time + ((WaitForSeconds)wait).m_Seconds;
            else if (wait is IEnumerator && !(wait is CustomYieldInstruction))
                wait = StartCoroutine(c.m_Owner, (IEnumerator)wait, null);
            c.m_Wait = wait;
        }

        static bool IsReadyInUpdate(Coroutine c)
        {
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame) return false;
            if (w is WaitForSeconds) return Time.frameCount >= c.m_ResumeFrame && Time.time >= c.m_ResumeTime;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            return Time.frameCount >= c.m_ResumeFrame;
        }

        static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { c.m_Done = true; s_Coroutines.Remove(c); continue; }
                if (ready(c)) Advance(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.m_Owner == owner && match(c))
                {
                    c.m_Done = true;
                    s_Coroutines.Remove(c);
                }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => e.Owner == owner && (method == null || e.Method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Time > Time.time || !s_Invokes.Remove(e) || e.Owner.m_Destroyed) continue;
                SendMessage(e.Owner, e.Method, null);
            }
        }
    }
}
