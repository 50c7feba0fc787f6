/*
 * Forwards its id and state dictionary to BaseBuildingModel and adds no members of its own.
 */
using System.Collections.Generic;

namespace Kitty.DataModel.Buildings {
	using System.Collections.Generic;

	public class FeedingBuildingModel : BaseBuildingModel
    {
        public FeedingBuildingModel (string id, IDictionary<string, object
                                     > state) : base(id, state)
        {
        }

    }
}
