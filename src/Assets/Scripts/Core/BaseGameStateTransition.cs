/*
 * Base for transitions the controller runs between leaving one state and entering the next. The
 * controller fills in the transition definition and both states through SetData before calling
 * OnInit. OnInit, OnLoaded and OnComplete emit event names that
 * GameStateController.OnStateMachineEvent handles, so a subclass moves the change forward by
 * calling OnLoaded and then OnComplete.
 */
namespace Core
{
	public class BaseGameStateTransition : BaseGameState {

		protected BaseGameState lastState;
		protected BaseGameState newState;
		protected GameStateTransitionDef transitionDef;

		public void SetData(GameStateController controller, GameStateTransitionDef transitionDef, BaseGameState lastState, BaseGameState newState)
		{
			this.controller = controller;
			this.transitionDef = transitionDef;
			this.lastState = lastState;
			this.newState = newState;
		}

		public override void OnLoad()
		{
		}

		public override void OnInit()
		{
			DispatchEvent(GameStateController.TRANSITION_INITIALIZED_EVENT);
		}

		protected override void OnLoaded()
		{
			DispatchEvent(GameStateController.TRANSITION_LOADED_EVENT);
		}

		protected override void OnComplete()
		{
			DispatchEvent(GameStateController.TRANSITION_COMPLETE_EVENT);
		}

		public BaseGameState LastState
		{
			get
			{
				return lastState;
			}

			set
			{
				lastState = value;
			}
		}

		public BaseGameState NewState
		{
			get
			{
				return newState;
			}

			set
			{
				newState = value;
			}
		}

		public GameStateTransitionDef TransitionDef
		{
			get
			{
				return transitionDef;
			}
			set
			{
				transitionDef = value;
			}
		}
	}
}
