/*
 * Runs a focus step as a world action. Entering turns input handling off and starts the handler's
 * focus. The handler's FocusEnded event completes the action and then ends the focus.
 */
using Kitty.GameStates.WorldViewer;

namespace Kitty.GameStates.World.Actions
{
    public class FocusAction : BaseAction
    {
        private readonly IFocusHandler handler;

        public FocusAction(IFocusHandler handler)
        {
            this.handler = handler;

            handler.FocusEnded += OnFocusEnded;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            handlesInput = false;

            handler.OnBeginFocus();
        }

        private void OnFocusEnded(object sender, System.EventArgs e)
        {
            Complete();

            handler.OnEndFocus();
        }
    }
}
