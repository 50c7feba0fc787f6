/*
 * Forwards its id and state dictionary to BaseBuildingModel and adds no members.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class LockboxBuildingModel : BaseBuildingModel {
        public LockboxBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }
    }
}
