/*
 * None is 0, so an unset field reads as None.
 */
namespace Kitty.DataModel
{
    public enum KittenType
    {
        None,
        Bonus,
        Harvestable
    }
}
