/*
 * Keeps pending calls in one shared list and runs them from the proxy's per-frame update or, for
 * end-of-frame waits, from a coroutine on the proxy. Timed calls count down by Time.deltaTime, and
 * frame waits store the frame they must pass. CancelCall removes list entries, so each runner
 * checks that a call is still listed before running it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Runs calls later: after a delay in game time (once or repeating), on the next frame, or at the end of a frame.
	/// </summary>
	public static class DelayedCallController
	{
		private class DelayedCall
		{
			public Action Callback;
			public float Delay;
			public float Remaining;
			public bool Repeat;
			/// <summary>
			/// -1 marks a timed call; any other value makes OnUpdate wait until a later frame
			/// instead.
			/// </summary>
			public int AfterFrame = -1;
		}

		private static readonly List<DelayedCall> calls = new List<DelayedCall>();
		private static MonoBehaviourProxy subscribedProxy;

		public static void DelayCall(float delay, Action callback, bool repeat = false)
		{
			Add(new DelayedCall { Callback = callback, Delay = delay, Remaining = delay, Repeat = repeat });
		}

		public static void WaitForNextFrame(Action callback)
		{
			Add(new DelayedCall { Callback = callback, AfterFrame = Time.frameCount });
		}

		public static void WaitForEndOfFrame(Action callback)
		{
			WaitForEndOfNFrames(1, callback);
		}

		public static void WaitForEndOfNFrames(int frames, Action callback)
		{
			// int.MaxValue keeps OnUpdate from ever running this call, leaving it to the
			// coroutine, while listing it still lets CancelCall stop it.
			DelayedCall call = new DelayedCall { Callback = callback, AfterFrame = int.MaxValue };
			Add(call);
			MonoBehaviourProxy.Instance.StartCoroutine(RunAtEndOfFrame(frames, call));
		}

		/// <summary>
		/// Cancels every pending call of that callback.
		/// </summary>
		public static void CancelCall(Action callback)
		{
			calls.RemoveAll(c => c.Callback == callback);
		}

		private static void Add(DelayedCall call)
		{
			MonoBehaviourProxy proxy = MonoBehaviourProxy.Instance;
			if (subscribedProxy != proxy)
			{
				subscribedProxy = proxy;
				proxy.UpdateEvent += OnUpdate;
			}
			calls.Add(call);
		}

		private static IEnumerator RunAtEndOfFrame(int frames, DelayedCall call)
		{
			// frames 1 (or less) runs at the end of the current frame; frames 3 waits two frames
			// first.
			for (int i = 1; i < frames; i++)
			{
				yield return null;
			}
			yield return new WaitForEndOfFrame();
			if (calls.Remove(call))
			{
				Invoke(call.Callback);
			}
		}

		private static void OnUpdate()
		{
			// Iterates a copy so callbacks may add or cancel calls; Contains skips calls cancelled
			// earlier in this pass.
			foreach (DelayedCall call in calls.ToArray())
			{
				if (!calls.Contains(call))
				{
					continue;
				}
				if (call.AfterFrame >= 0)
				{
					if (Time.frameCount > call.AfterFrame)
					{
						calls.Remove(call);
						Invoke(call.Callback);
					}
					continue;
				}
				// Delay 0.5 at deltaTime 0.2 goes 0.3, 0.1, -0.1, so the call runs on the third
				// update; a repeat restarts at the full Delay, dropping the overshoot.
				call.Remaining -= Time.deltaTime;
				if (call.Remaining > 0f)
				{
					continue;
				}
				if (call.Repeat)
				{
					call.Remaining = call.Delay;
				}
				else
				{
					calls.Remove(call);
				}
				Invoke(call.Callback);
			}
		}

		private static void Invoke(Action callback)
		{
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
