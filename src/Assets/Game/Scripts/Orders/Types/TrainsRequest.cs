/*
 * Request for the trains order system, with no extra data.
 */
namespace Kitty.Orders.Types {
    public class TrainsRequest : SystemRequest {
        public TrainsRequest() {
        }

        public override OrderType Type { get { return OrderType.Trains; } }
    }
}
