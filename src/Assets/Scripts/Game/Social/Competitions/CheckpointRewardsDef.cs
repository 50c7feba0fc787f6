/*
 * Reads a checkpoint reward definition from map data. Null input and non-map input are rejected
 * with argument exceptions before any field is read.
 */
using gs.data;

namespace Kitty.Social.Competitions
{
	public class CheckpointRewardsDef
	{
		public const string LOOT_TABLE_ID_PATH = "loottableid";
		public const string ICON_ID_PATH = "iconid";
		
		public CheckpointRewardsDef(object data)
		{
			if (data == null)
			{
				throw new System.ArgumentNullException("data");
			}

			if (Data.As(data) == null)
			{
				throw new System.ArgumentException("data is not a map", "data");
			}

			// The loot table id is read with Get. The icon id uses Opt and so may be absent from
			// the data.
			LootTableId = Data.Get<string>(data, LOOT_TABLE_ID_PATH);
			IconId = Data.Opt<string>(data, ICON_ID_PATH);
		}
		
		public string LootTableId { get; private set; }
		
		public string IconId { get; private set; }
	}
}
