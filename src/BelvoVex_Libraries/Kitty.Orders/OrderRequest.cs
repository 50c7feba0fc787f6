/*
 * Holds the input for one order request: a desired time window, system requests each paired with a
 * float, and session info that callers may set after construction.
 */
using System.Collections.Generic;
using Core.Types;
using Kitty.Orders.Prediction;

namespace Kitty.Orders
{
    public class OrderRequest
    {
        public OrderRequest(Range<System.TimeSpan> idealTimeRange, IEnumerable<KeyValuePair<SystemRequest, float>> systems)
        {
            IdealTimeRange = idealTimeRange;
            Systems = systems;
        }

        public Range<System.TimeSpan> IdealTimeRange { get; private set; }

        public SessionInfo SessionInfo { get; set; }

        public IEnumerable<KeyValuePair<SystemRequest, float>> Systems { get; private set; }
    }
}
