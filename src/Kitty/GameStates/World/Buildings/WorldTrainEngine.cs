/*
 * Train engine part that keeps its parent train and tints all materials of its skinned mesh. Init
 * must run before SetColor, which uses the renderer fetched there.
 */
using Kitty.Services;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class WorldTrainEngine : MonoBehaviour
	{
		private WorldTrain parentTrain;
		private SkinnedMeshRenderer meshRenderer;

		public void Init(WorldTrain parentTrain)
		{
			this.parentTrain = parentTrain;
			this.meshRenderer = GetComponent<SkinnedMeshRenderer>();
		}

		public void SetColor(Color color)
		{
			// The materials property returns this renderer's own material instances, so the tint
			// does not change shared materials.
			foreach (Material material in this.meshRenderer.materials)
			{
				material.SetColor("_tint", color);
			}
		}

		public WorldTrain ParentTrain
		{
			get
			{
				return this.parentTrain;
			}
		}
	}
}
