/*
 * Adds no members; the constructor only forwards id and state to BaseBuildingModel.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class ClanBuildingModel : BaseBuildingModel {
        public ClanBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }
    }
}
