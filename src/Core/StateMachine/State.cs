using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// One state of a StateMachine&lt;T&gt; (the world's and the visit's actions derive from it).
	/// A state is entered when it is pushed (or changed to), suspended while another state sits on top of it,
	/// resumed when that one leaves, and exited and disposed when it leaves the stack itself.
	/// While it is the current state it gets the machine's input events, frame updates and state machine events.
	/// Complete() takes the state off its machine and raises OnComplete.
	/// </summary>
	public class State<T>
	{
		/// <summary>
		/// Names a key that a state needs in its state data and the type its value must have.
		/// </summary>
		public class StateDataValidator
		{
			public StateDataValidator(string key, Type type)
			{
				Key = key;
				Type = type;
			}

			public string Key { get; private set; }

			public Type Type { get; private set; }

			public bool IsValid(PropertyContainer data)
			{
				if (data == null || !data.ContainsKey(Key))
				{
					return false;
				}

				object value = data[Key];
				return value == null ? !Type.IsValueType : Type.IsInstanceOfType(value);
			}
		}

		/// <summary>
		/// Raised when the state completes.
		/// </summary>
		public event Action<State<T>> OnComplete;

		protected StateMachine<T> stateMachine;

		protected PropertyContainer stateData;

		protected bool suspended;

		protected readonly Note note;

		private bool completed;

		protected static gs.log.Logger stateLogger = gs.LoggerFactory.GetLogger("Core.State");

		public State()
		{
			note = new Note(gs.LoggerFactory.GetLogger(GetType().FullName));
		}

		/// <summary>
		/// The object whose machine this state runs in (the world or visit state).
		/// </summary>
		public T Owner
		{
			get { return stateMachine != null ? stateMachine.Owner : default(T); }
		}

		public StateMachine<T> StateMachine
		{
			get { return stateMachine; }
		}

		public PropertyContainer StateData
		{
			get { return stateData; }
		}

		/// <summary>
		/// The state data's value under key, or defaultValue when the state has no such value (or one of another type).
		/// </summary>
		public TData OptStateData<TData>(string key, TData defaultValue)
		{
			object value;
			if (stateData != null && stateData.TryGetValue(key, out value) && value is TData)
			{
				return (TData)value;
			}
			return defaultValue;
		}

		public bool IsSuspended
		{
			get { return suspended; }
		}

		public bool IsCompleted
		{
			get { return completed; }
		}

		/// <summary>
		/// Called by the machine when the state is put on its stack, before OnEnter.
		/// </summary>
		public void SetData(StateMachine<T> machine, PropertyContainer data)
		{
			stateMachine = machine;
			stateData = data ?? new PropertyContainer();
			suspended = false;
			completed = false;
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnExit()
		{
		}

		/// <summary>
		/// Another state was pushed on top of this one.
		/// </summary>
		public virtual void Suspend()
		{
			suspended = true;
		}

		/// <summary>
		/// The state on top of this one left the stack; this one is current again.
		/// </summary>
		public virtual void Resume()
		{
			suspended = false;
		}

		/// <summary>
		/// Called every frame while this is the current state.
		/// </summary>
		public virtual void Update(float elapsed)
		{
		}

		public virtual void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
		}

		public virtual void OnStateMachineEvent(string e, PropertyContainer propertyContainer)
		{
		}

		/// <summary>
		/// Returns true when the state used the back button.
		/// </summary>
		public virtual bool HandleBackButton()
		{
			return false;
		}

		/// <summary>
		/// Ends the state: the machine takes it off its stack (exiting and disposing it) and OnComplete is raised.
		/// Completing a state twice does nothing the second time.
		/// </summary>
		public virtual void Complete()
		{
			if (completed)
			{
				return;
			}

			completed = true;

			if (stateMachine != null)
			{
				stateMachine.RemoveState(this);
			}

			if (OnComplete != null)
			{
				OnComplete(this);
			}
		}

		/// <summary>
		/// Frees what the state holds. The machine calls it after OnExit.
		/// </summary>
		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Throws a UnityException naming the first validator whose key is missing from the state data
		/// or holds a value of another type.
		/// </summary>
		protected void AssertStateData(IEnumerable<StateDataValidator> validators)
		{
			foreach (StateDataValidator validator in validators)
			{
				if (!validator.IsValid(stateData))
				{
					throw new UnityException(string.Format("{0}: state data '{1}' is missing or not a {2}",
						GetType().Name, validator.Key, validator.Type.Name));
				}
			}
		}
	}
}
