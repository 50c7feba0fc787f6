using System;
using System.Linq;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// Moves the game only when a tool asks for it (the fishing game): the tool's move amount, easing in and out, and the
	/// tool's callback once the move is done. When the game wants targets on screen and none is left in view, it
	/// scrolls on by its no-target distance.
	/// </summary>
	public class ReactiveSGDriver : SGDriver
	{
		private Action onMoveComplete;

		public override void Dispose()
		{
			onMoveComplete = null;
			base.Dispose();
		}

		public override void OnToolUsed(float moveAmount, Action onComplete)
		{
			onMoveComplete += onComplete;
			if (moveAmount > 0f)
			{
				Move(moveAmount);
			}
			else
			{
				OnMoveComplete();
			}
		}

		public override void Update(float dt)
		{
			base.Update(dt);
			if (driverCurve == null && game != null)
			{
				TryBringTargetsOnScreen();
			}
		}

		protected override void OnMoveComplete()
		{
			Action callback = onMoveComplete;
			onMoveComplete = null;
			if (callback != null)
			{
				callback();
			}
		}

		protected override SGDriverCurve.EaseType EaseType()
		{
			return SGDriverCurve.EaseType.EaseInOut;
		}

		private void TryBringTargetsOnScreen()
		{
			SGScriptableObject gameDef = game.GameData.GameDef;
			if (!gameDef.EnsureTargetsOnScreen || gameDef.UnitsToScrollOnNoTargets <= 0f || game.View3D == null)
			{
				return;
			}
			if (game.View3D.GetAllCatchableViews(true).Any())
			{
				return;
			}
			Move(gameDef.UnitsToScrollOnNoTargets);
		}
	}
}
