using System;
using Kitty.DataModel;
using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// The HUD's level and XP bar. SetXp shows an XP total at once; SetTargetXp and the XP changes queued with
	/// EnqueueDelta (shown when their context is applied, as the XP doobers land) move the bar towards a new total over
	/// fillDuration seconds. The level and the bar's fill come from the player's XP curve. XP doobers fly here.
	/// </summary>
	public class LevelProgressWidget : MonoBehaviour, IDooberReceiver
	{
		private const string HIT_REACT_ANIM = "HUDHitReact";

		[SerializeField] private TMPro.TextMeshPro levelLabel;
		[SerializeField] private TMPro.TextMeshPro xpLabel;
		[SerializeField] private UIProgressBar xpBar;
		[SerializeField] private Transform dooberDestination;
		[SerializeField] private Animation hitReactAnimation;
		[SerializeField] private float fillDuration = 0.5f;

		private long displayedXp;
		private long targetXp;
		/// <summary>
		/// The rate that closes the whole gap in fillDuration seconds. For example, a gap of 1000
		/// XP with a fillDuration of 0.5 gives 2000 XP per second.
		/// </summary>
		private float xpPerSecond;

		public Transform DooberDestination
		{
			get { return dooberDestination != null ? dooberDestination : transform; }
		}

		public long DisplayedXp
		{
			get { return displayedXp; }
		}

		public long TargetXp
		{
			get { return targetXp; }
		}

		public void Init()
		{
		}

		public void Dispose()
		{
		}

		public void SetXp(long xp)
		{
			displayedXp = xp;
			targetXp = xp;
			Refresh();
		}

		public void SetTargetXp(long xp)
		{
			targetXp = xp;
			xpPerSecond = fillDuration > 0f ? Math.Abs(targetXp - displayedXp) / fillDuration : 0f;
			// No gap, or a fillDuration of 0, jumps to the total at once.
			if (xpPerSecond <= 0f)
			{
				SetXp(targetXp);
			}
		}

		public void EnqueueDelta(XpDeltaContext context)
		{
			EventHandler onApplied = null;
			// The handler removes itself so that it runs only once. The this-check skips a widget
			// that has already been destroyed.
			onApplied = (sender, e) =>
			{
				context.Applied -= onApplied;
				if (this != null)
				{
					// Adds to the target, not to the displayed value, so deltas that land in a row
					// stack up.
					SetTargetXp(targetXp + context.DeltaValue);
				}
			};
			context.Applied += onApplied;
		}

		public void PrepareToReceiveDoober()
		{
		}

		public void PlayHitReact()
		{
			if (hitReactAnimation != null && hitReactAnimation.GetClip(HIT_REACT_ANIM) != null)
			{
				hitReactAnimation.Play(HIT_REACT_ANIM);
			}
		}

		private void Update()
		{
			if (displayedXp == targetXp)
			{
				return;
			}
			// At least 1 XP per frame, so that slow rates or short frames still reach the target.
			long step = Math.Max(1L, (long)(xpPerSecond * Time.deltaTime));
			displayedXp = displayedXp < targetXp ? Math.Min(targetXp, displayedXp + step) : Math.Max(targetXp, displayedXp - step);
			Refresh();
		}

		private void Refresh()
		{
			XPCurveDef curve = PlayerModel.HasInstance ? PlayerModel.Instance.AccountXpCurve : null;
			XPCurveDef.XPCurveEntry entry = curve != null ? curve.GetLevelEntry(displayedXp) : null;
			if (levelLabel != null)
			{
				levelLabel.text = entry != null ? entry.Level.ToString() : string.Empty;
			}
			if (entry == null)
			{
				return;
			}
			long span = entry.MaxXp - entry.MinXp;
			if (xpBar != null)
			{
				// A level whose span is 0 shows a full bar.
				xpBar.value = span > 0 ? Mathf.Clamp01((float)(displayedXp - entry.MinXp) / span) : 1f;
			}
			if (xpLabel != null)
			{
				// XP within the current level. For example, MinXp 100, MaxXp 300 and 150 displayed
				// show "50/200".
				xpLabel.text = string.Format("{0}/{1}", displayedXp - entry.MinXp, span);
			}
		}
	}
}
