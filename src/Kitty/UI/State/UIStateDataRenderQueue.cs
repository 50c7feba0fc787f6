/*
 * Keeps the render queue of a renderer's shared material for one UI state, storing -1 when there
 * is no material, and writes it back when the state is shown.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	/// <summary>The render queue of a renderer's material.</summary>
	[Serializable]
	public class UIStateDataRenderQueue : UIStateData
	{
		[SerializeField] private int renderQueue;

		public override Type ComponentType { get { return typeof(Renderer); } }

		public override void StoreStateData(GameObject targetObject)
		{
			Renderer renderer = targetObject.GetComponent<Renderer>();
			renderQueue = renderer.sharedMaterial != null ? renderer.sharedMaterial.renderQueue : -1;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			Renderer renderer = targetObject.GetComponent<Renderer>();
			if (renderer.sharedMaterial != null)
			{
				// Setting it through renderer.material makes Unity give this renderer its own
				// material instance, so renderers sharing the original keep their queue.
				renderer.material.renderQueue = renderQueue;
			}
		}
	}
}
