/*
 * Game state for the landing screen; it answers the container's ENTER_WORLD_EVENT by changing to
 * the "World" state, passing the event's parameters, which carry the chosen world name, straight
 * through. OnEnter does nothing.
 */
using Core;

namespace Kitty.GameStates.Landing
{
    public class LandingState : GameState<LandingContainer>
    {
        public const string ENTER_WORLD_EVENT = "enter_world_event";

        public LandingState()
            : base()
        {
        }

        public override void OnEnter()
        {

        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        public override void OnStateMachineEvent(string e, PropertyContainer data)
        {
            base.OnStateMachineEvent(e, data);

            switch (e)
            {
                case ENTER_WORLD_EVENT:
                    controller.ChangeState("World", data);                    
                    break;
                default:
                    break;
            }
        }
    }
}
