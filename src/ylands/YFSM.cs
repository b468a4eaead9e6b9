/*
 * Runs animal AI as a state machine. Subclasses register state objects keyed by States and name an
 * initial state; Start enters it. Each Update polls a share of the current state's transitions,
 * switches when one fires, and then lets the current state produce movement. Orders jump directly
 * to Hunting or Eating, and every change is mirrored into the animal's AIState and reported
 * through OnStateChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands;

namespace ylands
{
	public abstract class YFSM : IYAnimalBehaviour
	{
		#region States
		public enum States
		{
			Idle,
			Aware,
			Digging,
			FuriousAttack,
			ReturnToSpawnPoint,
			Flee,
			FleeFromFire,
			Intimidate,
			Eating,
			Sleep,
			Hunting,
			HuntingAttack,
			FollowingPlayer,
			/// <summary>
			/// Used as the previous state in the first OnStateChanged call, made from Start.
			/// </summary>
			Invalid
		}

		/// <summary>
		/// Orders arrive as int and are cast here: 0 is Hunt, 1 is LureToBait.
		/// </summary>
		public enum Orders
		{
			Hunt,
			LureToBait,
		}
		#endregion

		public Action<States, States> OnStateChanged;

		States m_InitState;
		protected YFSMState _currentState;

		Dictionary<States, YFSMState> m_AllStates;

		Vector3 m_moveDirection;
		float m_moveSpeed;

		protected Animal _animal;

		/// <summary>
		/// Index into the current state's transition list. It is kept across frames and state
		/// changes, so polling rotates through the list.
		/// </summary>
		int m_transitionId;

		#region Ctor & Get/Set
		public YFSM(Animal animal)
		{
			m_AllStates = new Dictionary<States, YFSMState>();
			_animal = animal;

			m_transitionId = 0;
		}

		public YFSMState CurrentState
		{
			get { return _currentState; }
		}

		public States CurrentStateID
		{
			get { return _currentState.Name; }
		}

		public States InitState
		{
			set
			{
				m_InitState = value;
			}
		}

		public Vector3 MoveDirection
		{
			get { return m_moveDirection; }
		}

		public float MoveSpeed
		{
			get { return m_moveSpeed; }
		}

		public bool CanJump
		{
			get
			{
				return _currentState.CanJumpForUnstucking();
			}
		}

		#endregion

		public string GetCurrentStateName()
		{
			return CurrentStateID.ToString();
		}

		public void AddState(YFSMState state)
		{
			m_AllStates[state.Name] = state;
		}

		#region Transition

		/// <summary>
		/// Requires InitState to name a registered state and OnStateChanged to have a handler.
		/// CurrentStateID and CanJump depend on this having run.
		/// </summary>
		public void Start()
		{
			_currentState = m_AllStates[m_InitState];
			_currentState.OnEnterState(null);
			OnStateChanged(States.Invalid, _currentState.Name);
		}

		public void LeavingState(float timeToLeaveCurrentState)
		{
			_currentState.OnSoonLeaveState(timeToLeaveCurrentState);
		}

		/// <summary>
		/// Switching to the current state does nothing: no leave, enter or notification. Otherwise
		/// AIState is updated first, the old state is left, the new one is entered with the
		/// payload, and listeners get the old and new names.
		/// </summary>
		void TransitToNextState(States newStateName, TransitionPayload payload)
		{
			YFSMState nextState = m_AllStates[newStateName];
			if (nextState != _currentState)
			{
				_animal.AIState = nextState.Name;
				var oldState = _currentState;
				_currentState.OnLeaveState();
				_currentState = nextState;
				nextState.OnEnterState(payload);

				OnStateChanged(oldState.Name, nextState.Name);
			}
		}
		#endregion

		public void OnOrderReceived(int orderID, Entity orderSender, TransitionPayload payload)
		{
			switch ((Orders)orderID)
			{
				case Orders.Hunt:
					TransitToNextState(States.Hunting, payload);
					break;
				case Orders.LureToBait:
					TransitToNextState(States.Eating, payload);
					break;
				// Unknown order IDs return without a state change and without recording the last
				// transition.
				default:
					return;
			}
			_animal.AILastTriggeredTransition = "Order " + ((Orders)orderID).ToString();
		}

		public void OnGameObjectEnableChanged(bool enable)
		{
			_currentState.OnGameObjectEnableChanged(enable);
		}

		public void Update(bool updatedHistoryPosition)
		{
            var transitions = _currentState.Transitions;
			YFSMTransition transition;

            int numTransitionToCheck = 0;
            // The animal's AI level of detail sets this frame's budget. LOD_0 checks all
            // transitions and LOD_1 one. LOD_2 checks one only when the position history was
            // updated, and other levels check none.
            switch (_animal.AILod)
            {
                case Animal.AILOD.LOD_0:
                    {
                        numTransitionToCheck = transitions.Count;
                        break;
                    }
                case Animal.AILOD.LOD_1:
                    {
                        numTransitionToCheck = 1;
                        break;
                    }
                case Animal.AILOD.LOD_2:
                    {
                        if (updatedHistoryPosition)
                            numTransitionToCheck = 1;
                        else
                            numTransitionToCheck = 0;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            for(int i = 0; i < numTransitionToCheck; ++i)
			{
				// Incrementing before reading rotates the starting point, so no transition has
				// fixed priority. For example, with 4 transitions and id 3, the next check reads
				// index 0.
				m_transitionId = (m_transitionId + 1) % transitions.Count;
				transition = transitions[m_transitionId];
				if (transition.TryTrigger(Time.deltaTime))
				{
					_animal.AILastTriggeredTransition = transition.Name;
					TransitToNextState(transition.NextState, transition.Payload);
					transition.CleanAfterTrigger();
					// Only the first transition that triggers is taken this frame.
					break;
				}
			}

			// Direction is reset every frame and filled in by the state, then normalized; Unity's
			// Normalize leaves a zero vector at zero.
			m_moveDirection.Set(0, 0, 0);
			_currentState.Update(Time.deltaTime, ref m_moveDirection, ref m_moveSpeed);
			m_moveDirection.Normalize();
		}
	}
}
