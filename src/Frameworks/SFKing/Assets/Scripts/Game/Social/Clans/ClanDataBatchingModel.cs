/*
 * Groups clan id requests into batches and sends them to the server one batch at a time. Add
 * merges ids into the first batch that has room, or else into a new batch at the end of the queue.
 * It then schedules a delayed flush, or flushes at once when the first batch is full. Only one
 * batch is active at a time, and each completion clears it and flushes the next batch straight
 * away. The batch size and delay are read from globals, with defaults of 20 and 0.5 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using Kitty.Managers;
using Kitty.Social.Clans.Ops;
using gs;
using gs.log;

namespace Kitty.Social.Clans
{
	public class ClanDataBatchingModel
	{
		/// <summary>
		/// One pending batch: the ids it holds plus the callbacks of every Add that merged into it.
		/// Dispose drops the callbacks without invoking them.
		/// </summary>
		private class ClanDataBatchingVO
		{
			public List<string> ClanIds;

			public event Action SuccessEvent;
			public event Action ErrorEvent;

			public void Dispose()
			{
				ClanIds = null;
				SuccessEvent = null;
				ErrorEvent = null;
			}

			public void DispatchSuccess()
			{
				SuccessEvent?.Invoke();
			}

			public void DispatchFailure()
			{
				ErrorEvent?.Invoke();
			}
		}
		
		private const string CLAN_SEARCH_MAX_BATCH_SIZE_KEY = "clan-search-max-batch-size";
		private const int DEFAULT_CLAN_SEARCH_MAX_BATCH_SIZE = 20;
		
		private const string CLAN_SEARCH_DELAY_KEY = "clan-search-delay";
		private const float DEFAULT_CLAN_SEARCH_DELAY = 0.5f;
		
		private static Logger logger = LoggerFactory.GetLogger<ClanDataBatchingModel>();


		private float flushDelay;
		private int maxBatchSize;
		
		/// <summary>
		/// The head of the queue is the next batch to be sent. activeClanDataBatch is non-null only
		/// while a request is in flight.
		/// </summary>
		LinkedList<ClanDataBatchingVO> clanDataBatchQueue = new LinkedList<ClanDataBatchingVO>();
		private ClanDataBatchingVO activeClanDataBatch;

		private SearchClanOp searchClanOp;
		private GetClansOp getClansOp;

		public ClanDataBatchingModel()
		{
			flushDelay = GlobalsManager.Opt(CLAN_SEARCH_DELAY_KEY, DEFAULT_CLAN_SEARCH_DELAY);
			maxBatchSize = GlobalsManager.Opt(CLAN_SEARCH_MAX_BATCH_SIZE_KEY, DEFAULT_CLAN_SEARCH_MAX_BATCH_SIZE);
		}

		public void Add(IEnumerable<string> clanIds, Action onSuccess = null, Action onError = null)
		{
			ClanDataBatchingVO clanDataBatch = GetNextAvailableBatch(true);
			clanDataBatch.SuccessEvent += onSuccess;
			clanDataBatch.ErrorEvent += onError;
			// Ids are merged and de-duplicated. For example, with maxBatchSize 20, a batch holding
			// 18 ids that is given 5 new ones grows to 23. The limit is checked only when picking
			// a batch.
			clanDataBatch.ClanIds = clanDataBatch.ClanIds != null ? clanDataBatch.ClanIds.Concat(clanIds).Distinct().ToList() : clanIds.Distinct().ToList();
			TryPumpQueue();
		}

		private void TryPumpQueue(bool immediate = false)
		{
			// Cancel any delayed pump queue to reset the flush delay, or to use the immediate pump method
			DelayedCallController.CancelCall(PumpQueue);
			
			// While a request is in flight, nothing is scheduled. The completion handler pumps the
			// queue again later.
			if (activeClanDataBatch != null)
			{
				if (immediate)
				{
					// Immediate indicates the previous batch is complete, so you should not be here.
					logger.Error("Attempting to pump queue immediately when there is an active request.");
				}
				return;
			}
			
			if (immediate)
			{
				// Don't wait, just pump it out
				PumpQueue();
				return;
			}
			
			// If we have reached the limit, stop delaying
			ClanDataBatchingVO clanDataBatch = GetNextPending(false);
			if (clanDataBatch.ClanIds.Count >= maxBatchSize)
			{
				PumpQueue();
				return;
			}
			
			// There is no active request. Delay the next flush.
			DelayedCallController.DelayCall(flushDelay, PumpQueue);
		}

		private void PumpQueue()
		{
			if (activeClanDataBatch != null)
			{
				logger.Error("Attempting to pump queue when there is an active request.");
				return;
			}
			
			// The head batch is removed from the queue as it becomes active. An empty queue leaves
			// activeClanDataBatch null.
			activeClanDataBatch = GetNextPending(true);
			if (activeClanDataBatch == null)
			{
				return;
			}

			if (GlobalsManager.Opt("use-search-for-clan-fetch", false))
			{
				// The search path does not cache results here. Only the GetClans path calls
				// ClientClanManager.CacheClans.
				searchClanOp = new SearchClanOp(activeClanDataBatch.ClanIds.ToArray(), -1, 0);
				searchClanOp.TaskCompleted += OnSearchClanTaskComplete;
				searchClanOp.TaskError += OnTaskFailed;
				searchClanOp.StartTask();
			}
			else
			{
				getClansOp = new GetClansOp(activeClanDataBatch.ClanIds);
				getClansOp.TaskCompleted += OnGetClansTaskComplete;
				getClansOp.TaskError += OnTaskFailed;
				getClansOp.StartTask();	
			}
		}

		/// <summary>
		/// Returns the first batch with fewer than maxBatchSize ids. When create is true and none
		/// has room, it appends a fresh batch with null ClanIds, which Add fills in straight away.
		/// </summary>
		private ClanDataBatchingVO GetNextAvailableBatch(bool create)
		{
			foreach (ClanDataBatchingVO batch in clanDataBatchQueue)
			{
				if (batch.ClanIds.Count < maxBatchSize)
				{
					return batch;
				}
			}

			return create ? clanDataBatchQueue.AddLast(new ClanDataBatchingVO()).Value : null;
		}

		/// <summary>
		/// Peeks at the head of the queue, or removes it when pop is true. It returns null when the
		/// queue is empty.
		/// </summary>
		private ClanDataBatchingVO GetNextPending(bool pop)
		{
			if (clanDataBatchQueue.Count == 0)
			{
				return null;
			}
			ClanDataBatchingVO nextNode = clanDataBatchQueue.First.Value;
			if (pop)
			{
				clanDataBatchQueue.RemoveFirst();
			}
			return nextNode;
		}

		/// <summary>
		/// Success callbacks run before the batch is cleared. The next batch is then sent at once,
		/// because the delay applies only to newly added ids.
		/// </summary>
		private void OnSearchClanTaskComplete(IAsyncTask task)
		{
			activeClanDataBatch.DispatchSuccess();
			activeClanDataBatch.Dispose();
			activeClanDataBatch = null;
			TryPumpQueue(immediate: true);
		}

		/// <summary>
		/// Both request types share this handler. Every caller merged into the batch gets its error
		/// callback.
		/// </summary>
		private void OnTaskFailed(IAsyncTask task)
		{
			activeClanDataBatch.DispatchFailure();
			activeClanDataBatch.Dispose();
			activeClanDataBatch = null;
			TryPumpQueue(immediate: true);
		}

		private void OnGetClansTaskComplete(IAsyncTask task)
		{
			// Because we are only storing references to `Clan`, we don't need to refresh the proxies directly. When they request it from the client, it will be updated there anyway.
			ClientClanManager.CacheClans(getClansOp.Results.Values);
			activeClanDataBatch.DispatchSuccess();
			activeClanDataBatch.Dispose();
			activeClanDataBatch = null;
			TryPumpQueue(immediate: true);
		}

		/// <summary>
		/// Cancels any pending flush and empties the queue and the active batch without invoking
		/// their callbacks. It also unsubscribes from any running op, so its completion no longer
		/// reaches this model.
		/// </summary>
		public void Reset()
		{
			DelayedCallController.CancelCall(PumpQueue);
			
			if (activeClanDataBatch != null)
			{
				activeClanDataBatch.Dispose();
				activeClanDataBatch = null;
			}

			foreach (ClanDataBatchingVO batch in clanDataBatchQueue)
			{
				batch.Dispose();
			}
			
			clanDataBatchQueue.Clear();
			
			if (searchClanOp != null)
			{
				searchClanOp.TaskCompleted -= OnSearchClanTaskComplete;
				searchClanOp.TaskError -= OnTaskFailed;
				searchClanOp = null;
			}

			if (getClansOp != null)
			{
				getClansOp.TaskCompleted -= OnGetClansTaskComplete;
				getClansOp.TaskError -= OnTaskFailed;
				getClansOp = null;
			}
		}
	}
}
