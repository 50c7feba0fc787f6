using System;
using System.Collections;
using UnityEngine;

namespace Kitty.UI
{
	/// <summary>
	/// Plays a menu's in and out animations (legacy Animation clips) and calls back when each has finished.
	/// TransitionIn shows the menu's game object first; TransitionOut leaves hiding it to the caller's callback.
	/// With no clip (or no Animation component) a transition finishes at once.
	/// </summary>
	public class MenuTransition : MonoBehaviour
	{
		[SerializeField]
		private Animation menuAnimation;

		[SerializeField]
		private AnimationClip menuAnimIn;

		[SerializeField]
		private AnimationClip menuAnimOut;

		private Coroutine playing;
		private Action pendingCallback;

		public AnimationClip MenuAnimIn
		{
			get { return menuAnimIn; }
			set { menuAnimIn = value; }
		}

		public AnimationClip MenuAnimOut
		{
			get { return menuAnimOut; }
			set { menuAnimOut = value; }
		}

		public bool IsPlaying
		{
			get { return playing != null; }
		}

		public void TransitionIn(Action onComplete = null)
		{
			gameObject.SetActive(true);
			Play(menuAnimIn, onComplete);
		}

		/// <summary>As TransitionIn, the menu taking that scale first (the smaller variant of a menu, as the clan window shows another clan).</summary>
		public void TransitionIn(Action onComplete, Vector3 scale)
		{
			transform.localScale = scale;
			TransitionIn(onComplete);
		}

		public void TransitionOut(Action onComplete = null)
		{
			Play(gameObject.activeInHierarchy ? menuAnimOut : null, onComplete);
		}

		private void Play(AnimationClip clip, Action onComplete)
		{
			// A transition started while another plays replaces it: the earlier one's callback is dropped.
			StopPlaying();

			Animation anim = menuAnimation != null ? menuAnimation : GetComponent<Animation>();
			if (clip == null || anim == null || !gameObject.activeInHierarchy)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}

			if (anim.GetClip(clip.name) == null)
			{
				anim.AddClip(clip, clip.name);
			}
			anim.Stop();
			anim.Play(clip.name);
			pendingCallback = onComplete;
			playing = StartCoroutine(WaitForClip(clip.length));
		}

		private IEnumerator WaitForClip(float length)
		{
			yield return new WaitForSeconds(length);
			playing = null;
			Action callback = pendingCallback;
			pendingCallback = null;
			if (callback != null)
			{
				callback();
			}
		}

		private void StopPlaying()
		{
			if (playing != null)
			{
				StopCoroutine(playing);
				playing = null;
			}
			pendingCallback = null;
		}

		private void OnDisable()
		{
			// As in Unity, switching the object off stops its coroutines: the transition ends unfinished.
			StopPlaying();
		}
	}
}
