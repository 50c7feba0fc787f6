/*
 * Reports an item received from a given sender as a game bonus hook labelled Gift and Received
 * gift, passing the sender id through.
 */
namespace Kitty.Analytics
{
    public class TimedOrderItemAddTracking : GameBonusHook
    {
        public TimedOrderItemAddTracking(
			string itemId,
            int itemQuantity,
            string inputResources,
            string senderId) 
			: base(itemId,
                itemQuantity, 
                "Gift", 
                "Received gift",
                senderId)
        {
        }
    }
}
