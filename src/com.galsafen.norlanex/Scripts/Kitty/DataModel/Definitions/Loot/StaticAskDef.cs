using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using gs.log;

namespace Kitty.DataModel.Definitions.Loot
{
	/// <summary>
	/// A definition for defining an ask of loot to be (fairly) randomized with a curve (or itemset).
	/// </summary>
	public class StaticAskDef
	{
		public const string CURVE_ID_PATH = "cu";
		public const string ITEM_SET_ID_PATH = "i";
		public const string CAPPED_PATH = "ca";

		/// <summary>
		/// Constructs a new static ask definition from the given data and item sets.
		/// </summary>
		/// <param name="data">Data.</param>
		/// <param name="itemSets">Item sets.</param>
		public StaticAskDef(object data, IDictionary<string, IDictionary<string, long>> itemSets)
		{
			// Data is kept unparsed, and each property reads it again on every access.
			this.data = data;
			this.itemSets = itemSets;
		}

        /// <summary>
		/// The curve id.
		/// </summary>
		public string CurveId
		{
			get
			{
				// With no data the curve id is null instead of an exception.
				return data != null
					? Data.Opt<string>(data, CURVE_ID_PATH, null)
                    : null;
			}
		}

		/// <summary>
		/// An optional item set.
		/// </summary>
		public IDictionary<string, long> ItemSet
		{
			get
			{
				IDictionary<string, long> set;
			    // Null if data or itemSets is null, if the ask names no item set, or if the named
			    // set is not in itemSets. An unknown set id is not reported.
			    return data != null
                    && itemSets != null
			        && Data.Has<string>(data, ITEM_SET_ID_PATH)
			        && itemSets.TryGetValue(Data.Get<string>(data, ITEM_SET_ID_PATH), out set)
			        ? set
			        : null;
			}
		}

        /// <summary>
        /// Whether the ask is capped or not.
        /// </summary>
        public bool Capped
        {
            get
            {
                // Missing data or a missing key counts as uncapped.
                return data != null && Data.Opt(data, CAPPED_PATH, false);
            }
        }

		/// <summary>
		/// The unparsed data defining the range value.
		/// </summary>
		private readonly object data;

		/// <summary>
		/// The item sets, if any were defined.
		/// </summary>
		private readonly IDictionary<string, IDictionary<string, long>> itemSets;
	}
}
