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
        void AddCallback(string path, PropertyCallbackSimple callback);
    }

    public abstract class NetworkState : NetworkObj, IState
    {
        readonly Dictionary<string, List<PropertyCallbackSimple>> m_Callbacks = new Dictionary<string, List<PropertyCallbackSimple>>();

        protected NetworkState(NetworkState_Meta meta) : base(meta)
        {
            InitRoot();
        }

        public Animator Animator { get; private set; }

        public void SetAnimator(Animator animator) { Animator = animator; }

        public void SetTransforms(NetworkTransform transform, Transform simulate) { transform.Simulate = simulate; }

        public void AddCallback(string path, PropertyCallbackSimple callback)
        {
            List<PropertyCallbackSimple> list;
            if (!m_Callbacks.TryGetValue(path, out list))
                m_Callbacks[path] = list = new List<PropertyCallbackSimple>();
            list.Add(callback);
        }

        /// <summary>Runs the callbacks of a changed property, as the middleware does after a change.</summary>
        internal override void OnPropertyChanged(int property)
        {
            List<PropertyCallbackSimple> list;
            string path = Meta.Properties[property].Path;
            if (path == null || !m_Callbacks.TryGetValue(path, out list))
                return;
            foreach (PropertyCallbackSimple callback in list.ToArray())
                callback();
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
