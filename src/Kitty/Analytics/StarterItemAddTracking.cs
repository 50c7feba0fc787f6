/*
 * Reports an item granted as starting balance, as a game bonus hook labelled Bonus and Starting
 * balance.
 */
namespace Kitty.Analytics
{
    public class StarterItemAddTracking : GameBonusHook
    {
        public StarterItemAddTracking(
			string itemId,
			int itemQuantity ) 
			: base(itemId,
				itemQuantity, 
				"Bonus", 
				"Starting balance")
        {
        }
    }
}
