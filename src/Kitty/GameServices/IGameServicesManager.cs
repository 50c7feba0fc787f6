using Core.AsyncTasks;

namespace Kitty.GameServices
{
	/// <summary>The platform's game services (Google Play Games): sign-in and achievements.</summary>
	public interface IGameServicesManager
	{
		bool Authenticated { get; }

		IAsyncTask Authenticate();

		void ShowAchievementsUI();

		/// <summary>Reports progress (0 to 100) of the game's achievement with that id.</summary>
		IAsyncTask ReportAchievementProgress(string id, double progress);
	}
}
