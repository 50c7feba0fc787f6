using System.Collections.Generic;
using System.Linq;
using System.Text;
using gs;
using gs.clan;
using gs.data;
using Kitty.AsyncTasks;
using Kitty.DataModel;
using Kitty.DataModel.Clans;
using Kitty.Managers;

namespace Kitty.Social.Clans.Ops
{
	public partial class SearchClanOp : GsApiTask<IList<object>, IList<object>, int, int>
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="filters">Filters for search.</param>
		/// <param name="limit">Max number of items in response.</param>
		/// <param name="offset">Used for paging. This zero-indexed offset identifies the first
		/// item in the set of matching results to return.</param>
		public SearchClanOp(IList<object> filters, int limit, int offset)
            : this(filters, CreateDefaultOrdering(), limit, offset)
		{ }

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="name">Value of partial clan name to match.</param>
		/// <param name="limit">Max number of items in response.</param>
		/// <param name="offset">Used for paging. This zero-indexed offset identifies the first
		/// item in the set of matching results to return.</param>
		public SearchClanOp(string name, int limit, int offset = 0)
            : this(CreateSearchFilters(name), CreateDefaultOrdering(), limit, offset)
		{ }

        /// <summary>
        /// Ctor. Used to search for a clan with the specified ID.
        /// </summary>
        /// <param name="clanId">Clan identifier.</param>
        public SearchClanOp(string clanId)
            : this(filters: Data.Arr(string.Format("meta().id LIKE '%clan:{0}'", EscapeQuotedLiteral(clanId))),
                   ordering: new object[0],
                   limit: 1,
                   offset: 0)
        { }

		/// <summary>
		/// Ctor. Searches for clans by given clan ID strings. Results will not be sorted.
		/// </summary>
		/// <param name="clanIds">List of clan identifiers to search for.</param>
		/// <param name="limit">Limit.</param>
		/// <param name="offset">Offset.</param>
		public SearchClanOp(string[] clanIds, int limit = -1, int offset = 0)
            : this(filters: Data.Arr(string.Format("ANY id IN {0} SATISFIES meta().id LIKE '%clan:' || id END",
                                                   JSON.Stringify(clanIds))),
                   ordering: new object[0],
                   limit: (limit >= 0) ? limit : clanIds.Length,
                   offset: offset)
		{ }

		/// <summary>
		/// Ctor. Searches for clans by given clan ID strings, using the given ordering.
		/// </summary>
		/// <param name="clanIds">List of clan identifiers to search for.</param>
		/// <param name="ordering">Ordering.</param>
		/// <param name="limit">Limit.</param>
		/// <param name="offset">Offset.</param>
		public SearchClanOp(string[] clanIds, IList<object> ordering, int limit, int offset = 0)
            : this(filters: Data.Arr(string.Format("ANY id IN {0} SATISFIES meta().id LIKE '%clan:' || id END",
                                                   JSON.Stringify(clanIds))),
                   ordering: ordering,
                   limit: limit,
                   offset: offset)
		{ }

		/// <summary>
		/// Gets the identifiers of the clans that were found.
		/// </summary>
		/// <value>The found clan identifiers.</value>
		public IEnumerable<string> FoundClanIds { get; private set; }

        protected override void Succeed(IDictionary<string, object> successData)
        {
            if (successData != null)
            {
                // The "clans" list is cast lazily. FoundClanIds is a deferred projection over that
                // same list, so it reflects the response list each time it is enumerated.
                IEnumerable<Clan> clans = Data.Get<IList<object>>(successData, "clans").Cast<Clan>();
                // Clans are cached before base.Succeed, so success listeners can already read them
                // from ClientClanManager.
                ClientClanManager.CacheClans(clans);
                FoundClanIds = clans.Select(clan => clan.id);
            }
            else
            {
                // A null response still yields an empty, non-null FoundClanIds.
                FoundClanIds = new string[0];
            }

            base.Succeed(successData);
        }

        /// <summary>
        /// Create a set of recommended clan filters based on the local player's settings.
        /// </summary>
        /// <param name="currentClanId">Id of the clan to exclude from the suggestions</param>
        /// <param name="friendIds">Ids of any facebook friends to exclude</param>
        /// <returns>A collection of filter strings</returns>
        public static IList<object> CreateRecommendedFilters(string currentClanId = null,
                                                             IEnumerable<string> friendIds = null)
        {
            List<object> filters = Data.Arr();

            ClanSettingsDef settingsDef = ClanDataManager.ClanSettings;
            StringBuilder filterBuilder = new StringBuilder();

            if (currentClanId != null)
            {
                // Excludes the current clan by key suffix: clan id "42" drops any document whose
                // id ends in ":42".
                filterBuilder.Append($"meta().id not like '%:{EscapeQuotedLiteral(currentClanId)}' AND ");
            }

            // All clauses form one filter string joined by " AND ". Each clause but the last ends
            // with " AND ", so the optional friend clause has to start with one.
            filterBuilder.Append($"d.joinPermission < {settingsDef.SuggestJoinPermission} AND ");
            filterBuilder.Append($"OBJECT_LENGTH(d.players) BETWEEN {settingsDef.SuggestMinMembers} AND {settingsDef.SuggestMaxMembers} AND ");
            // This is excluding clans with higher level requirements than ours.
            filterBuilder.Append($@"[d.data.minLevel is MISSING or d.data.minLevel<={PlayerModel.Instance.Level}] AND ");
            filterBuilder.Append($"d.language='{I2.Loc.LocalizationManager.CurrentLanguageCode}' AND ");
            // updatedAt is compared in seconds. With a 7-day threshold, 604800 seconds are
            // subtracted, keeping clans updated within the last week.
            filterBuilder.Append($"d.updatedAt >= (NOW_MILLIS() / 1000 - {settingsDef.SuggestActivityThreshold.TotalSeconds}) AND ");
            filterBuilder.Append($"OBJECT_LENGTH(d.pending) <= {settingsDef.SuggestMaxPendingRequests}");

            if (friendIds != null)
            {
                // Keeps only clans in which no member id appears in friendIds. The ids are written
                // inline as a JSON array literal.
                filterBuilder.Append($" AND every playerId in OBJECT_NAMES(d.players) SATISFIES ARRAY_CONTAINS({JSON.Stringify(friendIds.ToArray())}, playerId) == false END");
            }

            // The result has a single filter entry, unlike CreateSearchFilters, which returns one
            // entry per condition.
            filters.Add(filterBuilder.ToString());

            return filters;
        }

        /// <summary>
        /// Create a set of filters based on text inputted by the player.
        /// </summary>
        /// <param name="name">Name filter from search input field</param>
        /// <param name="currentClanId">Exclude current clan id</param>
        /// <returns>Filter collection to be passed to ops</returns>
        public static IList<object> CreateSearchFilters(string name, string currentClanId = null)
        {
            StringBuilder query = new StringBuilder();
            query.Append("\"");
            // name must be non-null. Split() breaks on whitespace, and each word is preceded by
            // '%', so "Red Cat" becomes "%red%cat%". A double space adds an extra '%', which still
            // matches the same names.
            foreach (var queryPart in name.Split())
            {
                query.Append('%');
                // Backslashes are doubled before quotes are escaped, so the backslashes added for
                // quotes are not doubled again. This escaping suits the double-quoted literal
                // built here.
                query.Append(queryPart.Replace("\\", "\\\\").Replace("\"", "\\\""));
            }
            query.Append("%\"");

            // The pattern is lowercased to match the lower(d.name) comparison below, which makes
            // the search case-insensitive.
            string match = query.ToString().ToLower();

            List<object> filters = Data.Arr("d.joinPermission < 2",
                                            "lower(d.name) like " + match,
                                            "OBJECT_LENGTH(d.players)!=0");

            if (currentClanId != null)
            {
                filters.Add($"meta().id not like '%:{EscapeQuotedLiteral(currentClanId)}'");
            }

            return filters;
        }

		private static IList<object> CreateDefaultOrdering()
		{
            // The most recently updated clans come first.
            return Data.Arr("d.updatedAt desc");
		}

        private static string EscapeQuotedLiteral(string value)
        {
            // Used for single-quoted literals. Backslashes are escaped first for the same reason
            // as above. A null value is returned as null.
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
