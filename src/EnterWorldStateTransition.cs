using Core;

/// <summary>
/// The transition into a world (the player's own or a visited one): it completes at once like the default
/// transition, then tells the entered world that it is on screen (TRANSITION_FINISHED_EVENT), which lets the
/// world's actions leave their intro step.
/// </summary>
public class EnterWorldStateTransition : DefaultGameStateTransition
{
	public const string TRANSITION_FINISHED_EVENT = "EnterWorldStateTransition.TRANSITION_FINISHED_EVENT";

	public override void OnEnter()
	{
		base.OnEnter();
		DispatchEvent(TRANSITION_FINISHED_EVENT);
	}
}
