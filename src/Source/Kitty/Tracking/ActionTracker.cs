/*
 * Keeps per-action counters in the shared game state under "tracking", one dictionary per action
 * id holding a "count". Track adds to or overwrites a count and deletes the entry for non-positive
 * counts; TrackIfNotTracked writes a first count of 1 only when none is positive yet. Reads go
 * through dotted paths built by ConstructPath. Writes run the quest checks, optionally so for
 * TrackIfNotTracked, and a nested adapter exposes the same static methods as an IActionTracker
 * instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Kitty.Managers;
using Kitty.DataModel;
using gs.data;
using gs.log;
using Logger = gs.log.Logger;
using gs;
 
namespace Kitty.Tracking
{
	public static class ActionTracker
	{
		/// <summary>
		/// Layout: state["tracking"][actionId]["count"], read as the path
		/// "tracking.&lt;actionId&gt;.count".
		/// </summary>
		public const string STATE_PATH = "tracking";
		public const string COUNT_KEY = "count";

		public const string ADOPTED_KEY = "adopted";
		public const string BUILDINGS_KEY = "buildings";
		public const string BUNDLES_PURCHASED_KEY = "bundlespurchased";
		public const string CAT_KEY = "cat";
		public const string CAT_FED_KEY	= "catfeeding";
		public const string CITY_NAME_CHANGED_KEY = "citynamechanged";
		public const string CLEANED_KEY = "cleaned";
		public const string CONSTRUCTED_KEY = "constructed";
		public const string DEBRIS_LOOT_COLLECTED = "debrislootcollected";
		public const string FB_CONNECTED = "fb-connected";
		public const string FISH_CAUGHT_KEY	= "num-fish-caught";
		public const string FTUE_VIDEO_PLAYED = "ftue-video-played";
		public const string GOOD_PLANTED_KEY = "goodplanted";
		public const string GOOD_PRODUCTION_STARTED = "goodproductionstarted";
		public const string GOOD_RUSHED_KEY = "goodrushed";
		public const string GOODS_PRODUCED_COLLECTED = "goodsproducedcollected";
		public const string GOODS_PRODUCED_COLLECTED_BONUS = "goodsproducedcollectedbonus";
		public const string HARVESTABLE_GOOD_COLLECTED = "harvestablegoodcollected";
		public const string INTRO_CINEMATIC_SHOWN = "introcinematicshown";
		public const string ITEMS_COLLECTED = "itemscollected";
		public const string ITEMS_CONSUMED = "itemsconsumed";
		public const string PLACEABLE_DESTROYED = "placeabledestroyed";
		public const string CHARACTER_DESTROYED = "characterdestroyed";
		public const string REPAIRED_KEY = "repaired";
		public const string TIMED_ORDER_FILLED_KEY = "timed-order-filled";
		public const string TOTAL_CATS_FED_KEY = "totalcatsfed";
		public const string TOTAL_CROPS_HARVESTED_KEY = "totalcropsharvested";
		public const string TOTAL_GOODS_COLLECTED_KEY = "totalgoodscollected";
		public const string TOTAL_QUEST_COMPLETE_KEY = "totalquestscompleted";
		public const string UNTIMED_ORDER_FILLED_KEY = "untimed-order-filled";
		public const string UNTIMED_ORDER_REWARDS_COLLECTED_KEY = "untimed-order-rewards-collected";
		public const string UPGRADED_KEY = "upgraded";
		public const string SOCIAL_HELP_COMPLETED_REQUEST_SEEN = "social-help-completed-request-seen";
		public const string TOTAL_TIMED_ORDERS_COMPLETED = "timedorderscompleted";
		public const string TOTAL_FEED_MADE = "totalfeedmade";
		//data tracking keys
		public const string TOTAL_CATS_UNLOCKED = "totalcatsunlocked";
		public const string TOTAL_DEBRIS_CLEARED = "totaldebriscleared";
		public const string TOTAL_NEIGHBORS_HELPED = "totalneighborshelped";
		public const string TOTAL_GOLD_EARNED = "totalgoldearned";
		public const string TOTAL_GOODS_STORAGE_UPGRADES = "totalgoodsstorageupgrades";
		public const string TOTAL_BUILDMAT_STORAGE_UPGRADE = "totalbuildmatstorageupgrades";
		public const string UNTIMED_ORDER_CRATES_FILLED = "untimedordercratesfilled";
		public const string TIMED_ORDER_CRATES_FILLED = "timedordercratesfilled";
		
		private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Tracking.ActionTracker");
		/// <summary>
		/// One shared adapter instance; AdaptActionTracker returns it each time.
		/// </summary>
		private static readonly IActionTracker actionTrackerAdapter = new ActionTrackerAdapter();

		/// <summary>
		/// Each member forwards straight to the static method of the same name.
		/// </summary>
		private class ActionTrackerAdapter : IActionTracker
		{
			public void Track(string actionId, long count, bool countIsIncrement = true)
			{
				ActionTracker.Track(actionId, count, countIsIncrement);
			}

			public bool TrackIfNotTracked(string actionId, bool runQuestChecks = true)
			{
				return ActionTracker.TrackIfNotTracked(actionId, runQuestChecks);
			}

			public long GetTrackCount(string actionId)
			{
				return ActionTracker.GetTrackCount(actionId);
			}

			public bool HasTracking(string actionId)
			{
				return ActionTracker.HasTracking(actionId);
			}

			public IEnumerable<string> GetTrackingKeysThatContainString(string contents)
			{
				return ActionTracker.GetTrackingKeysThatContainString(contents);
			}

			public string ConstructPath(params string[] pathList)
			{
				return ActionTracker.ConstructPath(pathList);
			}
		}

		public static IActionTracker AdaptActionTracker()
		{
			return actionTrackerAdapter;
		}

		/// <summary>
		/// A count of zero or less deletes the whole action entry, whatever countIsIncrement says:
		/// Track(id, -1) removes the entry and does not decrement it. The DELETE line is logged
		/// even when nothing was stored.
		/// </summary>
		public static void Track(string actionId, long count = 1, bool countIsIncrement = true)
		{
			Dictionary<string, object> trackingState = Data.Opt<Dictionary<string, object>>(KittyDataManager.State, STATE_PATH, null);
			if (trackingState == null)
			{
				trackingState = new Dictionary<string, object>();
				Data.Set(KittyDataManager.State, STATE_PATH, trackingState);
			}

			if (count <= 0)
			{
				if (Data.Has<Dictionary<string, object>>(trackingState, actionId))
				{
					Data.Del(trackingState, actionId);
				}
				
				logger.Info("DELETE tracking {0}", actionId);
			}
			else
			{
				// Increment mode adds to the stored count (3 stored, count 2 gives 5); otherwise
				// the stored value is replaced (count 2 gives 2). A missing count reads as 0.
				Dictionary<string, object> actionTracking = Data.GetOSD(trackingState, actionId, Data.Obj());

				long newCount = Math.Max(count, 0);
				if (countIsIncrement)
				{
					newCount = Math.Max(count + Data.Opt(actionTracking, COUNT_KEY, 0L), 0);
				}
				Data.Set(actionTracking, COUNT_KEY, newCount);
				logger.Info("ADD {0} to tracking {1}, now {2}", count, actionId, newCount);
			}
			
			// Runs after deletions as well as additions, so quests see removed progress too.
			KittyQuestManager.RunChecks();
		}

		/// <summary>
		/// Returns true only when it wrote the count of 1; a stored count above 0 returns false and
		/// leaves the state untouched.
		/// </summary>
		public static bool TrackIfNotTracked(string actionId, bool runQuestChecks = true)
		{
			Dictionary<string, object> trackingState = Data.Opt<Dictionary<string, object>>(KittyDataManager.State, STATE_PATH, null);
			if (trackingState == null)
			{
				trackingState = new Dictionary<string, object>();
				Data.Set(KittyDataManager.State, STATE_PATH, trackingState);
			}

			// An action entry that already holds other data but no positive count keeps that data
			// and gains count 1.
			Dictionary<string, object> actionTracking = Data.Opt<Dictionary<string, object>>(trackingState, actionId, null);
			if (actionTracking == null)
			{
				// we are checking if the action id is present so we need to create data and add it to tracking state.
				actionTracking = Data.Obj();
				Data.Set(trackingState, actionId, actionTracking);
			}
			else
			{
				//for case where we might have added data to that action id but not set a tracking count, we don't want to overwrite it.
				if (Data.Has<long>(actionTracking, COUNT_KEY) && Data.Get<long>(actionTracking, COUNT_KEY) > 0)
				{
					return false;
				}
			}
			Data.Set(actionTracking, COUNT_KEY, 1L);
			logger.Info("ADD {0} to tracking {1}, now {2}", 1, actionId, 1);

			if (runQuestChecks)
			{
				KittyQuestManager.RunChecks();
			}

			return true;
		}

		/// <summary>
		/// Returns 0 when the tracking state, the action or its count is absent.
		/// </summary>
		public static long GetTrackCount(string actionId)
		{
			string path = ConstructPath(STATE_PATH, actionId, COUNT_KEY);
			return Data.Opt(KittyDataManager.State, path, 0L);
		}

		/// <summary>
		/// True when the action's own count or any count nested below it is positive, so tracked
		/// sub-entries count for the parent.
		/// </summary>
		public static bool HasTracking(string actionId)
		{
			string path = ConstructPath(STATE_PATH, actionId);
			IDictionary<string, object> tracking = Data.Opt<IDictionary<string, object>>(KittyDataManager.State, path, null);
			return HasCountInChildren(tracking);
		}

		// this convenience method will return a list of all the tracking keys that contain the given string
		public static List<string> GetTrackingKeysThatContainString(string contents)
		{
			List<string> keys = new List<string>();

			Dictionary<string, object> trackingState = Data.Opt<Dictionary<string, object>>(KittyDataManager.State, STATE_PATH, null);
			if (trackingState != null)
			{
				foreach (string key in trackingState.Keys)
				{
					if (key.Contains(contents))
					{
						keys.Add(key);
					}
				}
			}

			return keys;
		}

		/// <summary>
		/// ("tracking", "cat", "count") gives "tracking.cat.count".
		/// </summary>
		public static string ConstructPath(params string[] pathList)
		{
			return string.Join(".", pathList);
		}

		/// <summary>
		/// Depth-first over nested dictionaries; null and values that are not dictionaries return
		/// false, and the first positive count found ends the search.
		/// </summary>
		private static bool HasCountInChildren(object obj)
		{
			IDictionary<string, object> dictionary = obj as IDictionary<string, object>;
			if (dictionary != null)
			{
				if (Data.Opt(obj, ActionTracker.COUNT_KEY, 0L) > 0)
				{
					return true;
				}

				return dictionary.Values.Any(ActionTracker.HasCountInChildren);
			}

			return false;
		}
	}
}
