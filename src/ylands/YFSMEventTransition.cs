/*
 * A transition driven by outside events. The owner calls OnIntAndFauna or OnVector3AndEntity,
 * which runs the stored delegate and remembers its answer. The next Triggers call returns that
 * answer once and then clears it.
 */
using UnityEngine;

namespace ylands
{
    internal class YFSMEventTransition : YFSMTransition
    {
        public delegate bool Vector3AndEntityDelegate(Vector3 pos, Entity fauna);
        public delegate bool IntAndFaunaDelegate(int number, Entity fauna);
        private bool m_TriggersNextFrame;
        private IntAndFaunaDelegate m_IntAndFaunaDelegate;
        private Vector3AndEntityDelegate m_Vector3AndEntityDelegate;

        /// <summary>
        /// Each constructor stores only one of the two delegates. Call only the handler whose
        /// delegate type matches the constructor that was used, because the other delegate field
        /// stays null.
        /// </summary>
        public YFSMEventTransition(string name, Vector3AndEntityDelegate condition, YFSM.States toState, YFSM fsm)
            : base(name, toState, fsm)
        {
            m_Vector3AndEntityDelegate = condition;
        }

        public YFSMEventTransition(string name, Vector3AndEntityDelegate condition, YFSM fsm)
           : base(name, fsm)
        {
            m_Vector3AndEntityDelegate = condition;
        }

        public YFSMEventTransition(string name, IntAndFaunaDelegate condition, YFSM.States toState, YFSM fsm)
            : base(name, toState, fsm)
        {
            m_IntAndFaunaDelegate = condition;
        }

        public YFSMEventTransition(string name, IntAndFaunaDelegate condition, YFSM fsm)
            : base(name, fsm)
        {
            m_IntAndFaunaDelegate = condition;
        }

        public void OnIntAndFauna(int number, Entity fauna)
        {
            // A later event overwrites an answer that has not been read yet, so a true can be
            // replaced by false before the next Triggers call.
            m_TriggersNextFrame = m_IntAndFaunaDelegate(number, fauna);
        }
        public void OnVector3AndEntity(Vector3 pos, Entity entity)
        {
            m_TriggersNextFrame = m_Vector3AndEntityDelegate(pos, entity);
        }

        protected override bool Triggers(float deltaTime)
        {
            var ret = m_TriggersNextFrame;
            // Clearing the flag means one event can fire the transition at most once.
            m_TriggersNextFrame = false;
            return ret;
        }
      
    }
}
