/*
 * Calls a flush function whenever one of four global events arrives. It subscribes to them in the
 * constructor and unsubscribes in Dispose. APPLICATION_GAINED_FOCUS is rate limited: its flush is
 * skipped while fewer than 15 units of NowLocalTimestamp have passed since the last flush it
 * allowed. The first event of a limited type always flushes, because no timestamp is stored for it
 * yet.
 */
namespace Kitty.State
{
    using System;
    using System.Collections.Generic;
    using Core;
    using Managers;

    public class ImmediateFlushResponder : IEventHandler, IDisposable
    {
        private static readonly string[] EVENT_TYPES = new string[]
        { 
            "IAP_SUCCEEDED",
            "SOCIAL_CONNECTED_STATE_CHANGED",
            "STATE_FLUSH_REQUESTED",
            "APPLICATION_GAINED_FOCUS"
        };

        /// <summary>
        /// Maps an event type to the minimum gap between flushes it may trigger; types not listed
        /// are never limited.
        /// </summary>
        private static readonly Dictionary<string, int> EVENT_TO_FLUSH_LIMITER = new Dictionary<string, int> 
        { 
            { "APPLICATION_GAINED_FOCUS", 15 }
        };

        private readonly Action flushFunc;
        private Dictionary<string, long> eventFlushTimestamps = new Dictionary<string, long>();

        public ImmediateFlushResponder(Action flushFunc)
        {
            if (flushFunc == null)
            {
                throw new ArgumentNullException("flushFunc");
            }
            this.flushFunc = flushFunc;
            foreach (string eventType in EVENT_TYPES)
            {
                GlobalEventDispatcher.Subscribe(eventType, this);
            }
        }

        public void Dispose()
        {
            foreach (string eventType in EVENT_TYPES)
            {
                GlobalEventDispatcher.Unsubscribe(eventType, this);
            }
            // Clears the cooldown history, so nothing about past focus events is kept after
            // disposal.
            eventFlushTimestamps.Clear();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            // Events outside EVENT_TYPES are ignored.
            if (Array.IndexOf(EVENT_TYPES, eventType) != -1)
            {
                if (EVENT_TO_FLUSH_LIMITER.ContainsKey(eventType))
                {
                    var nowTimestamp = ServerTimestampManager.NowLocalTimestamp;
                    if (eventFlushTimestamps.ContainsKey(eventType))
                    {
                        var lastEventTimestamp = eventFlushTimestamps[eventType];
                        var eventCooldownInSeconds = EVENT_TO_FLUSH_LIMITER[eventType];

                        // If the last allowed flush was at 100 and the event arrives at 110, then
                        // 15 > 10 and the event is skipped without updating the timestamp. At 116,
                        // 15 > 16 is false, so it flushes and stores 116. The window therefore
                        // counts from the last flush, not the last event.
                        if (eventCooldownInSeconds > nowTimestamp - lastEventTimestamp)
                        {
                            return;
                        }
                    }
                    eventFlushTimestamps[eventType] = nowTimestamp;
                }
                flushFunc();
            }
        }
    }
}
