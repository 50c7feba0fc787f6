/*
 * One good's slot in a production lane; ProductionQueue fills in its times and its position in a
 * chain.
 */
namespace Kitty.Orders.Prediction {
    public class ProductionAllocation {
        public ProductionAllocation(string goodId, bool availableImmediately) {
            this.GoodId = goodId;
            this.AvailableImmediately = availableImmediately;
            this.StartTime = 0L;
            this.EndTime = 0L;
            this.ActionTime = 0L;
            this.QueueCount = 1L;
        }

        public string GoodId { get; private set; }

        public bool AvailableImmediately { get; private set; }

        public long StartTime { get; set; }

        public long EndTime { get; set; }

        public long ActionTime { get; set; }
        
        public long QueueCount { get; set; }

        /// <summary>
        /// The time Dump reports the good as available: ActionTime when AvailableImmediately is
        /// set, otherwise StartTime.
        /// </summary>
        public long AvailableTime { get { return AvailableImmediately ? ActionTime : StartTime; } }
    }
}
