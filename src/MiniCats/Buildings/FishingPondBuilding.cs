/*
 * Declares a building type that adds no members to its base building class.
 */
namespace Kitty.GameStates.World.Buildings {
    public class FishingPondBuilding : Kitty.GameStates.World.Buildings.BaseBuilding {
        public FishingPondBuilding () {}
    }
}
