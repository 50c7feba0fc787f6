/*
 * Plays one animated copy of a mesh per caught item and calls back once all copies have finished.
 * Play reuses the serialized animator as the first copy, clones it for the rest, and gives each
 * copy a random animation index, with no repeats until the indices run out. When a copy enters
 * "PreExit", OnAnimationComplete runs; it counts down the shared numMeshes and fires onComplete
 * when the count reaches zero.
 */
using System;
using System.Collections.Generic;
using Kitty.Events;
using UnityEngine;

namespace Kitty.ScrollGame
{
	public class Catch3DAnimation : CatchAnimation
	{
		[SerializeField] private Animator meshAnimator;
		[SerializeField] private Transform spawnPoint;
		[SerializeField] private string animIntParam;
		[SerializeField] private int numAnims;

		private Animator[] animators;
		private Action onComplete;
		private int numMeshes;

		public override void Hide()
		{
			if (meshAnimator != null)
			{
				meshAnimator.gameObject.SetActive(false);
			}
		}

		public override void Play(CatchableVO catchableVO, Action onComplete)
		{
			// With no items nothing is shown and the callback runs at once.
			if (catchableVO.ItemAmount == 0)
			{
				if (onComplete != null)
				{
					onComplete();
				}

				return;
			}

			this.onComplete = onComplete;
			numMeshes = catchableVO.ItemAmount;

			animators = new Animator[numMeshes];
			// This is the pool of unused animation indices. Example: with numAnims 3 and 5 items,
			// the first three copies get 0, 1 and 2 in random order, and the last two each get any
			// of 0 to 2.
			List<int> numRange = new List<int>(numAnims);

			for (int i = 0; i < numAnims; ++i)
			{
				numRange.Add(i);
			}

			for (int i = numMeshes - 1; i >= 0; --i)
			{
				if (i == 0)
				{
					animators[i] = meshAnimator;
				}
				else
				{
					animators[i] = SpawnAnimator();
				}

				animators[i].transform.position = spawnPoint.position;
				animators[i].gameObject.SetActive(true);

				int num = 0;

				if (numRange.Count > 0)
				{
					int index = UnityEngine.Random.Range(0, numRange.Count);
					num = numRange[index];
					numRange.RemoveAt(index);
				}
				else
				{
					num = UnityEngine.Random.Range(0, numAnims);
				}

				animators[i].SetInteger(animIntParam, num);
				AnimationStateEvents.RespondEnter(animators[i], "PreExit", OnAnimationComplete);
			}
		}

		private void OnAnimationComplete(AnimationStateEventArgs args)
		{
			--numMeshes;
			args.Animator.gameObject.SetActive(false);

			if (numMeshes == 0 && onComplete != null)
			{
				onComplete();
			}
		}

		private Animator SpawnAnimator()
		{
			Animator animator = (Animator) UnityEngine.Object.Instantiate(meshAnimator, Vector3.zero, Quaternion.identity);
			animator.transform.SetParent(meshAnimator.transform.parent, false);
			return animator;
		}
	}
}
