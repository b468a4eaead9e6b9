// Stand-in for the engine (UnityEngine.Events.UnityEvent): keeps its listeners and invokes them in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [System.Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        // The calls a prefab sets ("@Path:Method"): a component and its method, copied with the object as the engine copies them.
        readonly List<Object> persistentTargets = new List<Object>();
        readonly List<string> persistentMethods = new List<string>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        internal void AddPersistentCall(Object target, string method) { persistentTargets.Add(target); persistentMethods.Add(method); }

        public void Invoke()
        {
            for (int i = 0; i < persistentTargets.Count; i++)
            {
                var method = persistentTargets[i].GetType().GetMethod(persistentMethods[i]);
                method.Invoke(persistentTargets[i], System.Array.ConvertAll(method.GetParameters(), p => p.DefaultValue));
            }
            foreach (var call in listeners.ToArray())
                call();
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray())
                call(arg0);
        }
    }
}
