using System;
using System.Collections.Generic;
using gs;
using gs.data;
using gs.log;
using Kitty.Timing;

namespace Kitty.Managers
{
    /// <summary>
    /// The world's timers. LocalStateProvider keeps them in the player's state at "timers"; Provider is the one
    /// the current world uses (the world state sets it to LocalStateProvider while the player's world is
    /// shown). A visited world has none (the world state clears it as it exits, and the visit shows its host's
    /// world without the host's timers): there the calls find no timer and make none, as the visit's buildings
    /// expect. Timers complete on the frame after their time has passed: the providers are updated from
    /// MonoBehaviourProxy's Update.
    /// </summary>
    public static class WorldTimerManager
    {
        public const string STATE_PATH = "timers";

        /// <summary>An interval for a timer that should not complete until it is given a real one.</summary>
        public static readonly long TIMER_MAX_VALUE = (long)TimeSpan.MaxValue.TotalMilliseconds;

        private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Managers.WorldTimerManager");

        private static ITimerProvider localStateProvider;
        private static bool updating;

        /// <summary>The timers kept in the player's state (GS.Api.State "timers"), on the device clock.</summary>
        public static ITimerProvider LocalStateProvider
        {
            get
            {
                if (localStateProvider == null)
                {
                    localStateProvider = new LocalStateTimerProvider(StateTimers, NowMilliseconds);
                    StartUpdates();
                }
                return localStateProvider;
            }
        }

        /// <summary>The provider of the world on show, or null.</summary>
        public static ITimerProvider Provider { get; set; }

        public static ITimer CreateTimer(long interval, Action<string> onComplete = null)
        {
            ITimerProvider provider = CurrentProvider("create a timer");
            return provider == null ? null : provider.Create(interval, onComplete);
        }

        public static ITimer GetTimer(string id)
        {
            ITimerProvider provider = CurrentProvider("get timer " + id);
            return provider == null ? null : provider.Get(id);
        }

        public static ITimer StartTimer(string id, bool restart, Action<string> onComplete = null)
        {
            ITimerProvider provider = CurrentProvider("start timer " + id);
            return provider == null ? null : provider.Start(id, restart, onComplete);
        }

        public static bool DestroyTimer(string id)
        {
            ITimerProvider provider = CurrentProvider("destroy timer " + id);
            return provider != null && provider.Destroy(id);
        }

        public static int PruneTimers(int maxRemovalCount, HashSet<string> keysToPreserve)
        {
            ITimerProvider provider = CurrentProvider("prune timers");
            return provider == null ? 0 : provider.Prune(maxRemovalCount, keysToPreserve);
        }

        /// <summary>Completes the due timers of the local and current providers (once a frame).</summary>
        public static void Update()
        {
            if (localStateProvider != null)
            {
                localStateProvider.Update();
            }
            if (Provider != null && Provider != localStateProvider)
            {
                Provider.Update();
            }
        }

        private static ITimerProvider CurrentProvider(string what)
        {
            if (Provider == null)
            {
                logger.Debug("Cannot {0}: no timer provider is set", what);
            }
            return Provider;
        }

        private static IDictionary<string, object> StateTimers()
        {
            Client api = GS.Api;
            if (api == null || api.State == null)
            {
                return null;
            }
            return Data.GetOSD<IDictionary<string, object>>(api.State, STATE_PATH, new Dictionary<string, object>());
        }

        private static long NowMilliseconds()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        private static void StartUpdates()
        {
            if (!updating)
            {
                updating = true;
                MonoBehaviourProxy.Instance.UpdateEvent += Update;
            }
        }
    }
}
