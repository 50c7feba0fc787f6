/*
 * Builds one chunk of the scrolling level. It moves the chunk to the spawn point and instantiates
 * a view for each catchable and obstacle in the chunk definition. Catchables the chunk model lists
 * as caught or removed, and obstacles it lists as destroyed, are left out. Every view gets
 * RemoveChunkObject as a callback, so it can have itself destroyed and dropped from chunkObjects
 * by Guid. Dispose destroys whatever views remain.
 */
using System;
using System.Collections.Generic;
using Core.AssetManager;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Kitty.ScrollGame
{
	public class ChunkView : MonoBehaviour
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<ChunkView>();

		public int ChunkId { get; private set; }
		public float Width { get; private set; }

		private List<ChunkObjectView> chunkObjects = new List<ChunkObjectView>();
		public List<ChunkObjectView> ChunksObjects { get { return chunkObjects; } }

		public void Init(ChunkDef chunkDef, ChunkModel chunkModel, Vector3 spawnPoint)
		{
			ChunkId = chunkModel.Id;
			Width = chunkDef.Width;

			transform.position = spawnPoint;

			// Spawn Catchables
			IDictionary<string, CatchableDef> catchables = chunkDef.Catchables;

			foreach (string catchableId in catchables.Keys)
			{
				// Skipping these means a chunk rebuilt from the same model does not bring back
				// objects that were already caught or removed.
				if (chunkModel.CaughtCatchables.Contains(catchableId) || chunkModel.RemovedCatchables.Contains(catchableId))
				{
					continue;
				}

				CatchableVO catchableVO = new CatchableVO();
				SGCatchableReward sgCatchableReward = chunkModel.GetReward(catchableId);

				// Without a reward the view still spawns, with a VO whose item fields are left
				// unset.
				if (sgCatchableReward != null)
				{
					catchableVO.ItemId = sgCatchableReward.ItemId;
					catchableVO.ItemAmount = sgCatchableReward.Quantity;
				}

				GameObject prefab;
				bool success = AssetManager.Instance.TryInstantiate(catchables[catchableId].AssetId, out prefab);

				if (success)
				{
					CatchableView catchableView = prefab.GetComponent<CatchableView>();

					if (catchableView != null)
					{
						catchableView.gameObject.SetActive(true);
						catchableView.transform.SetParent(transform, false);
						catchableView.Init(ChunkId, catchableId, RemoveChunkObject, catchableVO, catchables[catchableId]);
						chunkObjects.Add(catchableView);
						continue;
					}
				}

				// Reached only when instantiation failed or the prefab has no CatchableView,
				// because a successful spawn ends with continue.
				logger.Error("Failed to load catchable asset with ID {0}", catchables[catchableId].AssetId);
			}

#region Spawn Obstacles
			foreach (KeyValuePair<string, ObstacleDef> kvPair in chunkDef.Obstacles)
			{
				if (chunkModel.DestroyedDebris.Contains(kvPair.Key))
				{
					continue;
				}

				GameObject prefab;
				bool success = AssetManager.Instance.TryInstantiate(kvPair.Value.AssetId, out prefab);

				if (success)
				{
					ObstacleView obstacleView = prefab.GetComponent<ObstacleView>();

					if (obstacleView != null)
					{
						obstacleView.gameObject.SetActive(true);
						obstacleView.transform.SetParent(transform.transform, false);
						obstacleView.Init(ChunkId, kvPair.Key, RemoveChunkObject, kvPair.Value);
						chunkObjects.Add(obstacleView);
						continue;
					}
				}

				logger.Error("Failed to load catchable asset with ID {0}", kvPair.Value.AssetId);
			}
#endregion
		}

		public void Dispose()
		{
			// Dispose leaves chunkObjects null, so the view can't be reused afterwards: Init,
			// RemoveChunkObject or a second Dispose would throw.
			for (int i = 0; i < chunkObjects.Count; ++i)
			{
				chunkObjects[i].Dispose();
				Object.Destroy(chunkObjects[i].gameObject);
			}

			chunkObjects.Clear();
			chunkObjects = null;
		}

		private void RemoveChunkObject(string guid)
		{
			// Only the first view with the matching Guid is removed; an unknown Guid changes
			// nothing.
			for (int i = 0; i < chunkObjects.Count; ++i)
			{
				if (chunkObjects[i].Guid == guid)
				{
					chunkObjects[i].Dispose();
					Object.Destroy(chunkObjects[i].gameObject);
					chunkObjects.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Gives the edge on the positive x side, treating the transform as the chunk's center: x
		/// 10 and Width 4 give 12.
		/// </summary>
		public float TailPosition
		{
			get { return transform.position.x + 0.5f * Width; }
		}
	}
}
