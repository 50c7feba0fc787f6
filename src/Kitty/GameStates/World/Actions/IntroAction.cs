namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// The camera's way into the world: from the intro's start distance over the town hall it zooms to the intro's
	/// end distance; then the HUD comes back and the world goes idle.
	/// </summary>
	public class IntroAction : BaseAction
	{
		public const float ZOOM_DURATION = 1f;

		private float elapsed;
		private bool finished;

		public IntroAction()
		{
			handlesInput = false;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			elapsed = 0f;
			finished = false;

			if (WorldCamera.ActiveInstance == null)
			{
				Finish();
				return;
			}

			WorldCamera.ActiveInstance.FocusOnTarget(IntroPrepAction.GetIntroFocusPosition(), WorldCamera.ActiveInstance.IntroStartDist, 0f);
			WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.IntroEndDist, ZOOM_DURATION);
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			elapsed += elapsedTime;
			if (elapsed >= ZOOM_DURATION)
			{
				Finish();
			}
		}

		private void Finish()
		{
			if (finished)
			{
				return;
			}

			finished = true;
			Owner.Container.ShowHud(true, false);
			Owner.Container.ShowButtons();
			stateMachine.ChangeState(new IdleAction(), null, true);
		}
	}
}
