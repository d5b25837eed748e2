namespace BELVITOR
{
	using System.Collections;
	using System.Collections.Generic;

    /// <summary>
    /// A finite state machine class.
    /// </summary>
	public class FSM
	{
        /// <summary>
        /// The FSM's name.
        /// </summary>
		private string m_name;

        /// <summary>
        /// The FSM's state map.
        /// </summary>
        private Dictionary<string, FSMState> m_stateMap;

        /// <summary>
        /// Null until Initialize, so TriggerEvent or TimedEventTrigger before that throws.
        /// </summary>
        private FSMState m_currentState;
        private FSMState m_previousState;

		/// <summary>
		/// Create a new FSM instance.
		/// </summary>
		/// <param name="p_name">The name the FSM should have.</param>
		public FSM(string p_name)
		{
			Utils.LogInfo("FSM created with id: " + p_name);
            m_name = p_name;
            m_stateMap = new Dictionary<string, FSMState>();
		}
		
		/// <summary>
		/// A custom deconstructor.
		/// </summary>
		~FSM()
		{
			m_name = null;
		}

		/// <summary>
		/// A state transition function.
		/// </summary>
		/// <param name="p_state">The state to switch to.</param>
		private void ChangeState(FSMState p_state)
		{
			// Order matters: the old state exits before the new one enters, and the previous state
			// is kept.
			Utils.LogInfo("FSM changing state from " + m_currentState.GetName() + " to " + p_state.GetName());
            m_previousState = m_currentState;
			m_currentState.OnExit();
			m_currentState = p_state;
            m_currentState.OnEnter();
		}

        /// <summary>
        /// Add state
        /// </summary>
        public FSMState AddState(string p_name)
        {
            FSMState state = new FSMState(p_name);
            // Adding a name again replaces the earlier state in the map; transitions built against
            // the old one still point at it.
            m_stateMap[p_name] = state;
            return state;
        }

        /// <summary>
        /// Get the current state.
        /// </summary>
        public FSMState GetCurrentState()
        {
            return m_currentState;
        }

        /// <summary>
        /// Get the previous state.
        /// </summary>
        public FSMState GetPreviousState()
        {
            return m_previousState;
        }

        /// <summary>
        /// Trigger an event.
        /// </summary>
        /// <param name="p_eventName">The name of the event that has occured.</param>
        public void TriggerEvent(string p_eventName, object p_params = null)
        {
            // Unknown events leave the state as it is and only log a warning; p_params is never
            // passed on.
            FSMState newState = m_currentState.GetStateForEventOrDefault(p_eventName);

            // Only transition if we know about this event
            if (newState != null)
            {
                ChangeState(newState);
            }
            else
            {
                Utils.LogWarning("State transition from " + m_currentState.GetName() + " with event " + p_eventName + " unmapped.");
            }
        }

        /// <summary>
        /// Must be run as a coroutine by a MonoBehaviour; this class cannot start it.
        /// </summary>
        public IEnumerator TimedEventTrigger(string p_eventName, object p_params = null, float p_duration = 0)
        {
            yield return new UnityEngine.WaitForSeconds(p_duration);

            TriggerEvent(p_eventName, p_params);
        }

        /// <summary>
        /// Initialize the FSM.
        /// </summary>
        /// <param name="p_stateId">The initial state ID</param>
        public void Initialize(string p_stateId)
        {
            // Throws KeyNotFoundException if the id was never added; enters the state without any
            // exit call.
            m_currentState = m_stateMap[p_stateId];
            m_currentState.OnEnter();
        }

        /// <summary>
        /// Update the current state.
        /// </summary>
        public void Update()
        {
            // Safe to call before Initialize; it does nothing then.
            if (m_currentState != null)
            {
                m_currentState.OnUpdate();
            }
        }
	}

    /// <summary>
    /// An action to be run based on a state transition.
    /// </summary>
    public class FSMAction
    {
        /// <summary>
        /// On enter action
        /// </summary>
        private System.Action m_onEnter;

        /// <summary>
        /// On update action
        /// </summary>
        private System.Action m_onUpdate;

        /// <summary>
        /// On exit action
        /// </summary>
        private System.Action m_onExit;

        public FSMAction(System.Action p_onEnter = null, System.Action p_onUpdate = null, System.Action p_onExit = null)
        {
            m_onEnter = p_onEnter;
            m_onUpdate = p_onUpdate;
            m_onExit = p_onExit;
        }

        /// <summary>
        /// Creates a new FSM action.
        /// </summary>
        public static FSMAction Create(System.Action p_onEnter = null, System.Action p_onUpdate = null, System.Action p_onExit = null)
        {
            return new FSMAction(p_onEnter, p_onUpdate, p_onExit);
        }

        /// <summary>
        /// Run the on enter action.
        /// </summary>
        public void OnEnter()
        {
            if (m_onEnter != null)
                m_onEnter();
        }

        /// <summary>
        /// Run the on update action.
        /// </summary>
        public void OnUpdate()
        {
            if (m_onUpdate != null)
                m_onUpdate();
        }

        /// <summary>
        /// Run the on exit action.
        /// </summary>
        public void OnExit()
        {
            if (m_onExit != null)
                m_onExit();
        }
    }

    /// <summary>
    /// A class representing a state in a finite state machine.
    /// </summary>
    public class FSMState
    {
        /// <summary>
        /// The state name.
        /// </summary>
        private string m_name;

        /// <summary>
        /// A map of events to transitions.
        /// </summary>
        private Dictionary<string, FSMState> m_transitionMap;

        /// <summary>
        /// A collection of actions to be run on enter.
        /// </summary>
        private List<FSMAction> m_actionList;

        /// <summary>
        /// Create a new FSM state.
        /// </summary>
        /// <param name="p_name">The name the FSM state should have.</param>
        public FSMState(string p_name)
		{
            m_name = p_name;
            m_transitionMap = new Dictionary<string, FSMState>();
            m_actionList = new List<FSMAction>();
		}
		
		/// <summary>
		/// A custom deconstructor.
		/// </summary>
		~FSMState()
		{
			m_name = null;
		}
		
		/// <summary>
		/// Gets the state name.
		/// </summary>
		/// <returns>The state name.</returns>
		public string GetName()
		{
			return m_name;
		}

        /// <summary>
        /// Add an action to this state.
        /// </summary>
        public void AddAction(FSMAction p_action)
        {
            m_actionList.Add(p_action);
        }

        /// <summary>
        /// Add a possible transition from this state.
        /// </summary>
        /// <param name="p_eventId">The event that causes this transition.</param>
        /// <param name="p_nextState">The next state being tranisitioned to.</param>
        public void AddTransition(string p_eventId, FSMState p_nextState)
        {
            // One target per event; adding the same event again overwrites it.
            m_transitionMap[p_eventId] = p_nextState;
        }

        /// <summary>
        /// Get the next state based on an event id. Returns null if not found.
        /// </summary>
        /// <param name="p_eventId">The event being mapped for.</param>
        /// <returns>The transition based off of this event.</returns>
        public FSMState GetStateForEventOrDefault(string p_eventId)
        {
            FSMState nextState = null;

            if (m_transitionMap.TryGetValue(p_eventId, out nextState))
            {
                Utils.Log("Event " + p_eventId + " has been fired. Transitioning to " + nextState.GetName() + ".");
            }
			else
			{
				Utils.Log("Event " + p_eventId + " has been fired. No transition found.");
			}
			
			return nextState;
        }

        /// <summary>
        /// Run all enter actions.
        /// </summary>
        public void OnEnter()
        {
            // Actions run in the order they were added.
            m_actionList.ForEach((FSMAction p_action) => { p_action.OnEnter(); });
        }

        /// <summary>
        /// Run all update actions.
        /// </summary>
        public void OnUpdate()
        {
            m_actionList.ForEach((FSMAction p_action) => { p_action.OnUpdate(); });
        }

        /// <summary>
        /// Run all exit actions.
        /// </summary>
        public void OnExit()
        {
            m_actionList.ForEach((FSMAction p_action) => { p_action.OnExit(); });
        }
    }
}
