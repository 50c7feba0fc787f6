/*
 * Keeps the agent wandering inside its parent grid. On init, on arrival and when no path exists, a
 * randomly chosen walkable cell of parentGrid becomes the nav agent's target position.
 */
using Core.Extensions;
using Kitty.AspectedMonoBehaviours;
using Kitty.GameStates.World;
using Kitty.Managers;
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.AI
{
    [RequireComponent(typeof(AINavAgent))]
    public class AIWanderInGrid : AIBasePathing
    {
	    public override void Init(Grid grid)
	    {
		    base.Init(grid);
		    SetRandomDestination();
		    navAgent.StartPathing();
	    }

	    public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnTargetReached()
        {
	        SetRandomDestination();
        }

        protected override void OnNoPathAvailable()
        {
	        SetRandomDestination();
        }

		private void SetRandomDestination()
		{
			// Each try reshuffles all walkable cells and returns on the first hit. If every try
			// finds none, TargetPosition keeps its previous value.
			const int maxTries = 50;

			Cell cell;
			int tries = 0;
			while (++tries <= maxTries)
			{
				if (GetRandomWalkableCellOnGrid(out cell))
				{
					navAgent.TargetPosition = cell.Position;
					return;
				}
			}
		}

		private bool GetRandomWalkableCellOnGrid(out Cell cell)
		{
			IEnumerable<ICell> walkableCells = parentGrid.GetCellsWithFlag(Cell.CellFlags.WALKABLE);
			// Ordering by a random key shuffles the whole set on every call, so the cost grows
			// with the number of walkable cells.
			walkableCells = walkableCells.OrderBy(_ => UnityEngine.Random.value);

			// The cells must be Cell instances for the cast. The result is null only when the grid
			// has no walkable cells.
			cell = walkableCells.Cast<Cell>().FirstOrDefault();
			return cell != null;
		}
    }
}
