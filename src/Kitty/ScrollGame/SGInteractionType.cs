namespace Kitty.ScrollGame
{
	/// <summary>What a button of the scroll game's UI (an SGInteractor) does.</summary>
	public enum SGInteractionType
	{
		Close,
		Pause,
		OpenFTUEVideo,
		OpenHowToPlay,
		/// <summary>Leaves the game for another action (the interactor's argument names it).</summary>
		ChangeState,
		/// <summary>Opens the shop of the tool item named by the interactor's argument.</summary>
		OpenToolStore
	}
}
