// Stand-in for the engine (UnityEngine.Events.UnityEvent): keeps its listeners and the calls a prefab sets, and invokes them in order.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    [System.Serializable]
    public abstract class UnityEventBase
    {
        // The calls a prefab sets ("@Path:Method(ARG)"): a component's method and its argument, copied with the object as
        // the engine copies them (an object argument into the clone); with no argument the event's value or the defaults.
        [System.Serializable]
        class PersistentCall
        {
            public Object target;
            public ResolvedMethod method;
            public object argument;
            public bool passValue;
        }
        // Not serializable: a clone's calls share it.
        class ResolvedMethod { public MethodInfo info; }

        readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public abstract void RemoveAllListeners();

        internal void AddPersistentCall(Object target, MethodInfo method, object argument, bool passValue)
        {
            persistentCalls.Add(new PersistentCall { target = target, method = new ResolvedMethod { info = method }, argument = argument, passValue = passValue });
        }

        protected void InvokePersistentCalls(object value)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                MethodInfo method = call.method.info;
                method.Invoke(call.target, call.argument != null ? new[] { call.argument } : call.passValue ? new[] { value }
                    : System.Array.ConvertAll(method.GetParameters(), p => p.DefaultValue));
            }
        }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            InvokePersistentCalls(null);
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
            InvokePersistentCalls(arg0);
            foreach (var call in listeners.ToArray())
                call(arg0);
        }
    }
}
