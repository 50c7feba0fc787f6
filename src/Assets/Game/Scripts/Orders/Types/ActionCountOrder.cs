/*
 * Base for orders that complete on a tracked action count. Progress is the tracker's total for
 * ActionPath minus Anchor, and the order is complete once that progress reaches Count. Count,
 * Anchor and SeenCount live in stateData under short keys, which are written only when a value
 * differs from its default.
 */
using System;
using System.Collections.Generic;
using gs.data;
using Kitty.Tracking;

namespace Kitty.Orders.Types {
    public abstract class ActionCountOrder : Order {
        private const string COUNT_PATH = "c";
        private const string ANCHOR_PATH = "a";
        private const string SEEN_COUNT_PATH = "s";

        /// <summary>
        /// The default target of one action; a missing count key reads back as this value.
        /// </summary>
        private const long DEFAULT_COUNT = 1L;

        private long count;
        private long anchor;
        private long seenCount;

        /// <summary>
        /// Reading with the same defaults that the other constructor skips writing keeps a loaded
        /// order equal to a freshly built one.
        /// </summary>
        protected ActionCountOrder(IDictionary<string, object> data) : base(data) {
            this.count = Data.Opt<long>(this.stateData, COUNT_PATH, DEFAULT_COUNT);
            this.anchor = Data.Opt<long>(this.stateData, ANCHOR_PATH, 0L);
            this.seenCount = Data.Opt<long>(this.stateData, SEEN_COUNT_PATH, 0L);
        }

        protected ActionCountOrder(OrderRewards rewards, long count, long anchor, long seenCount = 0, TimeSpan timeLimit = default(TimeSpan), DateTime startedTime = default(DateTime))
            : base(rewards, timeLimit, startedTime) {
            this.count = count;
            if (count != DEFAULT_COUNT) {
                Data.Set(this.stateData, COUNT_PATH, count);
            }

            this.anchor = anchor;
            if (anchor != 0) {
                Data.Set(this.stateData, ANCHOR_PATH, anchor);
            }

            this.seenCount = seenCount;
            if (seenCount != 0) {
                Data.Set(this.stateData, SEEN_COUNT_PATH, seenCount);
            }
        }

        public long Count {
            get { return this.count; }

            set {
                if (this.count != value) {
                    this.count = value;
                    // The default-equality check is passed along with the value, which mirrors the
                    // constructor's rule of not storing defaults.
                    this.SetStateProperty(COUNT_PATH, this.count, DEFAULT_COUNT.Equals);
                }
            }
        }

        public long Anchor {
            get { return this.anchor; }

            set {
                if (this.anchor != value) {
                    this.anchor = value;
                    this.SetStateProperty(ANCHOR_PATH, this.anchor, 0L.Equals);
                }
            }
        }

        public long SeenCount {
            get { return this.seenCount; }

            set {
                if (this.seenCount != value) {
                    this.seenCount = value;
                    this.SetStateProperty(SEEN_COUNT_PATH, this.seenCount, 0L.Equals);
                }
            }
        }

        public abstract string ActionPath { get; }

        public long GetActionCount(IActionTracker actions) {
            return actions.GetTrackCount(this.ActionPath);
        }

        /// <summary>
        /// Anchor is the tracker total to measure from, so actions counted before it don't count
        /// toward the order.
        /// </summary>
        public long GetRelativeActionCount(IActionTracker actions) {
            return this.GetActionCount(actions) - this.anchor;
        }

        /// <summary>
        /// Example: Anchor 10 and Count 3 with a tracker total of 12 gives 2, so the order is not
        /// complete; at 13 it is complete.
        /// </summary>
        public bool GetIsComplete(IActionTracker actions) {
            return this.GetRelativeActionCount(actions) >= this.count;
        }
    }
}
