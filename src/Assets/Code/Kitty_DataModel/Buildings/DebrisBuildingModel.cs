/*
 * Adds no members; the constructor only forwards id and state to the base.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class DebrisBuildingModel : BaseBuildingModel {
        public DebrisBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }
    }
}
