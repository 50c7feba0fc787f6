/*
 * A lazily created singleton holds a count per counted type and a listener list per type. Counted
 * types are written only through SetNotificationCount, while sum types are worked out on each read
 * from SUMS. Init wires three sources into that setter: the inbox checker's fetch events, the
 * client clan proxy's updates (rewired whenever the clan manager connects or disconnects), and
 * competition reload or update events through HandleEvent. Dispose undoes each subscription and
 * clears the counts, and Init calls it first when run again, so a repeated Init does not attach
 * its handlers twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs;
using gs.clan;
using gs.log;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.Social.Inbox;

namespace Kitty.Social
{
    /// <summary>
    /// Keeps the counts the social badges show and tells the listeners registered for a type when its count
    /// changes. SocialHub, ClanHub and Competition are the sums of the types under them (SocialNotificationType).
    /// Init (when the world is loaded) starts the counting: inbox messages (an InboxChecker polling the inbox),
    /// join requests waiting in the player's clan (for a member allowed to answer them), and clan mates waiting for
    /// competition help (on each competition reload). The clan chat's unread count is set by the chat.
    /// </summary>
    public class SocialNotificationCenter : IEventHandler
    {
        /// <summary>
        /// Badges show counts up to this; ClampNotificationCount turns 100 into "99+" while 99
        /// stays "99".
        /// </summary>
        public const int MAX_DISPLAYED_COUNT = 99;

        private static readonly Logger logger = LoggerFactory.GetLogger<SocialNotificationCenter>();
        private static SocialNotificationCenter instance;

        /// <summary>
        /// Maps each sum type to the counted types it adds up. A sum type never gets an entry in
        /// counts, and SetNotificationCount refuses it. Adding a part here also makes that part's
        /// changes notify the sum's listeners.
        /// </summary>
        private static readonly Dictionary<SocialNotificationType, SocialNotificationType[]> SUMS = new Dictionary<SocialNotificationType, SocialNotificationType[]>
        {
            { SocialNotificationType.SocialHub, new[] { SocialNotificationType.Inbox } },
            { SocialNotificationType.ClanHub, new[] { SocialNotificationType.ClanRequest } },
            { SocialNotificationType.Competition, new[] { SocialNotificationType.CompHelp } },
        };

        /// <summary>
        /// Holds counted (non-sum) types only; a missing key reads as 0. Dispose clears it without
        /// telling listeners.
        /// </summary>
        private readonly Dictionary<SocialNotificationType, int> counts = new Dictionary<SocialNotificationType, int>();
        /// <summary>
        /// Keeps one list per type; a listener appears at most once in each list.
        /// </summary>
        private readonly Dictionary<SocialNotificationType, List<ISocialNotificationListener>> listeners = new Dictionary<SocialNotificationType, List<ISocialNotificationListener>>();
        private InboxChecker inboxChecker;
        private ClanProxy clanProxy;
        /// <summary>
        /// Pairs Init with Dispose; Dispose on a center that was not initialised does nothing.
        /// </summary>
        private bool initialized;

        public static SocialNotificationCenter Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SocialNotificationCenter();
                }
                return instance;
            }
        }

        /// <summary>The text of a badge: the count, or "99+" beyond MAX_DISPLAYED_COUNT.</summary>
        public static string ClampNotificationCount(int value)
        {
            return value > MAX_DISPLAYED_COUNT ? MAX_DISPLAYED_COUNT + "+" : value.ToString();
        }

        public void Init()
        {
            // A second Init first tears down the earlier wiring, so handlers are not attached
            // twice.
            if (initialized)
            {
                Dispose();
            }
            initialized = true;

            inboxChecker = new InboxChecker();
            inboxChecker.NewMessagesFetched += OnInboxMessagesFetched;
            inboxChecker.FetchError += OnInboxFetchError;
            // The handlers are attached before Begin, so any fetch that Begin reports reaches
            // them.
            inboxChecker.Begin();

            // Without an API the clan events cannot be watched; WatchClientClan then sets the
            // request count to 0.
            if (GS.Api != null)
            {
                GS.Api.ClanManager.OnConnect += OnClanConnectionChange;
                GS.Api.ClanManager.OnDisconnect += OnClanConnectionChange;
            }
            // Reads the current clan right away rather than waiting for the next connect or
            // disconnect.
            WatchClientClan();

            // CompHelp stays 0 until one of these events arrives, because Init does not read that
            // count directly.
            GlobalEventDispatcher.Subscribe(CompetitionDataManager.MANAGER_RELOADED_EVENT, this, false);
            GlobalEventDispatcher.Subscribe(CompetitionDataManager.COMPETITION_UPDATED_EVENT, this, false);
        }

        public void Dispose()
        {
            if (!initialized)
            {
                return;
            }
            initialized = false;

            if (inboxChecker != null)
            {
                inboxChecker.NewMessagesFetched -= OnInboxMessagesFetched;
                inboxChecker.FetchError -= OnInboxFetchError;
                inboxChecker.Dispose();
                inboxChecker = null;
            }
            if (GS.Api != null)
            {
                GS.Api.ClanManager.OnConnect -= OnClanConnectionChange;
                GS.Api.ClanManager.OnDisconnect -= OnClanConnectionChange;
            }
            if (clanProxy != null)
            {
                clanProxy.OnUpdate -= UpdateClanRequestCount;
                clanProxy = null;
            }
            GlobalEventDispatcher.Unsubscribe(CompetitionDataManager.MANAGER_RELOADED_EVENT, this);
            GlobalEventDispatcher.Unsubscribe(CompetitionDataManager.COMPETITION_UPDATED_EVENT, this);
            // Listeners are not told of this reset.
            counts.Clear();
        }

        /// <summary>Adds a listener for type; notifyNow gives it the current count at once.</summary>
        public void Register(SocialNotificationType type, ISocialNotificationListener listener, bool notifyNow)
        {
            List<ISocialNotificationListener> list;
            if (!listeners.TryGetValue(type, out list))
            {
                list = new List<ISocialNotificationListener>();
                listeners.Add(type, list);
            }
            // Registering the same listener twice keeps one entry, so it is notified once per
            // change.
            if (!list.Contains(listener))
            {
                list.Add(listener);
            }
            if (notifyNow)
            {
                // For a sum type this is the computed total; for example, SocialHub gives the
                // current Inbox count.
                listener.OnNotificationUpdate(type, GetNotificationCount(type));
            }
        }

        public void Deregister(SocialNotificationType type, ISocialNotificationListener listener)
        {
            List<ISocialNotificationListener> list;
            if (listeners.TryGetValue(type, out list))
            {
                list.Remove(listener);
            }
        }

        public int GetNotificationCount(SocialNotificationType type)
        {
            SocialNotificationType[] parts;
            // A sum adds its parts recursively, so ClanHub with 3 pending requests returns 3; an
            // unset counted type reads 0.
            if (SUMS.TryGetValue(type, out parts))
            {
                return parts.Sum(part => GetNotificationCount(part));
            }
            int count;
            return counts.TryGetValue(type, out count) ? count : 0;
        }

        /// <summary>Sets the count of a counted type (never below 0) and tells its listeners and those of the sums it is part of.</summary>
        public void SetNotificationCount(SocialNotificationType type, int count)
        {
            // Sum types are derived, so writing one is refused with a warning.
            if (SUMS.ContainsKey(type))
            {
                logger.Warn("{0} is the sum of other counts; it cannot be set", type);
                return;
            }
            // Negative input is clamped, so -2 becomes 0.
            count = Math.Max(0, count);
            // An unchanged value notifies nobody; since a missing entry reads 0, setting an unset
            // Inbox to 0 reaches no listener.
            if (GetNotificationCount(type) == count)
            {
                return;
            }
            counts[type] = count;
            // The type's own listeners are told first, then those of each sum containing it.
            // Setting Inbox to 4 notifies the Inbox listeners and then the SocialHub listeners,
            // each receiving 4.
            Notify(type);
            foreach (KeyValuePair<SocialNotificationType, SocialNotificationType[]> sum in SUMS)
            {
                if (sum.Value.Contains(type))
                {
                    Notify(sum.Key);
                }
            }
        }

        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType == CompetitionDataManager.MANAGER_RELOADED_EVENT || eventType == CompetitionDataManager.COMPETITION_UPDATED_EVENT)
            {
                // Both events recompute the whole help count rather than adjusting it, so a
                // repeated event with the same count notifies no one.
                SetNotificationCount(SocialNotificationType.CompHelp, CompetitionDataManager.Instance.GetHelpRequestCount(false));
            }
        }

        private void Notify(SocialNotificationType type)
        {
            List<ISocialNotificationListener> list;
            if (!listeners.TryGetValue(type, out list))
            {
                return;
            }
            // The count is read once, so every listener in the loop gets the same value.
            int count = GetNotificationCount(type);
            // Iterates over a copy, so a listener may register or deregister inside its callback
            // without breaking the loop.
            foreach (ISocialNotificationListener listener in list.ToList())
            {
                listener.OnNotificationUpdate(type, count);
            }
        }

        private void OnInboxMessagesFetched(object sender, InboxChecker.NewMessagesFetchedEventArgs e)
        {
            // The badge shows the total number of messages in the fetch result, not only the newly
            // arrived ones.
            SetNotificationCount(SocialNotificationType.Inbox, e.AllMessages.Length);
        }

        private void OnInboxFetchError(object sender, InboxChecker.FetchErrorEventArgs e)
        {
            // A failed fetch leaves the inbox count as it was.
            logger.Info("No inbox count: {0}", e.Error != null ? e.Error.Message : "unknown error");
        }

        private void OnClanConnectionChange(object sender, ClanManagerEventArgs e)
        {
            WatchClientClan();
        }

        /// <summary>
        /// Moves the subscription from the previous proxy to the current clan's proxy, so only one
        /// proxy feeds UpdateClanRequestCount.
        /// </summary>
        private void WatchClientClan()
        {
            if (clanProxy != null)
            {
                clanProxy.OnUpdate -= UpdateClanRequestCount;
            }
            clanProxy = GS.Api != null ? ClientClanManager.ClientClanProxy() : null;
            if (clanProxy != null)
            {
                clanProxy.OnUpdate += UpdateClanRequestCount;
            }
            // Always recounts, which also sets the count to zero when there is no clan proxy.
            UpdateClanRequestCount();
        }

        private void UpdateClanRequestCount()
        {
            Clan clan = clanProxy != null ? clanProxy.Clan : null;
            // Counts pending join requests only for a member allowed to manage them; with 5
            // pending but no rights the count is 0.
            int pending = clan != null && ClanDataManager.CanManageRequests() ? clan.pending.Count : 0;
            SetNotificationCount(SocialNotificationType.ClanRequest, pending);
        }
    }
}
