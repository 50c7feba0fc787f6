namespace Kitty.GameStates.World
{
	/// <summary>Why a player's action was refused; the invalid action popups say it (floating text, optional call to action).</summary>
	public enum InvalidActionType
	{
		/// <summary>
		/// Values are numbered by position, so inserting one renumbers all those after it.
		/// </summary>
		QuestLocked,
		LevelLocked,
		RegionLocked,
		MissingCharacters,
		JoinClan,
		LeaveClan,
		SocialHelpLocked,
		SocialHelpAcknowledged,
		CompetitionTabClickRejected,
		ShindigComingSoon,
		ShindigEnded,
		FeatureDisabled,
		TemporarilyUnavailable,
		StorageFull
	}
}
