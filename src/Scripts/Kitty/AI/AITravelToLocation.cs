/*
 * Walks the agent to a target transform and, when no direct path exists, routes it through portals
 * between grids. OnNoPathAvailable looks up the grids that hold the agent and the target, then
 * picks the target grid's closest portal as the arrival point and the current grid's closest
 * portal as the walk target. On reaching that portal, OnTargetReached switches parentGrid, moves
 * the transform onto the target portal and restarts travel from there. Pausing saves the target
 * and stops the nav agent. Resuming restarts the path, either on the next A* graph update or at
 * once.
 */
using Kitty.Managers;
using UnityEngine;
using Kitty.AspectedMonoBehaviours;
using Kitty.GameStates.World;

namespace Kitty.AI
{
	[RequireComponent(typeof(AINavAgent))]
	public class AITravelToLocation : AIBasePathing
	{
		private Grid targetGrid;
		private Cell targetPortal;
		private Cell sourcePortal;
		
		private Transform targetLocation;
		private Transform resumeMotionTarget;
		
		public override void Init(Grid grid)
		{
			base.Init(grid);
		}

		public override void Dispose()
		{
			base.Dispose();
		}
		
		/// <summary>
		/// The grid switch and move only happen while a portal hop is in progress, which means
		/// targetGrid and targetPortal were set by OnNoPathAvailable.
		/// </summary>
		protected override void OnTargetReached()
		{
			base.OnTargetReached();
			sourcePortal = null;
			if (targetGrid != null && targetPortal != null)
			{
				// The grid is switched before moving so that later portal lookups and pathing use
				// the destination grid.
				parentGrid = targetGrid;
				cachedTransform.position = targetPortal.Position;
				// SetTargetLocation clears targetGrid and targetPortal, so the next arrival does
				// not move the agent again. It also starts a fresh path from the portal to the
				// original target.
				SetTargetLocation(targetLocation);  // Kind of a hack to get this behavior to continue
			}
		}

		protected override void OnNoPathAvailable()
		{
			// Both grids are recomputed from live positions through the loaded world, so this
			// needs CurrentWorld and a non-null targetLocation.
			targetGrid = WorldManager.CurrentWorld.GetGridContainingPosition(targetLocation.position);
			parentGrid = WorldManager.CurrentWorld.GetGridContainingPosition(cachedTransform.position);
			// When either grid is missing or has no portals, travel ends as if the target were
			// reached.
			if (parentGrid == null || targetGrid == null || !parentGrid.HasPortals() || !targetGrid.HasPortals())
			{
				OnTargetReached();
				return;
			}
			
			if (!targetGrid.GetClosestNavigablePortal(targetLocation.position, out targetPortal))
			{
				OnTargetReached();
				return;
			}
			
			TravelToClosestPortal();
		}

		/// <summary>
		/// Returns false without starting a path when the current grid has no navigable portal.
		/// </summary>
		private bool TravelToClosestPortal()
		{
			sourcePortal = null;
			if (parentGrid.GetClosestNavigablePortal(cachedTransform.position, out sourcePortal))
			{
				navAgent.TargetPosition = sourcePortal.Position;
				navAgent.StartPathing();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Resets all portal state, so a new target always first tries a direct path. Portal
		/// routing only begins if the nav agent later reports no path.
		/// </summary>
		public void SetTargetLocation(Transform target)
		{
			targetGrid = null;
			targetPortal = null;
			sourcePortal = null;
			
			targetLocation = target;
			if (targetLocation == null)
			{
				navAgent.CancelPathing();
				return;
			}
			
			navAgent.TargetPosition = target.position;
			navAgent.StartPathing();
		}
		
		// Essentially pauses path motion, but keeps rotation orientation!
		public void OnPauseMotion()
		{
			// Only pauses a moving agent, so repeated pauses do not overwrite resumeMotionTarget.
			if (!navAgent.CanMove)
				return;
			
			resumeMotionTarget = targetLocation;
			navAgent.CanMove = false;
			navAgent.CancelPathing();
		}

		public void OnResumeMotion()
		{
			if (navAgent.CanMove)
				return;

			// Removing the handler before adding it keeps exactly one subscription, however often
			// this is called.
			AstarPath.OnGraphsUpdated -= OnCanResumMotion;
			AstarPath.OnGraphsUpdated += OnCanResumMotion;
		}
		
		public void OnResumeMotionNoWait()
		{
			if (navAgent.CanMove)
				return;
			
			// The argument is unused by the handler, so null is passed.
			OnCanResumMotion(null);
		}

		private void OnCanResumMotion(AstarPath path)
		{
			// The handler unsubscribes itself, so it runs once per resume.
			AstarPath.OnGraphsUpdated -= OnCanResumMotion;
			navAgent.CanMove = true;
			// A pending portal hop resumes toward the closest portal from the current position,
			// which may differ from the portal chosen earlier.
			if (sourcePortal != null)
			{
				TravelToClosestPortal();
			}
			else
			{
				// Relies on resumeMotionTarget having been captured by OnPauseMotion.
				navAgent.TargetPosition = resumeMotionTarget.position;
				navAgent.StartPathing();
			}
		}

	}
}
