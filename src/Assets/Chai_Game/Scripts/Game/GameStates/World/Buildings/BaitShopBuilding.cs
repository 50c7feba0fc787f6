using gs;
using gs.Loader;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Messages;
using Kitty.Managers;
using Kitty.Subsystems.Notification;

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
