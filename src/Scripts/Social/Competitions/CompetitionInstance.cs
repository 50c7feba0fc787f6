/*
 * Turns one competition's server map into read-only properties: id, league, leaderboard, last
 * update, start and end times, and per-clan points. Timestamps are stored as epoch milliseconds
 * and converted with DateUtils.FromTimestampMS. The nested ClanInfo wraps one clan's points as a
 * ScoreEntry and can write itself back to a map. Both constructors reject null and non-map input
 * before reading any path.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.JSON;
using Kitty.Managers;

namespace Kitty.Social.Competitions {
    public partial class CompetitionInstance : IMappable {
        private const string ID_PATH = "id";
        private const string LAST_UPDATE_PATH = "lastupdate";
        private const string LEAGUE_PATH = "league";
        private const string LEADERBOARD_PATH = "leaderboard";
        private const string START_TIME_PATH = "starttime";
        private const string END_TIME_PATH = "endtime";
        private const string CLANS_PATH = "clans";

        public CompetitionInstance(object data) {
            if (data == null)
                throw new ArgumentNullException("data");

            // This check happens before any field is read, so every path lookup below runs against
            // a dictionary.
            if ((IDictionary<string, object>)gs.data.Data.As(data) == null)
                throw new ArgumentException("data is not a map", "data");

            // Id is read with Get, while every other field uses an Opt variant that tolerates a
            // missing key.
            this.Id = gs.data.Data.Get<string>(data, ID_PATH);
            this.LastUpdate = GSUtils.Opt<long, DateTime>(data, LAST_UPDATE_PATH, DateUtils.FromTimestampMS);
            this.League = gs.data.Data.Opt<string>(data, LEAGUE_PATH);
            this.Leaderboard = gs.data.Data.Opt<string>(data, LEADERBOARD_PATH);
            this.StartTime = GSUtils.Opt<long, DateTime>(data, START_TIME_PATH, DateUtils.FromTimestampMS);
            this.EndTime = GSUtils.Opt<long, DateTime>(data, END_TIME_PATH, DateUtils.FromTimestampMS);
            // Each value in the clans map is parsed into a ClanInfo under the same key. When the
            // key is absent, an empty dictionary is used, so Clans is not null.
            this.Clans = GSUtils.OptDictionary(data, CLANS_PATH, (x) => new ClanInfo(x), new Dictionary<string, ClanInfo>());
        }

        public string Id { get; private set; }
        public DateTime LastUpdate { get; private set; }
        public string League { get; private set; }
        public string Leaderboard { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }

        public Dictionary<string, ClanInfo> Clans { get; private set; }

        public bool Dirty { get; set; }

        public class ClanInfo : IMappable {
            private const string POINTS_PATH = "points";

            public ClanInfo(object data) {
                if (data == null)
                    throw new ArgumentNullException("data");

                if ((IDictionary<string, object>)gs.data.Data.As(data) == null)
                    throw new ArgumentException("data is not a map", "data");

                // A missing points entry falls back to an empty map, so a ScoreEntry is always
                // built from a map.
                this.Points = new ScoreEntry(gs.data.Data.Opt<object>(data, POINTS_PATH, new Dictionary<string, object>()));
            }

            public ScoreEntry Points { get; private set; }

            public bool Dirty { get; set; }

            public IDictionary<string, object> ToMap() {
                var data = gs.data.Data.Obj();
                // DictionaryUtils.IsNullOrEmpty is passed to Set as the check applied to the
                // points map.
                GSUtils.Set(data, POINTS_PATH, Points.ToMap(), DictionaryUtils.IsNullOrEmpty);
                return data;
            }
        }
    }
}
