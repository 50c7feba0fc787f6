using System;
using System.Collections.Generic;
using System.Linq;

namespace Kitty.DataModel.Terrain
{
    /// <summary>
    /// Maps the cells of a fine grid (index = y * width + x) onto a coarser grid whose cells are blocks of
    /// coarseCellWidth x coarseCellHeight fine cells (the last row and column may be partial). Two translations
    /// of the same fine grid can be crossed: a coarse cell of one maps to the coarse cells of the other that
    /// cover the same fine cells.
    /// </summary>
    public class GridTranslation
    {
        private readonly int fineWidth;
        private readonly int fineHeight;
        private readonly int coarseCellWidth;
        private readonly int coarseCellHeight;

        public GridTranslation(int fineWidth, int fineHeight, int coarseCellWidth, int coarseCellHeight)
        {
            if (coarseCellWidth <= 0 || coarseCellHeight <= 0)
            {
                throw new ArgumentException("A coarse cell must be at least one fine cell wide and high");
            }
            this.fineWidth = fineWidth;
            this.fineHeight = fineHeight;
            this.coarseCellWidth = coarseCellWidth;
            this.coarseCellHeight = coarseCellHeight;
            CoarseWidth = (fineWidth + coarseCellWidth - 1) / coarseCellWidth;
            CoarseHeight = (fineHeight + coarseCellHeight - 1) / coarseCellHeight;
        }

        public int CoarseWidth { get; private set; }

        public int CoarseHeight { get; private set; }

        /// <summary>The coarse cell that holds a fine cell.</summary>
        public int FineIndexToCoarseIndex(int fineIndex)
        {
            int x = fineIndex % fineWidth;
            int y = fineIndex / fineWidth;
            return (y / coarseCellHeight) * CoarseWidth + x / coarseCellWidth;
        }

        /// <summary>The coarse cells that hold the fine cells, each once, in first-seen order.</summary>
        public IEnumerable<int> FineIndicesToCoarseIndices(IEnumerable<int> fineIndices)
        {
            return fineIndices.Select(FineIndexToCoarseIndex).Distinct();
        }

        /// <summary>The fine cells of a coarse cell, row by row.</summary>
        public IEnumerable<int> CoarseIndexToFineIndices(int coarseIndex)
        {
            int left = (coarseIndex % CoarseWidth) * coarseCellWidth;
            int top = (coarseIndex / CoarseWidth) * coarseCellHeight;
            for (int y = top; y < Math.Min(top + coarseCellHeight, fineHeight); y++)
            {
                for (int x = left; x < Math.Min(left + coarseCellWidth, fineWidth); x++)
                {
                    yield return y * fineWidth + x;
                }
            }
        }

        /// <summary>The fine cell at the top-left corner of a coarse cell.</summary>
        public int CoarseIndexToRootFineIndex(int coarseIndex)
        {
            return (coarseIndex / CoarseWidth) * coarseCellHeight * fineWidth + (coarseIndex % CoarseWidth) * coarseCellWidth;
        }

        /// <summary>The cell of "to" that holds the top-left fine cell of a cell of "from".</summary>
        public static int CrossTranslateRootCoarseIndex(int coarseIndex, GridTranslation from, GridTranslation to)
        {
            return to.FineIndexToCoarseIndex(from.CoarseIndexToRootFineIndex(coarseIndex));
        }

        /// <summary>The cells of "to" that share fine cells with a cell of "from".</summary>
        public static IEnumerable<int> CrossTranslateCoarseIndex(int coarseIndex, GridTranslation from, GridTranslation to)
        {
            return to.FineIndicesToCoarseIndices(from.CoarseIndexToFineIndices(coarseIndex));
        }

        /// <summary>The cells of "to" that share fine cells with any of the cells of "from".</summary>
        public static IEnumerable<int> CrossTranslateCoarseIndices(IEnumerable<int> coarseIndices, GridTranslation from, GridTranslation to)
        {
            return coarseIndices.SelectMany(i => CrossTranslateCoarseIndex(i, from, to)).Distinct();
        }
    }
}
