using System;
using System.Collections;
using Kitty.DataModel;
using Kitty.GameStates.WorldViewer.UI;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// The HUD's storage gauge of one storage type ("goods" or "build-mat"): how many items the storage holds out of its
	/// capacity. Items going in are queued with EnqueueDelta and counted when their context is applied (as the doobers
	/// land). Show pops the gauge up for a while, with the "Full" state when asked to warn that the storage is full.
	/// Doobers of that storage's items fly here.
	/// </summary>
	public class StorageDeltaWidget : MonoBehaviour, IDooberReceiver
	{
		public const string STATE_NORMAL = "Normal";
		public const string STATE_FULL = "Full";

		private const string HIT_REACT_ANIM = "HUDHitReact";

		[SerializeField] private GameObject container;
		[SerializeField] private TMPro.TextMeshPro countLabel;
		[SerializeField] private UIProgressBar fillBar;
		[SerializeField] private UIStateController stateController;
		[SerializeField] private Transform dooberDestination;
		[SerializeField] private Animation hitReactAnimation;
		[SerializeField] private float showDuration = 2f;

		private string storageType;
		private long count;
		private long capacity;
		private Coroutine hideRoutine;

		public string StorageType
		{
			get { return storageType; }
		}

		public long Count
		{
			get { return count; }
		}

		public long Capacity
		{
			get { return capacity; }
		}

		public bool IsShowing
		{
			get { return Container.activeSelf; }
		}

		public Transform DooberDestination
		{
			get { return dooberDestination != null ? dooberDestination : transform; }
		}

		private GameObject Container
		{
			get { return container != null ? container : gameObject; }
		}

		public void Init(string storageType)
		{
			this.storageType = storageType;
			if (container != null)
			{
				container.SetActive(false);
			}
		}

		public void Dispose()
		{
			if (hideRoutine != null)
			{
				StopCoroutine(hideRoutine);
				hideRoutine = null;
			}
		}

		public void UpdateState(long count, int capacity)
		{
			this.count = count;
			this.capacity = capacity;
			Refresh();
		}

		public void EnqueueDelta(ItemDeltaContext context)
		{
			EventHandler onApplied = null;
			onApplied = (sender, e) =>
			{
				context.Applied -= onApplied;
				if (this != null)
				{
					count = Math.Max(0, count + context.DeltaValue);
					Refresh();
				}
			};
			context.Applied += onApplied;
		}

		public void Show(bool showWarningFullAnim = false)
		{
			Container.SetActive(true);
			if (stateController != null)
			{
				stateController.ChangeState(showWarningFullAnim ? STATE_FULL : STATE_NORMAL);
			}
			if (container == null || !gameObject.activeInHierarchy)
			{
				return;
			}
			if (hideRoutine != null)
			{
				StopCoroutine(hideRoutine);
			}
			hideRoutine = StartCoroutine(HideAfter(showDuration));
		}

		public void PrepareToReceiveDoober()
		{
			Show(false);
		}

		public void PlayHitReact()
		{
			if (hitReactAnimation != null && hitReactAnimation.GetClip(HIT_REACT_ANIM) != null)
			{
				hitReactAnimation.Play(HIT_REACT_ANIM);
			}
		}

		private IEnumerator HideAfter(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			hideRoutine = null;
			container.SetActive(false);
		}

		private void Refresh()
		{
			if (countLabel != null)
			{
				countLabel.text = string.Format("{0}/{1}", count, capacity);
			}
			if (fillBar != null)
			{
				fillBar.value = capacity > 0 ? Mathf.Clamp01((float)count / capacity) : 0f;
			}
		}
	}
}
