using System;
using System.Collections;
using Core;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// The reward bubble over a piece of debris: it shows the icon of what clearing the debris gives, and plays the
	/// clear animation (the bubble bursting) when the debris is cleared, calling back when it has finished.
	/// </summary>
	public class DoobrisController : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer iconRenderer;

		[SerializeField]
		private Animator animator;

		[Tooltip("Animator state played on clear")]
		[SerializeField]
		private string clearStateName = "Clear";

		private SpriteIcon icon;

		/// <summary>
		/// Shows the icon of the item with that asset key (none for null).
		/// </summary>
		public void Init(string iconAssetKey)
		{
			if (icon == null)
			{
				icon = new SpriteIcon(iconRenderer);
			}
			icon.Show(iconAssetKey);
		}

		public void Dispose()
		{
			StopAllCoroutines();
			if (icon != null)
			{
				icon.Unload();
			}
		}

		/// <summary>
		/// Plays the clear animation, then calls onComplete.
		/// </summary>
		public void PlayClear(Action onComplete)
		{
			int hash = Animator.StringToHash(clearStateName);
			if (animator == null || !animator.isActiveAndEnabled || !animator.HasState(0, hash) || !gameObject.activeInHierarchy)
			{
				if (onComplete != null)
				{
					DelayedCallController.WaitForNextFrame(onComplete);
				}
				return;
			}

			animator.Play(hash, 0, 0f);
			StartCoroutine(WaitForClear(hash, onComplete));
		}

		private IEnumerator WaitForClear(int hash, Action onComplete)
		{
			yield return null;

			while (animator != null)
			{
				AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
				if (info.shortNameHash != hash || (!info.loop && info.normalizedTime >= 1f))
				{
					break;
				}
				yield return null;
			}

			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
}
