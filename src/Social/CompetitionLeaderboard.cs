/*
 * Parses a competition leaderboard from a server data map into clan entries sorted by points,
 * highest first. The constructor reads the map stored under the "entries" key. In that map each
 * key is a clan id and each value is that clan's score data, and every pair becomes one Entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Core;
using Core.AsyncTasks;
using gs;
using gs.data;

namespace Kitty.Social.Competitions
{
    public class Leaderboard
    {
        private const string ENTRIES_PATH = "entries";

        /// <summary>
        /// Throws on null data or a value that is not a map. A missing "entries" key falls back to
        /// an empty dictionary, giving an empty Entries array rather than an error.
        /// </summary>
        public Leaderboard(object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var dataAsDictionary = (IDictionary<string, object>)Data.As(data);
            if (dataAsDictionary == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            // Sorting is descending on the ScoreEntry built for each clan, so Entries[0] is the
            // top clan.
            this.Entries = Core.GSUtils.OptDictionary<object>(data, ENTRIES_PATH, x => x, new Dictionary<string, object>())
                .Select(kvp => new Entry(kvp.Key, kvp.Value))
                .OrderByDescending(x => x.Points)
                .ToArray();
        }

        public Entry[] Entries { get; private set; }

        public class Entry
        {
            private const string CLAN_ID_PATH = "id";

            /// <summary>
            /// The clan id comes from the key in the enclosing map. The data map is handed whole to
            /// ScoreEntry, after the same null and map checks as the leaderboard itself.
            /// </summary>
            public Entry(string clanId, object data)
            {
                if (data == null)
                {
                    throw new ArgumentNullException("data");
                }

                var dataAsDictionary = (IDictionary<string, object>)Data.As(data);
                if (dataAsDictionary == null)
                {
                    throw new ArgumentException("data is not a map", "data");
                }

                this.ClanId = clanId;
                this.Points = new ScoreEntry(data);
            }

            public string ClanId
            {
                get; private set;
            }

            public ScoreEntry Points
            {
                get; private set;
            }
        }
    }
}
