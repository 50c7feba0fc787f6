using Core;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tap on a kitten: the camera goes to it and its description tooltip is shown until the next tap (or back).
	/// </summary>
	public class ManageKittenDescriptionAction : BaseManageKittenGameAction
	{
		public ManageKittenDescriptionAction(Kitten kitten) : base(kitten)
		{
			handlesWorldDrag = true;
			handlesWorldZoom = true;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			if (kitten == null)
			{
				Complete();
				return;
			}

			WorldCamera.ActiveInstance.FocusOnTarget(kitten.transform.position, -1f, -1f);
			WorldUI.Instance.ShowKittenDescriptionMenu(kitten);
		}

		public override void OnExit()
		{
			WorldUI.Instance.HideKittenDescriptionMenu();
			base.OnExit();
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			if (!handlesInput)
			{
				return;
			}

			if (inputEvent == InputEvents.Clicked || inputEvent == InputEvents.Hold)
			{
				Complete();
				return;
			}

			base.OnInputEvent(inputEvent, inputEventInfo);
		}

		public override bool HandleBackButton()
		{
			if (!handlesInput)
			{
				return false;
			}

			Complete();
			return true;
		}
	}
}
