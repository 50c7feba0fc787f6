/*
 * Adds no members; the constructor only forwards id and state to the base.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class RoadBuildingModel : BaseBuildingModel {
        public RoadBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }
    }
}
