/*
 * Runs timed countdowns keyed by arbitrary objects on one lazily created scene object. Callers
 * register countdowns through the static methods, which all go through the shared Instance. Each
 * registration triggers an immediate pass. After that, Unity's Update runs a pass once at least
 * 0.1 seconds of frame time have built up. Each pass reads the current time from a callback that
 * must first be set through SetNowCallback, reports the remaining time to every active countdown,
 * and removes and completes those whose end has passed. A pass requested from inside a callback is
 * deferred and rerun when the current pass finishes.
 */
namespace Core
{
	using UnityEngine;

	using System;
	using System.Collections.Generic;

	public class CountdownController : MonoBehaviour
	{
		public static string LOG_CATEGORY = "Countdown Controller";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<CountdownController>();

		/// <summary>
		/// Countdown ends are compared directly against the value this returns. It must therefore
		/// use the same clock and the same DateTime basis as the end values passed to
		/// CreateCountdown.
		/// </summary>
		public delegate DateTime NowDelegate();

		public delegate void UpdateTimeDelegate(object key, TimeSpan timeRemaining);

		public delegate void CompleteDelegate(object key);

		private CountdownController.NowDelegate nowCallback;

		private static CountdownController instance;

		/// <summary>
		/// Scratch list that each pass refills with a snapshot of the keys. Callbacks can then add
		/// or remove countdowns without breaking enumeration of the dictionary.
		/// </summary>
		private List<object> activeCountdownKeys = new List<object>();

		private Dictionary<object, CountdownController.CountdownVO> activeCountDowns = new Dictionary<object, CountdownController.CountdownVO>();

		private float timeSinceLastUpdate;

		/// <summary>
		/// True while a pass runs. A nested UpdateAll call, such as CreateCountdown called from a
		/// callback, only raises updateCallDuplicated instead of re-entering the pass.
		/// </summary>
		private bool updating;

		/// <summary>
		/// Tells the running pass to stop after its current key and then start a fresh pass, so
		/// changes made by callbacks are picked up.
		/// </summary>
		private bool updateCallDuplicated;

		private void Update()
		{
			this.timeSinceLastUpdate += Time.deltaTime;
			// Example: at 60 fps deltaTime is about 0.0167, so the sixth frame reaches 0.1 and
			// runs a pass. The accumulator is only reset at the end of a completed pass, so while
			// no now callback is set every frame retries.
			if (this.timeSinceLastUpdate >= 0.1f)
			{
				this.UpdateAll();
			}
		}

		private void UpdateAll()
		{
			if (this.updating)
			{
				this.updateCallDuplicated = true;
				return;
			}
			if (this.nowCallback == null)
			{
				CountdownController.logger.Error("No now callback is set on countdown controller.");
				return;
			}
			this.updating = true;
			DateTime now = this.nowCallback();
			this.activeCountdownKeys.Clear();
			foreach (KeyValuePair<object, CountdownController.CountdownVO> current in this.activeCountDowns)
			{
				this.activeCountdownKeys.Add(current.Key);
			}
			for (int i = 0; i < this.activeCountdownKeys.Count; i++)
			{
				if (this.activeCountdownKeys[i] == null)
				{
					Logster.LogError(CountdownController.LOG_CATEGORY, "There is a null countdown key.");
				}
				else
				{
					object obj = this.activeCountdownKeys[i];
					// A key can be missing here if an earlier callback in the same pass destroyed
					// it after the snapshot was taken.
					if (!this.activeCountDowns.ContainsKey(obj))
					{
						Logster.LogWarning(CountdownController.LOG_CATEGORY, "Countdown key " + obj + " is missing");
					}
					else
					{
						CountdownController.CountdownVO countdownVO = this.activeCountDowns[obj];
						if (countdownVO.End <= now)
						{
							// The countdown is removed before its callbacks run. A complete
							// callback can therefore create a new countdown under the same key
							// without it being dropped, and IsCountdownActive already returns
							// false inside the callbacks.
							this.activeCountDowns.Remove(obj);
							if (countdownVO.UpdateCallback != null)
							{
								// A finished countdown gets one last update with zero time
								// remaining before its completion call.
								countdownVO.UpdateCallback(obj, TimeSpan.Zero);
							}
							if (countdownVO.CompleteCallback != null)
							{
								countdownVO.CompleteCallback(obj);
							}
							// Clears the delegate references so the finished record no longer
							// holds the callbacks.
							countdownVO.Dispose();
						}
						else if (countdownVO.UpdateCallback != null)
						{
							countdownVO.UpdateCallback(obj, countdownVO.End - now);
						}
						// Once a nested pass has been requested, the remaining keys are left to
						// the rerun at the end.
						if (this.updateCallDuplicated)
						{
							break;
						}
					}
				}
			}
			this.timeSinceLastUpdate = 0f;
			this.updating = false;
			if (this.updateCallDuplicated)
			{
				this.updateCallDuplicated = false;
				// The rerun takes a fresh snapshot, so countdowns added or removed by callbacks
				// are handled within the same frame.
				this.UpdateAll();
			}
		}

		public static void CreateCountdown(object key, DateTime end, CountdownController.UpdateTimeDelegate updateCallback, CountdownController.CompleteDelegate completeCallback = null)
		{
			CountdownController.Instance.CreateCountdownInternal(key, end, updateCallback, completeCallback);
		}

		public static void DestroyCountdown(object key)
		{
			CountdownController.Instance.DestroyCountdownInternal(key);
		}

		public static bool IsCountdownActive(object key)
		{
			return CountdownController.Instance.activeCountDowns.ContainsKey(key);
		}

		private void CreateCountdownInternal(object key, DateTime end, CountdownController.UpdateTimeDelegate updateCallback, CountdownController.CompleteDelegate completeCallback)
		{
			// An existing countdown with the same key is replaced without its complete callback
			// being invoked.
			if (this.activeCountDowns.ContainsKey(key))
			{
				this.activeCountDowns.Remove(key);
				Logster.LogWarning(CountdownController.LOG_CATEGORY, "Adding a second countdown with the same key. Deleting the previous." + key);
			}
			this.activeCountDowns.Add(key, new CountdownController.CountdownVO(end, updateCallback, completeCallback));
			// Runs a pass at once so the new countdown gets its first update straight away, or
			// completes immediately if its end is already past.
			this.UpdateAll();
		}

		private void DestroyCountdownInternal(object key)
		{
			if (!this.activeCountDowns.ContainsKey(key))
			{
				Logster.LogWarning(CountdownController.LOG_CATEGORY, "Destroying a key that doesn't exist." + key);
			}
			this.activeCountDowns.Remove(key);
		}

		public static CountdownController Instance
		{
			get
			{
				// Created on first access from any static method. Unity objects compare equal to
				// null once destroyed, so a destroyed instance is replaced by a new one with no
				// countdowns and no now callback.
				if (CountdownController.instance == null)
				{
					GameObject gameObject = new GameObject();
					gameObject.name = "CountdownController";
					CountdownController.instance = gameObject.AddComponent<CountdownController>();
				}
				return CountdownController.instance;
			}
		}

		/// <summary>
		/// Must be called on Instance before countdowns can advance. Until then, each pass logs an
		/// error and does nothing.
		/// </summary>
		public void SetNowCallback(CountdownController.NowDelegate nowCallback)
		{
			this.nowCallback = nowCallback;
		}

		private class CountdownVO
		{
			public readonly DateTime End;

			public CountdownController.UpdateTimeDelegate UpdateCallback;

			public CountdownController.CompleteDelegate CompleteCallback;

			public CountdownVO(DateTime end, CountdownController.UpdateTimeDelegate updateCallback, CountdownController.CompleteDelegate completeCallback)
			{
				this.End = end;
				this.UpdateCallback = updateCallback;
				this.CompleteCallback = completeCallback;
			}

			public void Dispose()
			{
				this.UpdateCallback = null;
				this.CompleteCallback = null;
			}
		}
	}
}
