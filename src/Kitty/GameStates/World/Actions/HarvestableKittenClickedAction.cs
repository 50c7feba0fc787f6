namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A harvestable kitten was tapped: when its reward is ready it gives it (and plays its collected reaction),
	/// otherwise it only jiggles. Then the kitten goes back to what it was doing.
	/// </summary>
	public class HarvestableKittenClickedAction : KittenBaseAction
	{
		public const string ANIM_TRIGGER_JIGGLE = "Trigger_Jiggle";

		public override void OnEnter()
		{
			base.OnEnter();

			HarvestableKitten harvestable = Owner as HarvestableKitten;
			if (harvestable != null && harvestable.IsRewardReady)
			{
				harvestable.CollectReward();
				harvestable.SetAnimatorTriggerParameter(Kitten.ANIM_TRIGGER_COLLECTED);
			}
			else
			{
				Owner.SetAnimatorTriggerParameter(ANIM_TRIGGER_JIGGLE);
			}

			Complete();
		}
	}
}
