/*
 * Request for the fishing order system, with no extra data.
 */
namespace Kitty.Orders.Types {
    public class FishingRequest : SystemRequest {
        public FishingRequest() {
        }

        public override OrderType Type { get { return OrderType.Fishing; } }
    }
}
