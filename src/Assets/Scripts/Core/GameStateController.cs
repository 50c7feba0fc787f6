/*
 * Drives the game's state machine from one scene object. It creates states and transitions from a
 * GameStateControllerDef, runs each change as a chain of event-driven steps, and keeps a stack of
 * suspended states for push and pop. A change starts in ChangeStateInternal, then moves on only as
 * events reach OnStateMachineEvent: transition loaded, state initialized, state loaded or prepared
 * to resume, then transition complete. newState, newTransition, currentTransition and
 * currentStateChangeType carry the change between these steps, and isTransitioning blocks any new
 * change until it ends. Other code reaches the controller through the static Instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public class GameStateController : MonoBehaviour
	{
		/// <summary>
		/// Kind of change in progress. It decides whether the new state is initialized and loaded
		/// or, when popped, prepared to resume, and whether the old state is exited or suspended
		/// and stacked.
		/// </summary>
		protected enum StateChangeTypes
		{
			Change,
			Push,
			Pop
		};

		/// <summary>
		/// OnStateMachineEvent maps every one of these except TRANSITION_INITIALIZED_EVENT to a
		/// step of the change.
		/// </summary>
		public const string TRANSITION_INITIALIZED_EVENT = "transition_initialized";
		public const string TRANSITION_LOADED_EVENT = "transition_loaded";
		public const string TRANSITION_COMPLETE_EVENT = "transition_complete";
		public const string STATE_INITIALIZED_EVENT = "state_initialized";
		public const string STATE_LOADED_EVENT = "state_loaded";
		public const string STATE_PREPARED_TO_RESUME_EVENT = "state_prepared_to_resume";
		public const string STATE_COMPLETE_EVENT = "state_complete";
		
		protected static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<GameStateController>();
		
		/// <summary>
		/// Set in Begin, so Instance returns the last controller that ran Begin.
		/// </summary>
		protected static GameStateController instance;

		/// <summary>
		/// newState and newTransition hold what is being brought in, while currentState stays null
		/// from the start of a change until the new state is entered or resumed.
		/// </summary>
		protected BaseGameState newState;
		protected BaseGameState currentState;
		protected BaseGameState lastState;
		protected BaseGameStateTransition newTransition;
		protected BaseGameStateTransition currentTransition;

		protected string lastStateName = string.Empty;

		/// <summary>
		/// Set in ChangeStateInternal and cleared once the new state is entered or resumed;
		/// CanChangeState refuses every change while it is set.
		/// </summary>
		protected bool isTransitioning;

		protected PropertyContainer lastStateData;

		private bool initialized;
		/// <summary>
		/// States suspended by Push, with the most recent on top; Pop resumes the top one with the
		/// definition and data it was created with.
		/// </summary>
		private Stack<BaseGameState> stateStack = new Stack<BaseGameState>();

		private StateChangeTypes currentStateChangeType;

		[SerializeField]
		private GameStateControllerDef gameStateControllerDefinition;

		/// <summary>
		/// Unity calls Awake when the object loads, so the default state starts without any other
		/// caller.
		/// </summary>
		private void Awake()
		{
			Begin();
		}

		protected virtual void Begin()
		{
			
			// The definition checks itself after deserialization and reports the result through
			// IsValid.
			if (gameStateControllerDefinition == null || !gameStateControllerDefinition.IsValid)
			{
				logger.Error("The game state definition is invalid.");
				Application.Quit();
			}
			
			logger.Info("Initialized");

			instance = this;
			initialized = true;

			// There is no current state yet, so no transition is created and the chain goes
			// straight to OnTransitionLoaded.
			ChangeState(gameStateControllerDefinition.DefaultState, null, false);
		}

		public virtual void ChangeState(string stateName, PropertyContainer stateData = null, bool clearStack = false)
		{
			LogDebug("Changing game state to {0}; state data: {1}; clear stack? {2}", stateName, (stateData == null) ? "null" : stateData.ToString(), clearStack);
			ChangeStateInternal(stateName, stateData, clearStack, StateChangeTypes.Change);

		}

		protected void ChangeStateInternal(string stateName, PropertyContainer stateData, bool clearStack, StateChangeTypes type)
		{
			if (!ValidateInitialized())
			{
				return;
			}

			if (!CanChangeState())
			{
				return;
			}

			// Clearing happens before the new state is built, so a Change with clearStack drops
			// every suspended state.
			if (clearStack)
			{
				Clear();
			}

			// A null argument becomes an empty container so that ValidateStateData can add
			// defaults to it.
			if (stateData == null)
			{
				stateData = new PropertyContainer();
			}

			GameStateDef newStateDef = null;
			BaseGameState newState = null;

			currentStateChangeType = type;

			switch (currentStateChangeType)
			{
				// Change and Push look up the definition by name, validate and fill the data, and
				// create a fresh instance of the state class.
				case StateChangeTypes.Change:
				case StateChangeTypes.Push:
					newStateDef = gameStateControllerDefinition.GetGameStateDef(stateName);
					if (!ValidateStateData(newStateDef, stateData))
					{
						logger.Error("GameStateController - State Data is invalid");
						return;
					}

					newState = gameStateControllerDefinition.InstantiateState(newStateDef.StateClassName);
					if (newState == null)
					{
						logger.Error("GameStateController - Can not instantiate state: " + stateName);
						return;
					}
					break;

				// Pop reuses the suspended instance with its original definition and data;
				// PopState has already checked that the stack is not empty.
				case StateChangeTypes.Pop:
					newState = stateStack.Pop();
					newStateDef = newState.StateDef;
					stateData = newState.StateData;
					break;
			}

			PropertyContainer lastStateData = null;

			// A transition is needed only when leaving a state. The current definition must list
			// one toward the new state's name, otherwise the change is abandoned and the current
			// state stays active.
			if (currentState != null)
			{
				GameStateDef currentStateDef = currentState.StateDef;

				GameStateTransitionDef transitionDef = currentStateDef.GetTransition(newStateDef.Name);
				if (transitionDef == null)
				{
					logger.Error("GameStateController - There is no transition from " + currentStateDef.Name + " to " + newStateDef.Name);
					return;
				}

				BaseGameStateTransition newTransition = gameStateControllerDefinition.InstantiateTransition(transitionDef.ClassName);
				if (newTransition == null)
				{
					logger.Error("GameStateController - Transition can not be instantiated: " + transitionDef.ClassName);
					return;
				}


				// The outgoing state's data becomes the new state's last-state data, and its name
				// is what LastStateName reports.
				lastStateData = currentState.StateData;
				lastStateName = currentState.StateDef.Name;

				this.newTransition = newTransition;
				this.newTransition.SetData(this, transitionDef, currentState, newState);
				if (this.newTransition != null)
				{
					this.newTransition.OnInit();
				}
			}
			else
			{
				lastStateName = string.Empty;
			}

			// From here the old state lives only in lastState; UnloadLastState exits or suspends
			// it later, after the new state has initialized.
			this.lastState = currentState;
			this.currentState = null;

			this.newState = newState;
			this.newState.SetData(this, newStateDef, stateData, lastStateData);

			isTransitioning = true;

			// This reads the field set above. Without a transition the chain continues
			// synchronously.
			if (newTransition != null)
			{
				LogDebug("Started transition load: {0}", newTransition);
				newTransition.OnLoad();
			}
			else
			{
				OnTransitionLoaded();
			}
		}

		/// <summary>
		/// Works like ChangeState, except that the outgoing state is suspended and stacked instead
		/// of exited; stateData may be null.
		/// </summary>
		public void PushState(string stateName, PropertyContainer stateData)
		{
			LogDebug("Pushing game state {0}; state data: {1}", stateName, (stateData == null) ? "null" : stateData.ToString());
			if (!ValidateInitialized())
			{
				return;
			}

			if (!CanChangeState())
			{
				return;
			}
			ChangeStateInternal(stateName, stateData, false, StateChangeTypes.Push);
		}

		/// <summary>
		/// Resumes the most recently pushed state. The type is Pop, so the current state is exited,
		/// not stacked.
		/// </summary>
		public void PopState()
		{
			LogDebug("Popping game state: {0}", currentState);
			if (!ValidateInitialized())
			{
				return;
			}

			if (!CanChangeState())
			{
				return;
			}

			if (stateStack.Count == 0)
			{
				logger.Error("There is no state to pop.");
				return;
			}

			ChangeStateInternal(null, null, false, StateChangeTypes.Pop);
		}		

		/// <summary>
		/// Returns null when the stack is empty, without removing anything.
		/// </summary>
		public BaseGameState PeekState()
		{
			if (stateStack.Count == 0)
			{
				return null;
			}
			return stateStack.Peek();
		}

		public void SuspendState()
		{
			LogDebug("Suspending game state: {0}", currentState);
			// Acts only when the suspended flag differs, so repeated calls are ignored; during a
			// change currentState is null and nothing happens.
			if (currentState != null && !currentState.IsSuspended)
			{
				currentState.OnSuspend();
			}
		}

		public void ResumeState()
		{
			LogDebug("Resuming game state: {0}", currentState);
			if (currentState != null && currentState.IsSuspended)
			{
				currentState.OnResume();
			}
		}

		public virtual bool HandleBackButton()
		{
			// Returns false during a change or before any state is active.
			return (currentState != null) ? currentState.HandleBackButton() : false;
		}

		/// <summary>
		/// Ticks the running transition, then the current state, with Unity's frame time.
		/// Mid-change only the transition runs, and only once it has been entered.
		/// </summary>
		private void Update()
		{
			if (currentTransition != null)
			{
				currentTransition.OnUpdate(Time.deltaTime);
			}

			if (currentState != null)
			{
				currentState.OnUpdate(Time.deltaTime);
			}
		}

		public BaseGameState CurrentState
		{
			get { return currentState; }
		}

		public string LastStateName
		{
			get { return lastStateName; }
		}

		public bool IsRunning
		{
			// currentState is null mid-change, so this is true then only if a suspended state
			// exists.
			get { return currentState != null || PeekState() != null; }
		}

		public void Clear()
		{
			LogDebug("Clearing {0} game states", stateStack.Count);
			stateStack.Clear();
		}

		/// <summary>
		/// Delivers an event first to the controller's own step handlers, then to the active state
		/// and its container, then to the running transition and its container. The null checks
		/// repeat after each call because a call can reach this controller again and change these
		/// fields.
		/// </summary>
		public void DispatchEvent(string e, PropertyContainer data = null)
		{
			LogDebug("Dispatching game state event {0}; data: {1}", e, (data == null) ? "null" : data.ToString());
			OnStateMachineEvent(e, data);
			if (currentState != null)
			{
				currentState.OnStateMachineEvent(e, data);
				if (currentState != null && currentState.Container != null)
				{
					currentState.Container.OnStateMachineEvent(e, data);
				}
			}

			if (currentTransition != null)
			{
				currentTransition.OnStateMachineEvent(e, data);
				if (currentTransition != null && currentTransition.Container != null)
				{
					currentTransition.Container.OnStateMachineEvent(e, data);
				}
			}
		}

		public virtual void OnStateMachineEvent(string e, PropertyContainer data)
		{
			switch (e)
			{
				case TRANSITION_LOADED_EVENT:
					OnTransitionLoaded();
					break;

				case STATE_INITIALIZED_EVENT:
					OnNewStateInitialized();
					break;

				case STATE_LOADED_EVENT:
					OnNewStateLoaded();
					break;

				case STATE_PREPARED_TO_RESUME_EVENT:
					OnNewStatePreparedToResume();
					break;

				case TRANSITION_COMPLETE_EVENT:
					OnTransitionComplete();
					break;

				case STATE_COMPLETE_EVENT:
					OnStateComplete();
					break;
			}
		}

		/// <summary>
		/// New states are initialized first and report back with STATE_INITIALIZED_EVENT. A popped
		/// state is already initialized, so its next step runs directly.
		/// </summary>
		private void OnTransitionLoaded()
		{
			LogDebug("Transition loaded: {0}", newTransition);
			if (currentStateChangeType == StateChangeTypes.Change ||
				currentStateChangeType == StateChangeTypes.Push)
			{
				newState.OnInit();
			}
			else
			{
				OnNewStateInitialized();
			}
			
		}

		/// <summary>
		/// Runs after the new state has initialized, so both exist for a moment. Push suspends and
		/// stacks the old state, while Change and Pop exit it. Unused assets are unloaded and a
		/// garbage collection is forced only when a state actually left.
		/// </summary>
		private void UnloadLastState()
		{
			if (lastState != null)
			{
				LogDebug("Started state unload: {0}", lastState);
				if (currentStateChangeType == StateChangeTypes.Push)
				{
					lastState.OnSuspend();
					stateStack.Push(lastState);
				}
				else
				{
					lastState.OnExit();
				}
				lastState = null;

				Resources.UnloadUnusedAssets();
				System.GC.Collect();
			}
		}

		private void OnNewStateInitialized()
		{
			LogDebug("State initialized: {0}", newState);
			UnloadLastState();

			switch (currentStateChangeType)
			{
				case StateChangeTypes.Change:
				case StateChangeTypes.Push:
					LogDebug("Started state load: {0}", newState);
					newState.OnLoad();
					break;

				case StateChangeTypes.Pop:
					LogDebug("Started state resume preparation: {0}", newState);
					newState.OnPrepareResume();
					break;
			}
		}

		/// <summary>
		/// With a transition, the transition is entered and becomes current, and it ends the change
		/// through TRANSITION_COMPLETE_EVENT. Without one, the new state is entered here and the
		/// change ends at once.
		/// </summary>
		private void OnNewStateLoaded()
		{			
			LogDebug("State loaded: {0}", newState);
			if (newTransition != null)
			{
				newTransition.OnEnter();
				currentTransition = newTransition;
				newTransition = null;
			}
			else
			{
				currentState = newState;
				currentState.OnEnter();
				isTransitioning = false;
			}
		}

		/// <summary>
		/// Same split as OnNewStateLoaded, but the state is resumed instead of entered.
		/// </summary>
		private void OnNewStatePreparedToResume()
		{
			LogDebug("State prepared to resume; transition: {0}, state: {1}", newTransition, newState);
			if (newTransition != null)
			{
				newTransition.OnEnter();
				currentTransition = newTransition;
				newTransition = null;
			}
			else
			{
				currentState = newState;
				currentState.OnResume();
				isTransitioning = false;
			}
		}

		/// <summary>
		/// Exits and drops the transition, then makes the new state current, entering it for Change
		/// and Push or resuming it for Pop.
		/// </summary>
		private void OnTransitionComplete()
		{
			LogDebug("Transition complete; last state: {0}, transition: {1}, new state: {2}", lastState, newTransition, newState);
			if (currentTransition != null)
			{
				currentTransition.OnExit();
				currentTransition = null;
			}

			if (newState != null)
			{
				currentState = newState;
				newState = null;
				switch (currentStateChangeType)
				{
					case StateChangeTypes.Change:
					case StateChangeTypes.Push:
						currentState.OnEnter();
						break;

					case StateChangeTypes.Pop:
						currentState.OnResume();
						break;
				}
			}

			isTransitioning = false;
		}

		/// <summary>
		/// A state that reports completion is replaced by the top of the stack; with an empty stack
		/// PopState only logs an error.
		/// </summary>
		protected virtual void OnStateComplete()
		{
			LogDebug("State complete: {0}", currentState);
			PopState();
		}

		/// <summary>
		/// Checks the data against the definition's expected parameters and fills missing optional
		/// ones in place. Required keys need a non-null value of the exact type, so an Integer
		/// parameter given a boxed long fails. Missing optional keys get null for Object, or
		/// DefaultValueObject otherwise, which is itself null when the default text does not parse.
		/// A supplied optional value is type checked like a required one.
		/// </summary>
		private bool ValidateStateData(GameStateDef newStateDef, PropertyContainer stateData)
		{
			GameStateExpectedParameterDef[] expectedParameters = newStateDef.ExpectedParameters;
			int numExpectedParameters = expectedParameters.Length;

			GameStateExpectedParameterDef expectedParameter;
			object value;
			for (int i = 0; i < numExpectedParameters; i++)
			{
				expectedParameter = expectedParameters[i];
				// A null lookup result is treated as a missing key.
				value = stateData[expectedParameter.Key];

				if (expectedParameter.Required)
				{
					if (!GameStateExpectedParameterDef.ValidateType(expectedParameter.Type, value))
					{
						logger.Error("GameStateController - State Data has missing or invalid property type for key: " + expectedParameter.Key);
						return false;
					}
				}
				else if (value == null)
				{
					if (expectedParameter.Type == GameStateExpectedParameterDef.ParameterDataTypes.Object)
					{
						logger.Info("GameStateController - State Data is missing property for key: " + expectedParameter.Key + ". Cannot use defaults for type Object, using null.");
						stateData.Add(expectedParameter.Key, null);
					} 
					else 
					{
						logger.Info("GameStateController - State Data is missing property for key: " + expectedParameter.Key + ". Using default.");
						stateData.Add(expectedParameter.Key, expectedParameter.DefaultValueObject);
					}
				}
				else
				{ 
					//Optional parameter that was provided, now validate type
					if (!GameStateExpectedParameterDef.ValidateType(expectedParameter.Type, value))
					{
						logger.Error("GameStateController - State Data has missing or invalid property type for key: " + expectedParameter.Key);
						return false;
					}
				}
			}

			return true;
		}

		private bool ValidateInitialized()
		{
			if (!initialized)
			{
				logger.Error("GameStateController - GameStateController is not initialized");
			}
			return initialized;
		}

		private bool CanChangeState()
		{
			if (isTransitioning)
			{
				logger.Error("GameStateController - Cannot change state while transitioning.");
				return false;
			}
			return true;
		}

		public static GameStateController Instance
		{
			get { return instance; }
		}

		private static void LogDebug(string fmt, params object[] args)
		{
		}
	}
}
