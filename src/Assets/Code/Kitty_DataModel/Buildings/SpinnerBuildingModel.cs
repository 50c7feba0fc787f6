/*
 * Passes id and state straight to BaseBuildingModel; it declares nothing of its own.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class SpinnerBuildingModel : BaseBuildingModel {
        public SpinnerBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }
    }
}
