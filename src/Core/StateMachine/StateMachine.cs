using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// A stack of State&lt;T&gt; run for an owner (the world state and the visit state run their actions in one).
	/// The top of the stack is the current state: it gets the input manager's events, a frame update and the
	/// events dispatched to the machine. Push suspends the current state and enters the new one; Pop exits the
	/// current one and resumes the one below; Change exits the current state (or, with clearStack, every state)
	/// and enters the new one. Dispose exits every state and stops listening.
	/// </summary>
	public class StateMachine<T>
	{
		private readonly List<State<T>> stack = new List<State<T>>();
		private readonly T owner;
		private bool disposed;

		public StateMachine(T owner)
		{
			this.owner = owner;
			InputManager.InputEvent += HandleInputEvent;
			MonoBehaviourProxy.Instance.UpdateEvent += OnFrameUpdate;
		}

		public T Owner
		{
			get { return owner; }
		}

		/// <summary>
		/// The state on top of the stack, or null when there is none.
		/// </summary>
		public State<T> CurrentState
		{
			get { return stack.Count > 0 ? stack[stack.Count - 1] : null; }
		}

		/// <summary>
		/// The type of the state that most recently left the stack.
		/// </summary>
		public Type LastStateType { get; private set; }

		public int StateCount
		{
			get { return stack.Count; }
		}

		public IList<State<T>> States
		{
			get { return stack.AsReadOnly(); }
		}

		/// <summary>
		/// Suspends the current state and enters newState on top of it.
		/// </summary>
		public virtual void PushState(State<T> newState, PropertyContainer stateData = null)
		{
			if (newState == null || disposed)
			{
				return;
			}

			// A state may leave the stack as it is suspended (a menu that goes away when covered); the state resumed
			// below it is then suspended in its turn.
			State<T> current = CurrentState;
			while (current != null)
			{
				current.Suspend();
				if (CurrentState == current)
				{
					break;
				}
				current = CurrentState;
			}

			Enter(newState, stateData);
		}

		/// <summary>
		/// Exits the current state and resumes the one below it.
		/// </summary>
		public virtual void PopState()
		{
			State<T> current = CurrentState;
			if (current == null)
			{
				return;
			}

			RemoveState(current);
		}

		/// <summary>
		/// Replaces the current state with newState; with clearStack every state on the stack is exited first.
		/// The states left below are not resumed: newState is entered on top of them.
		/// </summary>
		public virtual void ChangeState(State<T> newState, PropertyContainer stateData = null, bool clearStack = false)
		{
			if (newState == null || disposed)
			{
				return;
			}

			if (clearStack)
			{
				while (stack.Count > 0)
				{
					Exit(stack.Count - 1);
				}
			}
			else if (stack.Count > 0)
			{
				Exit(stack.Count - 1);
			}

			Enter(newState, stateData);
		}

		/// <summary>
		/// Passes an event to the current state.
		/// </summary>
		public void DispatchEvent(string e, PropertyContainer data = null)
		{
			State<T> current = CurrentState;
			if (current != null)
			{
				current.OnStateMachineEvent(e, data);
			}
		}

		/// <summary>
		/// Returns true when the current state used the back button.
		/// </summary>
		public bool HandleBackButton()
		{
			State<T> current = CurrentState;
			return current != null && current.HandleBackButton();
		}

		public void Update(float elapsed)
		{
			State<T> current = CurrentState;
			if (current != null)
			{
				current.Update(elapsed);
			}
		}

		public void HandleInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			State<T> current = CurrentState;
			if (current != null)
			{
				current.OnInputEvent(inputEvent, inputEventInfo);
			}
		}

		/// <summary>
		/// Exits every state and stops taking input and frame updates.
		/// </summary>
		public virtual void Dispose()
		{
			if (disposed)
			{
				return;
			}

			disposed = true;
			InputManager.InputEvent -= HandleInputEvent;
			MonoBehaviourProxy.Instance.UpdateEvent -= OnFrameUpdate;

			while (stack.Count > 0)
			{
				Exit(stack.Count - 1);
			}
		}

		/// <summary>
		/// Takes a state off the stack wherever it is. When it was the current state, the one below is resumed.
		/// </summary>
		public void RemoveState(State<T> state)
		{
			int index = stack.IndexOf(state);
			if (index < 0)
			{
				return;
			}

			bool wasCurrent = index == stack.Count - 1;
			Exit(index);

			if (wasCurrent && !disposed)
			{
				State<T> current = CurrentState;
				if (current != null)
				{
					current.Resume();
				}
			}
		}

		private void Enter(State<T> state, PropertyContainer stateData)
		{
			stack.Add(state);
			state.SetData(this, stateData);
			state.OnEnter();
		}

		private void Exit(int index)
		{
			State<T> state = stack[index];
			stack.RemoveAt(index);
			LastStateType = state.GetType();
			state.OnExit();
			state.Dispose();
		}

		private void OnFrameUpdate()
		{
			Update(Time.deltaTime);
		}
	}
}
