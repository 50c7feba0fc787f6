/*
 * A starter pack badge that behaves exactly like the sale badge.
 */
namespace Kitty.GameStates.World.UI.Sales
{
    public class CRMStarterPackBadge : CRMSaleBadge
    {
        
    }
}
