/*
 * Base class for state machine transitions, with weighted target states and a leaving delay.
 * TryTrigger is called each update. Until it has fired, it asks the subclass's Triggers. When that
 * returns true, it tells the FSM the current state will be left after its own leaving time plus
 * the state's, and then counts that delay down on later calls. When the delay runs out, it sets
 * NextState and returns true. Only CleanAfterTrigger clears the fired flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public abstract class YFSMTransition
    {
        public YFSMTransition(string name, YFSM.States toState, YFSM fsm) : this(name, fsm)
        {
            AddToState(toState);
        }
        
        public YFSMTransition(string name, YFSM fsm)
        {
            Name = name;
            m_ProbabilitySum = 0.0f;
            m_FSM = fsm;
            m_ToStates = new List<Tuple<float, YFSM.States>>();
            CleanAfterTrigger();
        }

        public YFSM.States NextState { get; private set; }

        public string Name { get; private set; }

        public void CleanAfterTrigger()
        {
            m_LeavingTime = 0.0f;
            m_TransitionTriggered = false;
            m_Payload = null;
        }

        public TransitionPayload Payload
        {
            get { return m_Payload; }
            set { m_Payload = value; }
        }

        public float LeavingTime
        {
            set
            {
                m_LeavingTime = value;
            }
        }

        /// <summary>
        /// Weights are summed rather than normalized, so weights of 1 and 3 give target chances of
        /// 1/4 and 3/4.
        /// </summary>
        public void AddToState(YFSM.States toState, float probability = 1.0f)
        {
            m_ProbabilitySum += probability;
            m_ToStates.Add(new Tuple<float, YFSM.States>(probability, toState));
        }

        public bool TryTrigger(float deltaTime)
        {
            // With no target states, the method logs and returns false on every call and never
            // consults Triggers.
            if (m_ToStates.Count == 0)
            {
                Debug.Log("No transition states defined");
                return false;
            }

            if (m_TransitionTriggered)
            {
                m_TimeToLeaveState -= deltaTime;
            }
            else
            {
                if (Triggers(deltaTime))
                {
                    m_TransitionTriggered = true;
                    // For example, a transition leaving time of 0.5 plus a state leaving time of
                    // 1.0 gives a 1.5 second delay. With both at 0, the check below passes in the
                    // same call.
                    float leavingTime = m_LeavingTime + m_FSM.CurrentState.LeavingTime;
                    m_FSM.LeavingState(leavingTime);
                    m_TimeToLeaveState = leavingTime;
                }
            }

            // Until CleanAfterTrigger runs, each later call passes this test again, returns true
            // and rerolls NextState.
            if (m_TransitionTriggered && m_TimeToLeaveState <= 0.0f)
            {
                if (m_ToStates.Count == 1)
                {
                    NextState = m_ToStates[0].second;
                }
                else
                {
                    // Weighted pick. With weights 1 and 3 and r = 2.5, index 0 fails because 2.5 >
                    // 1, and index 1 matches because 2.5 <= 4. The last index is the default when
                    // rounding lets every test fail.
                    float r = UnityEngine.Random.Range(0.0f, m_ProbabilitySum);
                    float progressSum = 0.0f;
                    int stateIndex = m_ToStates.Count - 1;
                    for (int i = 0; i < m_ToStates.Count; ++i)
                    {
                        if (r <= progressSum + m_ToStates[i].first)
                        {
                            stateIndex = i;
                            break;
                        }
                        else
                        {
                            progressSum += m_ToStates[i].first;
                        }
                    }

                    NextState = m_ToStates[stateIndex].second;
                }

                return true;
            }

            return false;
        }

        protected abstract bool Triggers(float deltaTime);

        #region private members

        private List<Tuple<float, YFSM.States>> m_ToStates;
        private float m_ProbabilitySum;
        private float m_LeavingTime;
        private bool m_TransitionTriggered;
        private float m_TimeToLeaveState;
        private YFSM m_FSM;
        private TransitionPayload m_Payload;

        #endregion
    }
}
