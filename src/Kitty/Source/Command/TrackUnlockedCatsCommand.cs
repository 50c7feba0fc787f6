/*
 * During state patrol, asks AchievementEvaluationManager to evaluate unlocked cats; Start only
 * completes.
 */
using Kitty.Managers;

namespace Kitty.Command
{
	public class TrackUnlockedCatsCommand : BaseCommand
	{
		public TrackUnlockedCatsCommand() : base() {}

		public override void Start() 
		{
			Complete();
		}

		public override void AutoRunStatePatrol() 
		{
			AchievementEvaluationManager.EvaluateCatsUnlocked();
			Complete();
		}
	}
}
