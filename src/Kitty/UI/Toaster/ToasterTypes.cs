namespace Kitty.UI.Toaster
{
	/// <summary>The kinds of toaster (the short notices that slide in over the HUD); each is also the asset id of its view.</summary>
	public static class ToasterTypes
	{
		public const string QUEST = "QuestToaster";
		public const string ACHIEVEMENT = "AchievementToaster";
		public const string DAILYQUEST = "DailyQuestToaster";
		public const string SOCIAL_HELP_COMPLETED = "SocialHelpCompleteToaster";
	}
}
