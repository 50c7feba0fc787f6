using System.Collections.Generic;
using Core.Types;
using gs.data;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// How likely a catchable is to hold one reward, by player level. The scroll game's spawn curves data is a list of
	/// these: {"id", "itemid", "quantity", "curve": [{"levelrange": {"min", "max"}, "weight"}, ...]}. A catchable's reward
	/// is drawn among the curves by the weight of the entry whose level range holds the player's level (the last entry
	/// goes on applying above its range).
	/// </summary>
	public class SGSpawnCurveDef
	{
		private const string ID_PATH = "id";
		private const string ITEM_ID_PATH = "itemid";
		private const string QUANTITY_PATH = "quantity";
		private const string CURVE_PATH = "curve";

		public SGSpawnCurveDef(object config)
		{
			Id = Data.Opt<string>(config, ID_PATH, null);
			ItemId = Data.Opt<string>(config, ITEM_ID_PATH, null);
			Quantity = Data.Opt<int>(config, QUANTITY_PATH, 1);
			SpawnCurveEntires = new List<SpawnCurveEntryDef>();
			foreach (object entry in Data.Opt<IList<object>>(config, CURVE_PATH, new List<object>()))
			{
				SpawnCurveEntires.Add(new SpawnCurveEntryDef(entry));
			}
			if (Id == null)
			{
				Id = ItemId;
			}
		}

		public string Id { get; private set; }

		public string ItemId { get; private set; }

		public int Quantity { get; private set; }

		/// <summary>The reward a catchable drawn on this curve holds: the item and its quantity.</summary>
		public KeyValuePair<string, int> Reward
		{
			get { return new KeyValuePair<string, int>(ItemId, Quantity); }
		}

		public List<SpawnCurveEntryDef> SpawnCurveEntires { get; private set; }

		/// <summary>The weight of the curve's reward for players in a range of levels.</summary>
		public class SpawnCurveEntryDef
		{
			private const string LEVEL_RANGE_PATH = "levelrange";
			private const string WEIGHT_PATH = "weight";

			public SpawnCurveEntryDef(object config)
			{
				LevelRange = config.Deserialize(LEVEL_RANGE_PATH, ChunkDef.DEFAULT_LEVEL_RANGE);
				Weight = Data.Opt<float>(config, WEIGHT_PATH, 0f);
			}

			public Range<int> LevelRange { get; private set; }

			public float Weight { get; private set; }
		}
	}
}
