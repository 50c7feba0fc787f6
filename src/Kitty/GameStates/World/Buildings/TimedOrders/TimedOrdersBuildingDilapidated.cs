/*
 * A BaseBuilding subclass that adds no members or overrides of its own.
 */
namespace Kitty.GameStates.World.Buildings
{
    public class TimedOrdersBuildingDilapidated : BaseBuilding
    {

    }
}
