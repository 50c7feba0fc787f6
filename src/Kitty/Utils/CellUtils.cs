using System.Collections.Generic;
using UnityEngine;
using Kitty.GameStates.World;

namespace Kitty.Utils
{
    public static class CellUtils
    {
        /// <summary>
        /// Converts the row-major index into a 1x1 rect. For example, index 7 in a width-4 grid
        /// gives (3, 1).
        /// </summary>
        public static Rect GetGridSpaceBounds(ICell cell)
        {
            int x = cell.Index % cell.ParentGrid.Width;
            int y = cell.Index / cell.ParentGrid.Width;

            return new Rect(x, y, 1, 1);
        }

        /// <summary>
        /// Whether the provided cell has the specified flag set.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="flag">The flag.</param>
        public static bool IsFlagSet(ICell cell, Cell.CellFlags flag)
        {
            // True when any bit of flag is set, so a combined flag matches on either of its bits.
            return ((cell.Flags & flag) != 0);
        }

        /// <summary>
        /// A comparer to be used in sorting cells to display walkable cells first.
        /// </summary>
        public static int WalkabilitySorter(ICell a, ICell b)
        {
            Cell.CellFlags checkFlag = Cell.CellFlags.WALKABLE;
            bool isXWalkable = IsFlagSet(a, checkFlag);
            bool isYWalkable = IsFlagSet(b, checkFlag);

            if (isXWalkable && !isYWalkable)
            {
                return -1;
            }
            else if ((isXWalkable && isYWalkable) || (!isXWalkable && !isYWalkable))
            {
                return 0;
            }
            else // (!isXWalkable && isYWalkable)
            {
                return 1;
            }
        }

        public class DistanceComparer : Comparer<Cell>
        {
            private Vector3 origin;

            public DistanceComparer(Vector3 origin)
            {
                this.origin = origin;
            }

            // Compare by the distance between the origin and the cells' positions.
            public override int Compare(Cell x, Cell y)
            {
                // Cells are ordered by straight-line distance from origin. Distances within
                // Mathf.Approximately of each other count as equal.
                float xDist = Vector3.Distance(x.Position, origin);
                float yDist = Vector3.Distance(y.Position, origin);

                if (xDist < yDist)
                {
                    return -1;
                }
                else if (Mathf.Approximately(xDist, yDist))
                {
                    return 0;
                }
                else // (xDist > yDist)
                {
                    return 1;
                }
            }
        }
    }
}
