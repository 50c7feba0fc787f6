/*
 * Wraps the world's action state machine so that each push or change of action is bracketed on the
 * global dispatcher by WILL_CHANGE_ACTION_EVENT before it and ACTION_CHANGED_EVENT after it, both
 * carrying the new state.
 */
using Core;

namespace Kitty.GameStates.World.Actions
{
	public class ActionStateMachine : StateMachine<WorldState>
	{
		public ActionStateMachine(WorldState owner) : base(owner)
		{
		}

		/// <summary>
		/// From idle, the new action is pushed and idle stays beneath it; from any other action it
		/// replaces the current one with clearStack false, so the states below are kept.
		/// </summary>
		public virtual void HandleChangeAction(BaseAction action, PropertyContainer properties = null)
		{
			if (base.CurrentState is IdleAction)
			{
				this.PushState(action, properties);
			}
			else
			{
				this.ChangeState(action, properties, false);
			}
		}

		public override void PushState(State<WorldState> newState, PropertyContainer stateData = null)
		{
			GlobalEventDispatcher.DispatchEvent("WILL_CHANGE_ACTION_EVENT", newState);
			base.PushState(newState, stateData);
			GlobalEventDispatcher.DispatchEvent("ACTION_CHANGED_EVENT", newState);
		}

		public override void ChangeState(State<WorldState> newState, PropertyContainer stateData, bool clearStack = true)
		{
			GlobalEventDispatcher.DispatchEvent("WILL_CHANGE_ACTION_EVENT", newState);
			base.ChangeState(newState, stateData, clearStack);
			GlobalEventDispatcher.DispatchEvent("ACTION_CHANGED_EVENT", newState);
		}
	}
}
