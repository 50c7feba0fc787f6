/*
 * Console commands for the platform game services wrapper. They report whether the player is
 * authenticated, start authentication, open the achievements UI and report achievement progress.
 * The two async calls are started with a success callback and a failure callback, and the failure
 * callback logs the task's error.
 */
using Core.AsyncTasks;
using Kitty.Services;
using Kitty.Analytics;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// Console methods for accessing Platform Game Services functions
	/// in the gameplay scene.
	/// </summary>
    public static class PlatformGameServicesMethods
    {
        [DebugConsoleMethod("pgs-check-authenticated")]
        public static void CheckAuthenticated()
        {
            // Logs the current flag immediately and starts no request.
            UnityEngine.Debug.Log("Check Authentication Result: " + KittyServices.GameServices.Authenticated);
        }

        [DebugConsoleMethod("pgs-authenticate")]
        public static void Authenticate()
        {
            KittyServices.GameServices.Authenticate().StartTask(
                (IAsyncTask _) => { UnityEngine.Debug.Log("Authentication successful"); },
                (IAsyncTask task) => { UnityEngine.Debug.LogError("Authentication failed: " + task.AsyncTaskError); });
        }

        [DebugConsoleMethod("pgs-show-achievements")]
        public static void ShowAchievements()
        {
            KittyServices.GameServices.ShowAchievementsUI();
        }

        [DebugConsoleMethod("pgs-report-achievement-progress")]
        public static void ReportAchievementProgress()
        {
            // The value is parsed with double.Parse under the current culture. An empty or
            // non-numeric property throws here, before any report is sent.
            KittyServices.GameServices.ReportAchievementProgress(
                DebugConsole.Instance.GetPropertyValue("pgs-achievement-id"),
                double.Parse(DebugConsole.Instance.GetPropertyValue("pgs-achievement-value")))
            .StartTask(
                (IAsyncTask _) => { UnityEngine.Debug.Log("Achievement progress report successful"); },
                (IAsyncTask task) => { UnityEngine.Debug.LogError("Achievement progress report failed: " + task.AsyncTaskError); });
        }
    }
}
