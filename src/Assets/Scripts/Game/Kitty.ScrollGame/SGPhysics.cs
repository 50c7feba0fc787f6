/*
 * Finds the chunk objects a tool would act on at a screen point. Init must run first to capture
 * the camera, its frustum planes at that moment and the "Fishing" layer mask.
 * GetSelectionsFromScreenPoint uses a single raycast, or a ground-plane hit plus a sphere overlap
 * when the radius is positive. A candidate counts only if it lies in the captured frustum and
 * accepts the interaction, and Catch also pulls in each candidate's obstructions. The result is
 * true only when every collected object is a valid target. Selection and obstruction lookups are
 * replaceable delegates that default to the view's own SetSelection and Obstructions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.ScrollGame
{	
	public class SGPhysics : IDisposable
	{
		private const float RAYCAST_DIST = 2500f;

		private Action<ChunkObjectView, ChunkObjectSelection> selectionFunc;
		public Action<ChunkObjectView, ChunkObjectSelection> SelectionFunc{ get { return selectionFunc; } set { selectionFunc = value; } }

		private Func<ChunkObjectView, IEnumerable<ChunkObjectView>> getObstructionsFunc;
		public Func<ChunkObjectView, IEnumerable<ChunkObjectView>> GetObstructionsFunc{ get { return getObstructionsFunc; } set { getObstructionsFunc = value; } }
		
		private Camera gameCamera;
		/// <summary>
		/// The planes are computed once in Init, so the frustum test uses the camera pose from that
		/// moment.
		/// </summary>
		private Plane[] gameCameraPlane;
		private int gameLayerMask;
		/// <summary>
		/// A horizontal plane at y = 0, used by RadiusCheck to find where the ray meets the ground.
		/// </summary>
		private static Plane gamePlane = new Plane(Vector3.up, Vector3.zero);
		
		public SGPhysics()
		{
			selectionFunc = delegate(ChunkObjectView obj, ChunkObjectSelection selection)
			{
				obj.SetSelection(selection);
			};

			getObstructionsFunc = delegate(ChunkObjectView obj)
			{
				return obj.Obstructions;
			};
		}

		public void Init(Camera gameCamera)
		{
			this.gameCamera = gameCamera;
			gameCameraPlane = GeometryUtility.CalculateFrustumPlanes(gameCamera);
			gameLayerMask = LayerMask.GetMask("Fishing");
		}

		public void Dispose()
		{
		}
		
		public bool GetSelectionsFromScreenPoint(Vector3 screenPoint, SGToolInteraction interaction, float radius, out List<ChunkObjectView> chunkObjects, out Vector3 interactionWorldPos)
		{
			Ray screenRay = gameCamera.ScreenPointToRay(screenPoint);
			Vector3 viewPoint = gameCamera.ScreenToViewportPoint(screenPoint);
			// The point must lie within viewport 0 to 1 on both axes. For example, x = 1.2 is off
			// the right edge and fails.
			bool overScrollThenOut = (viewPoint.x >= 0);
			overScrollThenOut &= (viewPoint.x <= 1);
			overScrollThenOut &= (viewPoint.y >= 0);
			overScrollThenOut &= (viewPoint.y <= 1);

			switch (interaction)
			{
				case SGToolInteraction.Radar:
				case SGToolInteraction.Destroy:
				case SGToolInteraction.Catch:
					bool result = false;
					if (radius > 0f)
					{
						result = RadiusCheck(screenRay, interaction, radius, out chunkObjects, out interactionWorldPos);
					}
					else
					{
						result = SingleTargetCheck(screenRay, interaction, out chunkObjects, out interactionWorldPos);
					}

					// Off screen, the list is emptied and the result is false, but
					// interactionWorldPos keeps the computed point.
					if (!overScrollThenOut)
					{
						chunkObjects.Clear();
					}
					return result && overScrollThenOut;
				// Other interactions, such as Move, select nothing and are valid whenever the
				// point is on screen.
				default:
					chunkObjects = new List<ChunkObjectView>(0);
					interactionWorldPos = Vector3.zero;
					return overScrollThenOut;
			}
		}

		private bool SingleTargetCheck(Ray screenRay, SGToolInteraction interaction, out List<ChunkObjectView> chunkObjects, out Vector3 interactionWorldPos)
		{
			RaycastHit hitInfo;
			// The ray only hits colliders on the Fishing layer, within RAYCAST_DIST.
			if (Physics.Raycast(screenRay, out hitInfo, RAYCAST_DIST, gameLayerMask))
			{
				interactionWorldPos = hitInfo.point;

				ChunkObjectView chunkObject;
				if (CanBeTargeted(hitInfo.collider, interaction, out chunkObject))
				{
					chunkObjects = new List<ChunkObjectView>() { chunkObject };

					if (IncludeObstructions(interaction))
					{
						chunkObjects.AddRange(getObstructionsFunc.Invoke(chunkObject));
					}

					// One invalid object, even if it is an obstruction, rejects the whole
					// selection, while chunkObjects still holds every object found.
					foreach (ChunkObjectView obj in chunkObjects)
					{
						if (!IsValidTarget(obj, interaction))
						{
							return false;
						}
					}
					return true;
				}

			}

			chunkObjects = new List<ChunkObjectView>();
			interactionWorldPos = Vector3.zero;
			return false;
		}

		private bool RadiusCheck(Ray screenRay, SGToolInteraction interaction, float radius, out List<ChunkObjectView> chunkObjects, out Vector3 interactionWorldPos)
		{
			chunkObjects = new List<ChunkObjectView>();
			float enter;
			// Plane.Raycast fails when the ray runs parallel to the plane or points away from it.
			if (gamePlane.Raycast(screenRay, out enter))
			{
				interactionWorldPos = screenRay.GetPoint(enter);

				// No layer mask is passed here, so colliders on any layer are gathered and
				// filtered by CanBeTargeted.
				Collider[] colliders = Physics.OverlapSphere(interactionWorldPos, radius);
				if (colliders.Length == 0)
				{
					return false;
				}

				bool hitInvalid = false;
				foreach(Collider collider in colliders)
				{
					ChunkObjectView chunkObject;
					if (CanBeTargeted(collider, interaction, out chunkObject))
					{
						if (!chunkObjects.Contains(chunkObject))
						{
							chunkObjects.Add(chunkObject);
						}

						if (IncludeObstructions(interaction))
						{
							foreach (ChunkObjectView obstruction in getObstructionsFunc.Invoke(chunkObject))
							{
								if (!chunkObjects.Contains(obstruction))
								{
									chunkObjects.Add(obstruction);
								}
							}
						}

						// The whole accumulated list is rechecked on each hit. An invalid object
						// only sets a flag, so collection continues and the returned list holds
						// every candidate.
						foreach (ChunkObjectView obj in chunkObjects)
						{
							if (!IsValidTarget(obj, interaction))
							{
								hitInvalid = true;
							}
						}
					}
				}
				// For example, three colliders belonging to one valid object give a one-entry list
				// and a result of true.
				return !hitInvalid && chunkObjects.Count > 0;
			}

			interactionWorldPos = Vector3.zero;
			return false;
		}

		private bool CanBeTargeted(Collider collider, SGToolInteraction interaction, out ChunkObjectView chunkObject)
		{
			// The collider may sit on a child of the view, so the view is looked up through the
			// parents.
			chunkObject = collider.GetComponentInParent<ChunkObjectView>();
			return chunkObject != null && 
				GeometryUtility.TestPlanesAABB(gameCameraPlane, collider.bounds) &&
				chunkObject.CanBeTargeted(interaction);
		}

		private bool IsValidTarget(ChunkObjectView chunkObject, SGToolInteraction interaction)
		{
			return chunkObject.IsValidTarget(interaction);
		}

		private bool IncludeObstructions(SGToolInteraction interaction)
		{
			// Only Catch pulls in obstructions along with each target.
			return interaction == SGToolInteraction.Catch;
		}
	}
}
