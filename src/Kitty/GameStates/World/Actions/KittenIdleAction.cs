using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// The kitten stands and plays its idle animation for a while, then wanders off again.
	/// </summary>
	public class KittenIdleAction : KittenBaseAction
	{
		private const float MIN_IDLE_SECONDS = 2f;
		private const float MAX_IDLE_SECONDS = 6f;

		private float idleTime;
		private float elapsedTime;

		public override void OnEnter()
		{
			base.OnEnter();

			idleTime = Random.Range(MIN_IDLE_SECONDS, MAX_IDLE_SECONDS);
			elapsedTime = 0f;
			Owner.PlayAnimation(Kitten.ANIM_IDLE);
		}

		public override void Resume()
		{
			base.Resume();
			Owner.PlayAnimation(Kitten.ANIM_IDLE);
		}

		public override void Update(float elapsed)
		{
			base.Update(elapsed);

			elapsedTime += elapsed;
			if (elapsedTime >= idleTime)
			{
				Owner.StateMachine.ChangeState(new KittenWanderAction());
			}
		}
	}
}
