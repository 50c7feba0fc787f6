/*
 * Scrolls a rock texture sideways whenever "FISH_MOVE_EVENT" is dispatched, by tweening the
 * material's main texture offset. Init stores the speed settings and subscribes, and Dispose
 * unsubscribes.
 */
using Core;
using UnityEngine;

namespace Kitty.GameStates.World.Fishing
{
	public class FishingRockScroller : MonoBehaviour, IEventHandler
	{
		[SerializeField] private Renderer rockRenderer;
		private float offset;
		private float moveSpeed;
		private float minMoveTime;

		// Sorry to whoever had to figure out what to call this variable.
		[SerializeField] private float scrollSpeedMod = 1f;

		private const float BASE_SCROLL_MOD = 0.1f;

		public void Init(float moveSpeed, float minMoveTime)
		{
			this.moveSpeed = moveSpeed;
			this.minMoveTime = minMoveTime;
			GlobalEventDispatcher.Subscribe("FISH_MOVE_EVENT", this, true);
		}

		public void Dispose()
		{
			GlobalEventDispatcher.Unsubscribe("FISH_MOVE_EVENT", this);
		}

		private void UpdateOffset(float newOffset)
		{
			offset = newOffset;
			rockRenderer.material.SetTextureOffset("_MainTex", new Vector2(offset, 0));
		}

		public void HandleEvent(string eventType, object eventData)
		{
			if (eventType == "FISH_MOVE_EVENT")
			{
				// The event data must be a boxed float, or the cast throws.
				float moveDist = (float)eventData;
				// Example: moveDist 2 with scrollSpeedMod 1 adds 0.2 to the offset. With moveSpeed
				// 4 and minMoveTime 0.3 the tween lasts max(0.3, 0.5) = 0.5 s.
				float targetOffset = offset + moveDist * BASE_SCROLL_MOD * scrollSpeedMod;

				// Stopping the running tween makes the new one start from the current partial
				// offset.
				LeanTween.cancel(gameObject, false);
				LeanTween.value(gameObject, offset, targetOffset, Mathf.Max(minMoveTime, moveDist / moveSpeed))
				.setEase(LeanTweenType.easeInOutSine)
				.setOnUpdate(UpdateOffset)
				.setOnComplete(x => { UpdateOffset(targetOffset);	});
			}
		}
	}
}
