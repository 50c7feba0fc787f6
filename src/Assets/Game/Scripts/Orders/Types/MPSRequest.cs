/*
 * Request for the MPS order system, with no extra data.
 */
namespace Kitty.Orders.Types {
    public class MPSRequest : SystemRequest {
        public MPSRequest() {
        }

        public override OrderType Type { get { return OrderType.MPS; } }
    }
}
