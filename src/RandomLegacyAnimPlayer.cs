/*
 * Replays a legacy Animation at random intervals while the component is enabled, and rewinds every
 * clip when it is disabled. OnEnable schedules the first PlayNextAnimation through
 * DelayedCallController with a delay drawn between minTime and maxTime; each run then schedules
 * the next.
 */
using UnityEngine;
using System;
using Core;

namespace Kitty.Utils
{
	public class RandomLegacyAnimPlayer : MonoBehaviour
	{
		[SerializeField] private Animation animator;
		[SerializeField] private float minTime;
		[SerializeField] private float maxTime;

		private void OnEnable()
		{
			// check if we want to be done
			if (animator == null)
			{
				// Without an Animation there is nothing to play, so the component turns itself off
				// and schedules nothing.
				enabled = false;
				return;
			}

			// start the delayed playing
			DelayedCallController.DelayCall(UnityEngine.Random.Range(minTime, maxTime), PlayNextAnimation);
		}

		private void OnDisable()
		{
			if (animator != null)
			{
				animator.Stop();

				foreach (AnimationState animation in animator)
				{
					// Rewinding each state means the next enable starts every clip from its
					// beginning.
					animation.time = 0;
				}
			}
		}

		private void PlayNextAnimation()
		{
			// The enabled check ends the chain, so a call still pending after the component is
			// disabled neither plays nor schedules another.
			if (animator != null && enabled)
			{
				// A clip that is still running is not restarted when the interval is shorter than
				// the clip.
				if (!animator.isPlaying)
				{
					animator.Play();
				}

				DelayedCallController.DelayCall(UnityEngine.Random.Range(minTime, maxTime), PlayNextAnimation);
			}
		}
	}
}
