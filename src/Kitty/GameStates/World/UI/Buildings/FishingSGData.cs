using Kitty.ScrollGame;
using Kitty.Tracking;

namespace Kitty.GameStates.World.UI.Buildings
{
	/// <summary>The fishing game's data: every fish caught counts towards the fish caught ("num-fish-caught") that fishing orders and quests track.</summary>
	public class FishingSGData : SGData
	{
		protected override void OnCatchableCaught(CatchableVO caughtVO)
		{
			if (caughtVO != null && caughtVO.ItemAmount > 0)
			{
				ActionTracker.Track(ActionTracker.FISH_CAUGHT_KEY, caughtVO.ItemAmount);
			}
		}
	}
}
