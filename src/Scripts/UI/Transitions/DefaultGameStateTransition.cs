/*
 * Instant transition: reports loaded once loaded and complete once entered.
 */
using Core;

public class DefaultGameStateTransition : BaseGameStateTransition
{
	public override void OnLoad()
	{
		base.OnLoad();
		OnLoaded();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		OnComplete();
	}
}
