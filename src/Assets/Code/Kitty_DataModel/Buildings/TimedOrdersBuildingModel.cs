/*
 * Adds no members; the constructor only forwards id and state to BaseBuildingModel.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class TimedOrdersBuildingModel : BaseBuildingModel {
        public TimedOrdersBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }
    }
}
