using Core;

/// <summary>
/// The transition into a world (the player's own or a visited one): it completes on the next frame, once the entered
/// world has finished loading, then tells the world that it is on screen (TRANSITION_FINISHED_EVENT), which lets the
/// world's actions leave their intro step.
/// </summary>
public class EnterWorldStateTransition : BaseGameStateTransition
{
	public const string TRANSITION_FINISHED_EVENT = "EnterWorldStateTransition.TRANSITION_FINISHED_EVENT";

	public override void OnLoad()
	{
		base.OnLoad();
		OnLoaded();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		DelayedCallController.WaitForNextFrame(Finish);
	}

	private void Finish()
	{
		OnComplete();
		DispatchEvent(TRANSITION_FINISHED_EVENT);
	}
}
