/*
 * Collects actions and runs them in Unity's LateUpdate, then returns each one to the pool it came
 * from. Action types derive from ActionBase, which keeps a pool for each concrete type. Create
 * takes an instance from that pool and records the pool on it, and Submit queues the instance on
 * the singleton executor. Each frame the queued batch runs in order, is released in reverse order,
 * and is cleared.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;

namespace ylands
{
    public class ForcedUnityExecutor : CSystemComponentBase<ForcedUnityExecutor>
    {
        TransitionList<Action> _pending = new TransitionList<Action>();

        public void AddAction(Action action)
        {
            _pending.AddUnsafe(action);
        }

        void LateUpdate()
        {
            // No queued work this frame, so nothing runs and nothing is released.
            if (_pending.Process() == false)
                return;

            var actions = _pending.List;
            for (int i = 0; i < actions.Count; ++i)
                actions[i].Execute();
            // Runs only after every action has executed, so an action is never back in its pool
            // while the batch is still running.
            for (int i = actions.Count - 1; i >= 0; --i)
                actions[i]._sourcePool.Release(actions[i]);

            actions.Clear();
        }

        public abstract class Action
        {
            /// <summary>
            /// Set by Create; LateUpdate uses it to return the action, so an action built without
            /// Create has no pool to go back to.
            /// </summary>
            public ThreadSafeObjectPool<Action> _sourcePool;
            public abstract void Execute();
        }
        public abstract class ActionBase<T> : Action where T : ActionBase<T>, new()
        {
            /// <summary>
            /// One pool exists for each concrete T, because static fields of a generic type are
            /// separate for each type argument.
            /// </summary>
            private static ThreadSafeObjectPool<Action> _pool = new ThreadSafeObjectPool<Action>(() => (Action)new T(), 5);

            protected static T Create()
            {
                var ret = (T)_pool.Acquire();
                ret._sourcePool = _pool;
                return ret;
            }
            public void Submit()
            {
                CSingleton<ForcedUnityExecutor>.Instance.AddAction(this);
            }
        }
    }
}
