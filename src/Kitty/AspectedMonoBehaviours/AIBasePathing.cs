using Kitty.AI;
using Kitty.GameStates.World;
using UnityEngine;

namespace Kitty.AspectedMonoBehaviours
{
	/// <summary>
	/// Base of the behaviours that steer an AINavAgent on a grid (wandering, travelling to a spot). Subclasses pick
	/// destinations; they hear when the agent reaches its target or finds no path.
	/// </summary>
	[RequireComponent(typeof(AINavAgent))]
	public abstract class AIBasePathing : MonoBehaviour
	{
		protected AINavAgent navAgent;
		protected Grid parentGrid;
		protected Transform cachedTransform;

		public Grid ParentGrid
		{
			get { return parentGrid; }
		}

		public virtual void Init(Grid grid)
		{
			parentGrid = grid;
			cachedTransform = transform;

			navAgent = GetComponent<AINavAgent>();
			if (navAgent == null)
			{
				navAgent = gameObject.AddComponent<AINavAgent>();
			}

			navAgent.Init();
			navAgent.OnTargetReachedCallback = OnTargetReached;
			navAgent.OnNoPathAvailableCallback = OnNoPathAvailable;
		}

		public virtual void Dispose()
		{
			if (navAgent != null)
			{
				navAgent.Dispose();
			}

			parentGrid = null;
		}

		protected virtual void OnTargetReached()
		{
		}

		protected virtual void OnNoPathAvailable()
		{
		}
	}
}
