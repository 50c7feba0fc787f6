using gs;
using Kitty.DataModel.Buildings;
using Kitty.Managers;

namespace Kitty.GameStates.World.Buildings {
	/// <summary>
	/// Bait shop building.
	/// </summary>
	public class BaitShopBuilding : BaseBuilding {
        /// <summary>
        /// Initializes a new instance of the <see cref="Kitty.GameStates.World.Buildings.BaitShopBuilding"/> class.
        /// </summary>
        public BaitShopBuilding() : base() {
        }
    }
}
