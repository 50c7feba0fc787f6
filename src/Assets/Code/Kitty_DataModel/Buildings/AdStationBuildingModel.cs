/*
 * Forwards its id and state dictionary to BaseBuildingModel and adds no members.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class AdStationBuildingModel : BaseBuildingModel {
        public AdStationBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }
    }
}
