/*
 * Keeps a UI object over a world object. Each LateUpdate projects the target position plus an
 * offset through the world camera, or the narrative camera when the world camera is off, into UI
 * camera space, then flattens z.
 */
using Kitty.GameStates.World;
using UnityEngine;

namespace Kitty.Utils
{
	public class AutoFollowPositionUI : MonoBehaviour
	{
		private GameObject followTarget;

		private Vector3 worldSpaceFollowOffset;

		private Transform cachedTransform;

		public Transform CachedTransform
		{
			get
			{
				if ((Object)cachedTransform == (Object)null)
				{
					cachedTransform = base.transform;
				}
				return cachedTransform;
			}
		}

		public GameObject FollowTarget
		{
			get
			{
				return followTarget;
			}
			set
			{
				followTarget = value;
				// Positions at once on assignment instead of waiting for the next LateUpdate.
				UpdatePosition();
			}
		}

		public Vector3 WorldSpaceFollowOffset
		{
			get
			{
				return worldSpaceFollowOffset;
			}
			set
			{
				worldSpaceFollowOffset = value;
			}
		}

		public void LateUpdate()
		{
			UpdatePosition();
		}

		private void UpdatePosition()
		{
			// With no target the object keeps its last position.
			if (!((Object)followTarget == (Object)null))
			{
				UnityEngine.Camera camera = (WorldCamera.ActiveInstance.Camera.enabled ? WorldCamera.ActiveInstance.Camera : NarrativeCamera.ActiveInstance.Camera);
				NGUIMath.OverlayPosition(CachedTransform, followTarget.transform.position + worldSpaceFollowOffset, camera, KittyUICamera.ActiveInstance);
				Vector3 position = CachedTransform.position;
				// The overlay position is kept but z is forced to 0.
				position.z = 0f;
				CachedTransform.position = position;
			}
		}
	}
}
