namespace Kitty.GameStates.World
{
	/// <summary>How quests and achievements are stored in the player's state ("quests.ID.state").</summary>
	public static class KittyQuestJSON
	{
		/// <summary>The quest state numbers (KittyQuestManager.PHASE_KEYS in this order).</summary>
		public static class KittyQuestState
		{
			public const int LOCKED = 0;
			public const int AVAILABLE = 1;
			public const int IN_PROGRESS = 2;
			public const int ABLE_TO_COMPLETE = 3;
			public const int COMPLETED = 4;
			public const int REWARD_COLLECTED = 5;
			public const int EXPIRED = 6;
		}
	}
}
