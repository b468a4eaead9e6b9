// Stand-in for Bolt.IState and Bolt.NetworkState: the replicated state of an entity, with its
// property callbacks, animator and transforms.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bolt
{
    public interface IState : IDisposable
    {
        Animator Animator { get; }
        void SetAnimator(Animator animator);
        void SetTransforms(NetworkTransform transform, Transform simulate);
        void SetTransforms(NetworkTransform transform, Transform simulate, Transform render);
        void AddCallback(string path, PropertyCallback callback);
        void AddCallback(string path, PropertyCallbackSimple callback);
        void RemoveCallback(string path, PropertyCallback callback);
        void RemoveCallback(string path, PropertyCallbackSimple callback);
    }

    public abstract class NetworkState : NetworkObj, IState
    {
        readonly Dictionary<string, List<Delegate>> m_Callbacks = new Dictionary<string, List<Delegate>>();
        internal BoltEntity EntityObject;

        protected NetworkState(NetworkState_Meta meta) : base(meta)
        {
            InitRoot();
        }

        public Animator Animator { get; private set; }

        public void SetAnimator(Animator animator) { Animator = animator; }

        public void SetTransforms(NetworkTransform transform, Transform simulate) { SetTransforms(transform, simulate, null); }

        public void SetTransforms(NetworkTransform transform, Transform simulate, Transform render)
        {
            transform.SetTransforms(simulate, render);
        }

        public void AddCallback(string path, PropertyCallback callback) { Add(path, callback); }
        public void AddCallback(string path, PropertyCallbackSimple callback) { Add(path, callback); }
        public void RemoveCallback(string path, PropertyCallback callback) { Remove(path, callback); }
        public void RemoveCallback(string path, PropertyCallbackSimple callback) { Remove(path, callback); }

        void Add(string path, Delegate callback)
        {
            List<Delegate> list;
            if (!m_Callbacks.TryGetValue(path, out list))
                m_Callbacks[path] = list = new List<Delegate>();
            list.Add(callback);
        }

        void Remove(string path, Delegate callback)
        {
            List<Delegate> list;
            if (m_Callbacks.TryGetValue(path, out list))
                list.Remove(callback);
        }

        /// <summary>Runs the callbacks of a changed property, as the middleware does after a change.</summary>
        internal override void OnPropertyChanged(int property)
        {
            List<Delegate> list;
            string path = Meta.Properties[property].Path;
            if (path == null || !m_Callbacks.TryGetValue(path, out list))
                return;
            foreach (Delegate callback in list.ToArray())
            {
                PropertyCallbackSimple simple = callback as PropertyCallbackSimple;
                if (simple != null)
                    simple();
                else
                    ((PropertyCallback)callback)(this, path, default(ArrayIndices));
            }
        }

        /// <summary>
        /// On the owner, properties bound to animator parameters take the animator's values, as
        /// the middleware reads them each frame.
        /// </summary>
        internal void PullMecanim()
        {
            if (Animator == null)
                return;
            for (int i = 0; i < Meta.CountProperties; i++)
            {
                NetworkProperty p = Meta.Properties[i].Property;
                if (p.MecanimMode == MecanimMode.Disabled || p.MecanimDirection != MecanimDirection.UsingAnimatorMethods)
                    continue;
                if (p.PullMecanim(Animator, ref Storage.Values[p.OffsetStorage]))
                    Storage.PropertyChanged(i);
            }
        }

        /// <summary>On a replica, the received values of animator-bound properties go to the animator.</summary>
        internal void PushMecanim()
        {
            if (Animator == null)
                return;
            for (int i = 0; i < Meta.CountProperties; i++)
            {
                NetworkProperty p = Meta.Properties[i].Property;
                if (p.MecanimMode != MecanimMode.Disabled)
                    p.PushMecanim(Animator, ref Storage.Values[p.OffsetStorage]);
            }
        }

        public void Dispose() { }
    }
}
