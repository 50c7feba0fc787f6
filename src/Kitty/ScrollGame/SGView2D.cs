using System;
using System.Collections.Generic;
using Core.AssetManager;
using Kitty.GameStates.World.UI;
using TMPro;
using UnityEngine;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// The UI of a scroll game, made from the game's 2D view asset: GameView is the widget the 3D game shows through
	/// (the game camera's viewport is fitted to it); the tool buttons, made from the tool view prefab; the markers
	/// that follow the catchables whose reward is known; the score, the energy bar, the buttons (SGInteractors) and the
	/// start, end, out of energy and how to play popups.
	/// </summary>
	public class SGView2D : MonoBehaviour
	{
		[SerializeField]
		private UIWidget gameView;

		[SerializeField]
		private string ftueVideoId;

		[SerializeField, Space(5)]
		private SGToolView toolViewPrefab;

		[SerializeField]
		private Transform toolContainer;

		[SerializeField, Space(5)]
		private ChunkObjectMarker markerPrefab;

		[SerializeField]
		private Transform markerContainer;

		[SerializeField]
		private Transform catchableDooberTarget;

		[SerializeField, Space(5)]
		private TextMeshPro scoreLabel;

		[SerializeField]
		private SGEnergyFillbar energyFillbar;

		[SerializeField, Space(5)]
		private SGStartEndPopup startPopup;

		[SerializeField]
		private SGStartEndPopup endPopup;

		[SerializeField]
		private SGOutOfEnergyPopup outOfEnergyPopup;

		[SerializeField]
		private SGStartEndPopup howToPlayPopup;

		private readonly Dictionary<ChunkObjectView, ChunkObjectMarker> markers = new Dictionary<ChunkObjectView, ChunkObjectMarker>();
		private SGToolView[] toolViews = new SGToolView[0];
		private FTUEVideoModal ftueVideoModal;
		private long score;

		public UIWidget GameView
		{
			get { return gameView; }
		}

		public string FtueVideoId
		{
			get { return ftueVideoId; }
		}

		public Transform CatchableDooberTarget
		{
			get { return catchableDooberTarget; }
		}

		public SGToolView[] ToolViews
		{
			get { return toolViews; }
		}

		public SGInteractor[] Interactors
		{
			get { return GetComponentsInChildren<SGInteractor>(true); }
		}

		public void Init(SGData gameData)
		{
			score = gameData.GameModel.NumCatches;
			SetScoreLabel();
			HidePopup(startPopup);
			HidePopup(endPopup);
			HidePopup(outOfEnergyPopup);
			HidePopup(howToPlayPopup);
		}

		public void Dispose()
		{
			foreach (ChunkObjectMarker marker in markers.Values)
			{
				DestroyMarker(marker);
			}
			markers.Clear();
			CloseFTUEVideo();
		}

		/// <summary>Makes count tool buttons: the ones already in the tool container first, then copies of the prefab.</summary>
		public void CreateToolViews(int count)
		{
			Transform container = toolContainer != null ? toolContainer : transform;
			List<SGToolView> views = new List<SGToolView>(container.GetComponentsInChildren<SGToolView>(true));
			while (views.Count > count)
			{
				SGToolView extra = views[views.Count - 1];
				views.RemoveAt(views.Count - 1);
				extra.gameObject.SetActive(false);
			}
			while (views.Count < count && toolViewPrefab != null)
			{
				SGToolView view = UnityEngine.Object.Instantiate(toolViewPrefab, container, false);
				view.gameObject.SetActive(true);
				views.Add(view);
			}
			toolViews = views.ToArray();
			UIGrid grid = container.GetComponent<UIGrid>();
			if (grid != null)
			{
				grid.Reposition();
			}
		}

		/// <summary>Shows a marker following the chunk object with what it holds (an existing marker is shown again).</summary>
		public ChunkObjectMarker CreateChunkObjectMarker(ChunkObjectView objectView, Camera gameCamera, CatchableVO catchableVO)
		{
			ChunkObjectMarker marker;
			if (!markers.TryGetValue(objectView, out marker))
			{
				if (markerPrefab == null)
				{
					return null;
				}
				marker = UnityEngine.Object.Instantiate(markerPrefab, markerContainer != null ? markerContainer : transform, false);
				markers[objectView] = marker;
			}
			marker.Init(objectView.transform, gameCamera, catchableVO);
			marker.PlayAnimIntro();
			return marker;
		}

		public ChunkObjectMarker TryGetChunkObjectMarker(ChunkObjectView objectView)
		{
			ChunkObjectMarker marker;
			return markers.TryGetValue(objectView, out marker) ? marker : null;
		}

		public void DestroyChunkObjectMarker(ChunkObjectView objectView)
		{
			ChunkObjectMarker marker;
			if (markers.TryGetValue(objectView, out marker))
			{
				markers.Remove(objectView);
				DestroyMarker(marker);
			}
		}

		/// <summary>Adds caught points to the score.</summary>
		public void UpdateScoreLabel(int delta)
		{
			score += delta;
			SetScoreLabel();
		}

		public void SetEnergyFillbar(float energy)
		{
			if (energyFillbar != null)
			{
				energyFillbar.SetFillbar(energy);
			}
		}

		/// <summary>Shows the start popup, which calls onComplete when dismissed; with none, calls it at once.</summary>
		public bool TryShowStartPopup(Action onComplete)
		{
			return TryShowPopup(startPopup, onComplete, score);
		}

		public bool TryShowEndPopup(Action onComplete, long points)
		{
			return TryShowPopup(endPopup, onComplete, points);
		}

		public void ShowHowToPlay(Action onComplete)
		{
			TryShowPopup(howToPlayPopup, onComplete, score);
		}

		/// <summary>Offers to buy energy: onPurchase after a purchase, onComplete when dismissed; with no popup, onComplete at once.</summary>
		public bool TryShowOutOfEnergyPopup(SGScriptableObject gameDef, Action onPurchase, Action onComplete, long points)
		{
			if (outOfEnergyPopup == null)
			{
				Call(onComplete);
				return false;
			}
			outOfEnergyPopup.Show(gameDef, onPurchase, onComplete, points);
			return true;
		}

		/// <summary>Plays the game's FTUE video over the game, if that video exists.</summary>
		public bool TryShowFTUEVideo(string videoId)
		{
			if (string.IsNullOrEmpty(videoId) || ftueVideoModal != null || !FTUEVideoModal.ValidateVideo(videoId))
			{
				return false;
			}
			GameObject modalObject;
			if (!AssetManager.Instance.TryInstantiate(FTUEVideoModal.ASSET_ID, out modalObject))
			{
				return false;
			}
			modalObject.transform.SetParent(transform, false);
			ftueVideoModal = modalObject.GetComponent<FTUEVideoModal>();
			if (ftueVideoModal == null)
			{
				UnityEngine.Object.Destroy(modalObject);
				return false;
			}
			if (!ftueVideoModal.Init(videoId, CloseFTUEVideo))
			{
				CloseFTUEVideo();
				return false;
			}
			return true;
		}

		private void CloseFTUEVideo()
		{
			if (ftueVideoModal != null)
			{
				ftueVideoModal.Dispose();
				UnityEngine.Object.Destroy(ftueVideoModal.gameObject);
				ftueVideoModal = null;
			}
		}

		private void SetScoreLabel()
		{
			if (scoreLabel != null)
			{
				scoreLabel.text = score.ToString();
			}
		}

		private static bool TryShowPopup(SGStartEndPopup popup, Action onComplete, long points)
		{
			if (popup == null)
			{
				Call(onComplete);
				return false;
			}
			popup.Show(onComplete, points);
			return true;
		}

		private static void HidePopup(SGStartEndPopup popup)
		{
			if (popup != null)
			{
				popup.gameObject.SetActive(false);
			}
		}

		private static void DestroyMarker(ChunkObjectMarker marker)
		{
			if (marker != null)
			{
				marker.Dispose();
				UnityEngine.Object.Destroy(marker.gameObject);
			}
		}

		private static void Call(Action action)
		{
			if (action != null)
			{
				action();
			}
		}
	}
}
