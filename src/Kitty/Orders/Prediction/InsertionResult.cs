using System.Collections.Generic;

namespace Kitty.Orders.Prediction
{
    /// <summary>
    /// Where an allocation would go in a production queue (before the item at Index). Apply puts it there,
    /// Revert takes it out again.
    /// </summary>
    public class InsertionResult
    {
        private readonly IList<ProductionAllocation> queue;

        public InsertionResult(ProductionAllocation allocation, IList<ProductionAllocation> queue, int index)
        {
            Allocation = allocation;
            this.queue = queue;
            Index = index;
        }

        public ProductionAllocation Allocation { get; private set; }

        public int Index { get; private set; }

        public void Apply()
        {
            if (!queue.Contains(Allocation))
            {
                queue.Insert(System.Math.Min(Index, queue.Count), Allocation);
            }
        }

        public void Revert()
        {
            queue.Remove(Allocation);
        }
    }
}
