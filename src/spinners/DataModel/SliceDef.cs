using gs;
using gs.data;
using System.Collections.Generic;

namespace Kitty.DataModel.Definitions.Spinners
{
    /// <summary>
    /// One spinner slice, read from short config keys: loot table id, weight and special flag.
    /// </summary>
    public class SliceDef : ISliceConfig
    {
        /// <summary>
        /// The loot table id path.
        /// </summary>
        public const string LOOT_TABLE_ID_PATH = "ltid";

        /// <summary>
        /// The weight path.
        /// </summary>
        public const string WEIGHT_PATH = "w";

        /// <summary>
        /// The is special path.
        /// </summary>
        public const string IS_SPECIAL_PATH = "s";

        #region public methods
        /// <summary>
        /// Null data leaves LootTableId null, Weight 0 and IsSpecial false, the same as an empty
        /// dictionary.
        /// </summary>
        public SliceDef(IDictionary<string, object> data)
        {
            if (data != null)
            {
                this.LootTableId = data.Opt<string>(LOOT_TABLE_ID_PATH, null);
                this.Weight = data.Opt<float>(WEIGHT_PATH, 0f);
                this.IsSpecial = data.Opt<bool>(IS_SPECIAL_PATH, false);
            }
        }
        #endregion

        #region ISliceConfig implementation
        /// <summary>
        /// Gets the loot table id for this spinner slice.
        /// </summary>
        /// <value>The loot table id.</value>
        public string LootTableId { get; private set; }

        /// <summary>
        /// Gets the weight for this spinner slice.
        /// </summary>
        /// <value>The weight.</value>
        public float Weight { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is special.
        /// </summary>
        /// <value><c>true</c> if this instance is special; otherwise, <c>false</c>.</value>
        public bool IsSpecial { get; private set; }
        #endregion
    }
}
