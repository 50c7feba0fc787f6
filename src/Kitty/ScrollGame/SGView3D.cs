using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// The 3D part of a scroll game (in the game's 3D scene or view): the game camera, the character, and the chunks of
	/// the game model laid out one after another along x under the chunk container, which moves left as the game
	/// scrolls. Chunks the model adds are shown as they come; chunks it drops are removed once they have scrolled past
	/// the despawn point behind the start of the view.
	/// </summary>
	public class SGView3D : MonoBehaviour
	{
		private const float CHUNK_DESPAWN_X = -5.0f;

		[SerializeField]
		private Camera gameCamera;

		[SerializeField]
		private SGCharacter gameCharacter;

		[SerializeField]
		private Transform chunkContainer;

		private readonly List<ShownChunk> shownChunks = new List<ShownChunk>();
		private SGData gameData;
		private IRadiusIndicator radiusIndicator;
		private SGRendererScroller[] scrollers = new SGRendererScroller[0];
		private Vector3 containerOrigin;
		private float scrolled;
		private float nextChunkX;

		private class ShownChunk
		{
			public int Id;
			public float Left;
			public float Width;
			public ChunkView View;
		}

		public Camera GameCamera
		{
			get { return gameCamera; }
		}

		public SGCharacter GameCharacter
		{
			get { return gameCharacter; }
		}

		public void Init(SGData gameData, SGView2D view2D)
		{
			this.gameData = gameData;
			if (chunkContainer == null)
			{
				chunkContainer = transform;
			}
			containerOrigin = chunkContainer.localPosition;
			scrolled = 0f;
			nextChunkX = -gameData.GameModel.ChunkDist;
			radiusIndicator = GetComponentsInChildren<MonoBehaviour>(true).OfType<IRadiusIndicator>().FirstOrDefault();
			scrollers = GetComponentsInChildren<SGRendererScroller>(true);
			HideRadiusIndicator();
			SyncChunks();
		}

		public void Dispose()
		{
			foreach (ShownChunk chunk in shownChunks)
			{
				DestroyChunk(chunk);
			}
			shownChunks.Clear();
			HideRadiusIndicator();
			if (chunkContainer != null)
			{
				chunkContainer.localPosition = containerOrigin;
			}
			gameData = null;
		}

		/// <summary>Scrolls the game on by a distance.</summary>
		public void UpdateScroll(float distance)
		{
			scrolled += distance;
			chunkContainer.localPosition = containerOrigin - Vector3.right * scrolled;
			foreach (SGRendererScroller scroller in scrollers)
			{
				scroller.UpdateScroll(distance);
			}
			SyncChunks();
		}

		/// <summary>The catchables of the chunks shown (only those in the game camera's view when onlyOnScreen).</summary>
		public IEnumerable<CatchableView> GetAllCatchableViews(bool onlyOnScreen)
		{
			return shownChunks
				.Where(chunk => chunk.View != null)
				.SelectMany(chunk => chunk.View.ChunksObjects.OfType<CatchableView>())
				.Where(view => view != null && view.gameObject.activeInHierarchy && (!onlyOnScreen || IsOnScreen(view.transform.position)))
				.ToList();
		}

		public void ShowRadiusIndicator(Vector3 position, float radius)
		{
			if (radiusIndicator != null)
			{
				radiusIndicator.Radius = radius;
				radiusIndicator.Position = position;
				radiusIndicator.Active = true;
			}
		}

		public void HideRadiusIndicator()
		{
			if (radiusIndicator != null)
			{
				radiusIndicator.Active = false;
			}
		}

		private bool IsOnScreen(Vector3 position)
		{
			if (gameCamera == null)
			{
				return true;
			}
			Vector3 viewport = gameCamera.WorldToViewportPoint(position);
			return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
		}

		private void SyncChunks()
		{
			if (gameData == null)
			{
				return;
			}
			IList<ChunkModel> models = gameData.GameModel.Chunks;
			HashSet<int> modelIds = new HashSet<int>(models.Select(model => model.Id));
			for (int i = shownChunks.Count - 1; i >= 0; i--)
			{
				ShownChunk chunk = shownChunks[i];
				if (!modelIds.Contains(chunk.Id) && chunk.Left + chunk.Width - scrolled < CHUNK_DESPAWN_X)
				{
					DestroyChunk(chunk);
					shownChunks.RemoveAt(i);
				}
			}
			HashSet<int> shownIds = new HashSet<int>(shownChunks.Select(chunk => chunk.Id));
			IDictionary<string, ChunkDef> defs = null;
			foreach (ChunkModel model in models)
			{
				if (shownIds.Contains(model.Id))
				{
					continue;
				}
				defs = defs ?? gameData.GameDef.Chunks;
				ChunkDef def;
				if (!defs.TryGetValue(model.DefId, out def))
				{
					continue;
				}
				GameObject chunkObject = new GameObject("Chunk" + model.Id);
				chunkObject.transform.SetParent(chunkContainer, false);
				ChunkView view = chunkObject.AddComponent<ChunkView>();
				Vector3 spawnPoint = chunkContainer.TransformPoint(new Vector3(nextChunkX + 0.5f * def.Width, 0f, 0f));
				view.Init(def, model, spawnPoint);
				shownChunks.Add(new ShownChunk { Id = model.Id, Left = nextChunkX, Width = def.Width, View = view });
				nextChunkX += def.Width;
			}
		}

		private static void DestroyChunk(ShownChunk chunk)
		{
			if (chunk.View != null)
			{
				chunk.View.Dispose();
				Object.Destroy(chunk.View.gameObject);
				chunk.View = null;
			}
		}
	}
}
