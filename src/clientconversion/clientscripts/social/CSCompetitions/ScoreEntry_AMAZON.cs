/*
 * Holds one score record (points plus a timestamp) read from a data map, and turns it back into a
 * map. It can be compared and ordered so entries rank by points, with an earlier timestamp ranking
 * higher on a tie.
 */
namespace Kitty.Social.Competitions {
    using Core;
    using Core.JSON;
    using gs;
    using gs.data;
    using Kitty.Social.Competitions.Ops;
    using System;
    using System.Collections.Generic;

    public class ScoreEntry : IMappable, IComparable<ScoreEntry>, IEquatable<ScoreEntry> {
        private const string POINTS_PATH = "p";
        private const string TIMESTAMP_PATH = "t";

        /// <summary>
        /// Throws unless data is a non-null map. A missing "p" gives 0 points, and a missing "t"
        /// gives a default DateTime, which ToMap later leaves out.
        /// </summary>
        public ScoreEntry(object data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            if (gs.data.Data.As(data) as IDictionary<string, object> == null) {
                throw new ArgumentException("data is not a map", "data");
            }
            this.Points = gs.data.Data.Opt<int>(data, "p", 0);
            this.Timestamp = GSUtils.Opt<long, DateTime>(data, "t", new Func<long, DateTime>(DateUtils.FromTimestampMS), new DateTime());
        }

        /// <summary>
        /// Sorts by points first. On equal points the timestamp comparison is reversed, so the
        /// earlier entry ranks higher: with 10 points each, 09:00 against 10:00 gives 1, so the
        /// 09:00 entry is greater. Any entry is greater than null.
        /// </summary>
        public int CompareTo(ScoreEntry other) {
            if (other == null) {
                return 1;
            }
            int num = this.Points.CompareTo(other.Points);
            if (num == 0) {
                num = other.Timestamp.CompareTo(this.Timestamp);
            }
            return num;
        }

        public bool Equals(ScoreEntry other) {
            return (((other != null) && this.Points.Equals(other.Points)) && this.Timestamp.Equals(other.Timestamp));
        }

        /// <summary>
        /// Writes "t" only when the timestamp isn't the default DateTime, so a map with no "t"
        /// round-trips through the constructor unchanged. The points are passed with a predicate
        /// that matches zero.
        /// </summary>
        public IDictionary<string, object> ToMap() {
            Dictionary<string, object> data = gs.data.Data.Obj(new object[0]);
            GSUtils.Set<int>(data, "p", this.Points, new Func<int, bool>(0.Equals));
            if (this.Timestamp != new DateTime()) {
                gs.data.Data.Set(data, "t", DateUtils.ToTimestampMS(this.Timestamp));
            }
            return data;
        }

        public int Points { get; private set; }

        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Dirty is never read or written in this class; callers decide what it means.
        /// </summary>
        public bool Dirty { get; set; }
    }
}
