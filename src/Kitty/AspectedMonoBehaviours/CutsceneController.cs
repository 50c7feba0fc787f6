/*
 * Plays cutscene prefabs by asset id and reports when each one ends. Play records an entry before
 * the asynchronous load starts. OnLoaded then instantiates the prefab, parents it here and plays
 * its Cutscene. Finish runs on the cutscene's end, on a load error or when the prefab has no
 * Cutscene; it removes the entry, frees it through Release and calls the callback. Dispose
 * releases every entry without calling back. Membership in the running list decides whether a late
 * load or finish still counts.
 */
using System;
using System.Collections.Generic;
using CinemaDirector;
using Core.AssetManager;
using UnityEngine;

namespace Kitty.AspectedMonoBehaviours
{
	/// <summary>
	/// Plays the world's cutscenes: Play loads a cutscene prefab by asset id, puts it under the world and plays it,
	/// calling back when it has finished; the instance and its assets are freed then (or on Dispose).
	/// </summary>
	public class CutsceneController : MonoBehaviour
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<CutsceneController>();

		private class Running
		{
			public string AssetId;
			public GameObject Instance;
			public AssetLoadProxy LoadProxy;
			public Action OnComplete;
		}

		private readonly List<Running> running = new List<Running>();

		public bool IsPlaying
		{
			get { return running.Count > 0; }
		}

		public void Play(string cutsceneAssetId, Action onComplete = null)
		{
			Running entry = new Running { AssetId = cutsceneAssetId, OnComplete = onComplete };
			running.Add(entry);

			entry.LoadProxy = AssetManager.Instance.LoadAssetAsync(cutsceneAssetId, proxy => OnLoaded(entry), error =>
			{
				logger.Error("Cutscene '{0}' could not be loaded.", cutsceneAssetId);
				Finish(entry);
			});
		}

		public void Dispose()
		{
			// Iterates over a copy, and the Clear afterwards drops the entries without running
			// their callbacks.
			foreach (Running entry in running.ToArray())
			{
				Release(entry);
			}

			running.Clear();
		}

		private void OnLoaded(Running entry)
		{
			// A load that completes after Dispose or Finish removed the entry is ignored, so
			// nothing is instantiated for it.
			if (!running.Contains(entry))
			{
				return;
			}

			entry.Instance = AssetManager.Instance.Instantiate<GameObject>(entry.AssetId);
			Cutscene cutscene = entry.Instance != null ? entry.Instance.GetComponentInChildren<Cutscene>() : null;
			if (cutscene == null)
			{
				logger.Error("Cutscene asset '{0}' has no cutscene.", entry.AssetId);
				Finish(entry);
				return;
			}

			// Passing false keeps the prefab's local layout under this controller instead of its
			// world position.
			entry.Instance.transform.SetParent(transform, false);
			cutscene.CutsceneFinished += (sender, args) => Finish(entry);
			cutscene.Play();
		}

		private void Finish(Running entry)
		{
			// Remove returns false when the entry has already finished or been disposed, so each
			// callback runs at most once.
			if (!running.Remove(entry))
			{
				return;
			}

			// The callback is read before Release and run last, so by then the entry is out of the
			// list and IsPlaying counts only the other cutscenes.
			Action callback = entry.OnComplete;
			Release(entry);

			if (callback != null)
			{
				callback();
			}
		}

		private void Release(Running entry)
		{
			if (entry.Instance != null)
			{
				Destroy(entry.Instance);
				entry.Instance = null;
			}

			if (entry.LoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(entry.LoadProxy.LoadId);
				entry.LoadProxy = null;
			}
		}
	}
}
