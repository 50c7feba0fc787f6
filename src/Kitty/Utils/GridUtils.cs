using System.Collections.Generic;
using Core;
using UnityEngine;
using Kitty.GameStates.World;

namespace Kitty.Utils
{
    public class GridUtils
    {
        public GridUtils()
        {

        }

        /// <summary>
        /// Whether the provided grid space rect is encased by the grid's grid space bounds.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="bounds">The grid space bounds test.</param>
        /// <returns>Whether it's encased or not.</returns>
        public static bool IsGridSpaceBoundsEncasedByGrid(IGrid grid, Rect bounds)
        {
            // True when the rect lies fully inside the grid. The far edge may touch the border: x
            // = 2 with width 2 fits Width 4.
            if (grid == null)
            {
                return false;
            }

            return bounds.x >= 0 &&
                   bounds.y >= 0 &&
                   (bounds.x + bounds.width) <= grid.Width &&
                   (bounds.y + bounds.height) <= grid.Height;
        }

        /// <summary>
        /// Query for the cell index of a cell in a grid based on the object's local position
        /// in that grid.
        /// </summary>
        public static int GetCellIndex(IGrid grid, float x, float y)
        {
            // Coordinates are truncated. For example, (2.7, 1.2) in a width-4 grid gives 2 + 1 * 4
            // = 6. A null grid or an out-of-range coordinate gives -1.
            if (grid == null)
            {
                return -1;
            }

            if (!GridUtils.IsCoordInGrid(grid, x, y))
            {
                return -1;
            }

            return (int)x + ((int)y * grid.Width);
        }

        /// <summary>
        /// Gets the cells that are directly adjacent to the provided grid space bounds.
        /// For example: If the selected bounds has a size of (1,1), then the returned list
        /// of cells will include the eight cells that surround the bounds rect.
        /// </summary>
        public static System.Collections.Generic.List<ICell> GetCellsNeighbouringGridSpaceBounds(IGrid grid, Rect bounds)
        {
            List<ICell> cells = new List<ICell>();

            for (int y = (int)bounds.yMin; y < (int)bounds.yMax; ++y)
            {
                for (int x = (int)bounds.xMin; x < (int)bounds.xMax; ++x)
                {
                    if (!IsCoordInGrid(grid, x, y))
                    {
                        continue;
                    }

                    ICell cell = null;

                    // These cases check for cells that are directly adjacent to the area defined in
                    // the provided bounds. There are two for loops that will emit multiple values per iteration if
                    // we are not cautious.
                    if (x == bounds.xMin)
                    {
                        cell = GetCellAtCoords(grid, x - 1, y);
                        if (cell != null)
                        {
                            cells.Add(cell);
                        }
                    }
                    if (x == bounds.xMax - 1)
                    {
                        cell = GetCellAtCoords(grid, x + 1, y);
                        if (cell != null)
                        {
                            cells.Add(cell);
                        }
                    }
                    if (y == bounds.yMin)
                    {
                        cell = GetCellAtCoords(grid, x, y - 1);
                        if (cell != null)
                        {
                            cells.Add(cell);
                        }
                    }
                    if (y == bounds.yMax - 1)
                    {
                        cell = GetCellAtCoords(grid, x, y + 1);
                        if (cell != null)
                        {
                            cells.Add(cell);
                        }
                    }

                    // Get corner cells (diagonals) if applicable
                    if (x == bounds.xMin && y == bounds.yMin)
                    {
                        cell = GetCellAtCoords(grid, x - 1, y - 1);
                        if (cell != null)
                        {
                            cells.Add(cell);
                        }
                    }
                    if (x == bounds.xMin && y == bounds.yMax - 1)
                    {
                        cell = GetCellAtCoords(grid, x - 1, y + 1);
                        if (cell != null)
                        {
                            cells.Add(cell);
                        }
                    }
                    if (x == bounds.xMax - 1 && y == bounds.yMin)
                    {
                        cell = GetCellAtCoords(grid, x + 1, y - 1);
                        if (cell != null)
                        {
                            cells.Add(cell);
                        }
                    }
                    if (x == bounds.xMax - 1 && y == bounds.yMax - 1)
                    {
                        cell = GetCellAtCoords(grid, x + 1, y + 1);
                        if (cell != null)
                        {
                            cells.Add(cell);
                        }
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Gets the cell at the specified index in the grid.
        /// </summary>
        public static ICell GetCellAtIndex(IGrid grid, int index)
        {
            if (grid == null)
            {
                return null;
            }

            // Orientation is applied before the range check, so the check is done against the
            // oriented index.
            index = grid.GetOrientedCellIndex(index);

            if (!GridUtils.IsIndexInGrid(grid, index))
            {
                return null;
            }

            return grid.Cells[index];
        }

        /// <summary>
        /// Gets the cell at a grid coordinate.
        /// </summary>
        public static ICell GetCellAtCoords(IGrid grid, int x, int y)
        {
            if (grid == null || !IsCoordInGrid(grid, x, y))
            {
                return null;
            }

            return GetCellAtIndex(grid, MathUtils.IndexFromCoords(x, y, ((float)grid.Width)));
        }

        /// <summary>
        /// Iterates column by column, with x outer, so the result is not in row-major index order.
        /// Coordinates outside the grid are skipped.
        /// </summary>
        public static List<ICell> GetCellsInGridSpaceBounds(IGrid grid, Rect bounds)
        {
            if (grid == null)
            {
                return null;
            }

            List<ICell> cells = new List<ICell>();
            int cellIndex = -1;
            for (float x = bounds.xMin; x < bounds.xMax; ++x)
            {
                for (float y = bounds.yMin; y < bounds.yMax; ++y)
                {
                    if (!GridUtils.IsCoordInGrid(grid, x, y))
                    {
                        continue;
                    }

                    cellIndex = MathUtils.IndexFromCoords((int)x, (int)y, ((float)grid.Width));
                    cellIndex = grid.GetOrientedCellIndex(cellIndex);
                    cells.Add(grid.Cells[cellIndex]);
                }
            }

            return cells;
        }

        public static bool IsCoordInGrid(IGrid grid, float x, float y)
        {
            if (grid == null)
            {
                return false;
            }

            // Upper bounds are exclusive. Fractional coordinates such as 3.5 pass when Width is 4.
            return x >= 0 && y >= 0 && x < grid.Width && y < grid.Height;
        }

        public static bool IsIndexInGrid(IGrid grid, int index)
        {
            if (grid == null)
            {
                return false;
            }

            return (index >= 0 && index < grid.Cells.Count);
        }

        /// <summary>
        /// Lazily produces indices to cells that are in a spiral pattern surrounding the provided starting index.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="startingIndex">The starting index.</param>
        public static IEnumerable<int> SpiralAnchorIndices(IGrid grid, int startingIndex)
        {
            // The index is split row-major, so z here is the row.
            int x = startingIndex % grid.Width;
            int z = startingIndex / grid.Width;

            // The start is yielded first, and only when it is inside the grid.
            if(IsCoordInGrid(grid, x, z))
            {
                yield return MathUtils.IndexFromCoords(x, z, ((float)grid.Width));
            }

            int currentStepSize = 1;
            bool stillValid = true;
            // Walks +x, +z, then -x, -z with step lengths 1, 1, 2, 2, 3, 3 and so on. From (1,1)
            // the order is (2,1), (2,2), (1,2), (0,2), (0,1), (0,0), (1,0), then onward. Cells off
            // the grid are walked over but not yielded.
            while (stillValid)
            {
                // Reset for each ring. The walk ends after a full ring yields no in-grid cell, so
                // a start far outside the grid can yield nothing.
                stillValid = false;

                for (int i = 0; i < currentStepSize; ++i)
                {
                    x += 1;

                    if (IsCoordInGrid(grid, x, z))
                    {
                        stillValid = true;
                        yield return MathUtils.IndexFromCoords(x, z, ((float)grid.Width));
                    }
                }

                for (int i = 0; i < currentStepSize; ++i)
                {
                    z += 1;

                    if (IsCoordInGrid(grid, x, z))
                    {
                        stillValid = true;
                        yield return MathUtils.IndexFromCoords(x, z, ((float)grid.Width));
                    }
                }

                currentStepSize = currentStepSize + 1;

                for (int i = 0; i < currentStepSize; ++i)
                {
                    x -= 1;

                    if (IsCoordInGrid(grid, x, z))
                    {
                        stillValid = true;
                        yield return MathUtils.IndexFromCoords(x, z, ((float)grid.Width));
                    }
                }

                for (int i = 0; i < currentStepSize; ++i)
                {
                    z -= 1;

                    if (IsCoordInGrid(grid, x, z))
                    {
                        stillValid = true;
                        yield return MathUtils.IndexFromCoords(x, z, ((float)grid.Width));
                    }
                }

                currentStepSize = currentStepSize + 1;
            }
        }
    }
}
