using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Kitty.AI
{
	/// <summary>
	/// Walks its object along the pathfinding grid graph. Set TargetPosition and call StartPathing: a path is asked
	/// of the object's Seeker, then followed at Speed (units a second), the object turning to face where it goes.
	/// OnTargetReachedCallback is called at the end of the path, OnNoPathAvailableCallback when no path was found.
	/// CanMove pauses the walk without forgetting the path.
	/// </summary>
	public class AINavAgent : MonoBehaviour
	{
		[Tooltip("Walking speed in units a second")]
		[SerializeField]
		private float speed = 1f;

		[Tooltip("How close to a path point counts as reaching it")]
		[SerializeField]
		private float pickNextWaypointDistance = 0.05f;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AINavAgent>();

		private Seeker seeker;
		private List<Vector3> path;
		private int waypoint;
		private bool pathing;

		public Action OnTargetReachedCallback;
		public Action OnNoPathAvailableCallback;

		public float Speed
		{
			get { return speed; }
			set { speed = value; }
		}

		public Vector3 TargetPosition { get; set; }

		public bool CanMove { get; set; }

		/// <summary>
		/// Whether the agent is looking for or following a path.
		/// </summary>
		public bool IsPathing
		{
			get { return pathing; }
		}

		public void Init()
		{
			seeker = GetComponent<Seeker>();
			if (seeker == null)
			{
				seeker = gameObject.AddComponent<Seeker>();
			}

			CanMove = true;
		}

		public void Dispose()
		{
			CancelPathing();
			OnTargetReachedCallback = null;
			OnNoPathAvailableCallback = null;
		}

		/// <summary>
		/// Asks for a path from where the object is to TargetPosition and starts following it once found.
		/// </summary>
		public void StartPathing()
		{
			if (seeker == null)
			{
				Init();
			}

			CancelPathing();
			pathing = true;

			if (AstarPath.active == null)
			{
				logger.Warn("No pathfinding graph; {0} cannot walk.", name);
				OnPathComplete(null);
				return;
			}

			seeker.StartPath(transform.position, TargetPosition, OnPathComplete);
		}

		/// <summary>
		/// Stops walking and drops the path (and any path still being searched).
		/// </summary>
		public void CancelPathing()
		{
			if (seeker != null)
			{
				seeker.CancelCurrentPathRequest();
			}

			path = null;
			waypoint = 0;
			pathing = false;
		}

		private void OnPathComplete(Path completed)
		{
			if (!pathing)
			{
				return;
			}

			if (completed == null || completed.error || completed.vectorPath == null || completed.vectorPath.Count == 0)
			{
				pathing = false;
				if (OnNoPathAvailableCallback != null)
				{
					OnNoPathAvailableCallback();
				}
				return;
			}

			path = new List<Vector3>(completed.vectorPath);
			waypoint = 0;
		}

		private void Update()
		{
			if (!pathing || path == null || !CanMove)
			{
				return;
			}

			float step = speed * Time.deltaTime;
			Vector3 position = transform.position;

			while (waypoint < path.Count)
			{
				Vector3 next = path[waypoint];
				next.y = position.y;
				float distance = Vector3.Distance(position, next);

				if (distance <= pickNextWaypointDistance)
				{
					waypoint++;
					continue;
				}

				Vector3 direction = (next - position) / distance;
				if (direction != Vector3.zero)
				{
					transform.rotation = Quaternion.LookRotation(direction);
				}

				transform.position = Vector3.MoveTowards(position, next, step);
				return;
			}

			pathing = false;
			path = null;
			if (OnTargetReachedCallback != null)
			{
				OnTargetReachedCallback();
			}
		}
	}
}
