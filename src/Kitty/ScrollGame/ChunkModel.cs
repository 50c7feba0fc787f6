using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// One chunk of a scroll game: its id in the game ("id"), its definition ("def"), the catchables caught ("caught")
	/// or gone ("removed"), the obstacles destroyed ("destroyed"), and the rewards revealed in its catchables
	/// ("rewards": {guid: {"item", "qty"}}), all kept in its map of the game's state.
	/// </summary>
	public class ChunkModel
	{
		private const string ID_PATH = "id";
		private const string DEF_ID_PATH = "def";
		private const string CAUGHT_PATH = "caught";
		private const string REMOVED_PATH = "removed";
		private const string DESTROYED_PATH = "destroyed";
		private const string REWARDS_PATH = "rewards";
		private const string REWARD_ITEM_PATH = "item";
		private const string REWARD_QUANTITY_PATH = "qty";

		public ChunkModel(IDictionary<string, object> state)
		{
			State = state ?? Data.Obj();
		}

		public ChunkModel(int id, string defId)
			: this(Data.Obj(ID_PATH, id, DEF_ID_PATH, defId))
		{
		}

		public IDictionary<string, object> State { get; private set; }

		public int Id
		{
			get { return Data.Opt<int>(State, ID_PATH, 0); }
		}

		public string DefId
		{
			get { return Data.Opt<string>(State, DEF_ID_PATH, null); }
		}

		public IList<string> CaughtCatchables
		{
			get { return GetIds(CAUGHT_PATH); }
			set { SetIds(CAUGHT_PATH, value); }
		}

		public IList<string> RemovedCatchables
		{
			get { return GetIds(REMOVED_PATH); }
			set { SetIds(REMOVED_PATH, value); }
		}

		public IList<string> DestroyedDebris
		{
			get { return GetIds(DESTROYED_PATH); }
			set { SetIds(DESTROYED_PATH, value); }
		}

		/// <summary>The reward revealed in that catchable, or null.</summary>
		public SGCatchableReward GetReward(string catchableGuid)
		{
			IDictionary<string, object> reward = Data.Opt<IDictionary<string, object>>(State, RewardPath(catchableGuid), null);
			if (reward == null)
			{
				return null;
			}
			return new SGCatchableReward(Data.Opt<string>(reward, REWARD_ITEM_PATH, null), Data.Opt<int>(reward, REWARD_QUANTITY_PATH, 0));
		}

		public void AddReward(string catchableGuid, SGCatchableReward reward)
		{
			Data.Set(State, RewardPath(catchableGuid), Data.Obj(REWARD_ITEM_PATH, reward.ItemId, REWARD_QUANTITY_PATH, reward.Quantity));
		}

		public void RemoveReward(string catchableGuid)
		{
			Data.Del(State, RewardPath(catchableGuid));
		}

		private IList<string> GetIds(string path)
		{
			return Data.Opt<IList<object>>(State, path, new List<object>()).Select(x => Convert.ToString(x)).ToList();
		}

		private void SetIds(string path, IList<string> ids)
		{
			if (ids == null || ids.Count == 0)
			{
				Data.Del(State, path);
			}
			else
			{
				Data.Set(State, path, ids.Cast<object>().ToList());
			}
		}

		private static string RewardPath(string catchableGuid)
		{
			return REWARDS_PATH + "." + catchableGuid;
		}
	}
}
