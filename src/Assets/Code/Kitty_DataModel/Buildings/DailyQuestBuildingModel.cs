/*
 * Passes id and state straight to BaseBuildingModel; it declares nothing of its own.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    public class DailyQuestBuildingModel : BaseBuildingModel {
        public DailyQuestBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }
    }
}
