/*
 * Keeps a local copy of one clan and turns each edit into a request to the server. Apply reads a
 * server clan map into the properties and fills in defaults for missing keys; both the constructor
 * and Update use it, and Update then raises OnChange. Every public operation builds a small
 * request map and goes through Send, which adds the clan's id and passes the request, with this
 * clan, to the manager; the single-field setters go first through SetField and change. Apart from
 * connected, the properties change only through Apply, never directly from an operation.
 */
using System;
using System.Collections.Generic;
using gs.data;

namespace gs.clan
{
    /// <summary>
    /// A clan as the server describes it: {"id", "displayName", "displayImage", "motto", "description", "language",
    /// "country", "region", "visibility", "joinPermission", "createdBy", "createdAt", "updatedBy", "updatedAt"
    /// (seconds), "players": {playerId: {"rank", "joinedAt", ...}}, "pending": {playerId: {"requestedAt",
    /// "joinMessage"}}, "banned": {playerId: {...}}, "data": {the game's own fields}}.
    /// The methods ask the server to change the clan (see AsyncOpClanManager for the ops); when it answers with the
    /// new clan data the clan is updated and OnChange is raised. connected is true for the player's own clan as
    /// ClanManager.currentClan holds it; the clans made by createLocal are copies.
    /// </summary>
    public class Clan
    {
        /// <summary>
        /// Every request goes out through this manager, which is set once at construction.
        /// </summary>
        private readonly AsyncOpClanManager manager;

        /// <summary>
        /// Apply throws ArgumentException when source is null or has no non-empty id, so no Clan is
        /// ever built without an id.
        /// </summary>
        internal Clan(AsyncOpClanManager manager, IDictionary<string, object> source)
        {
            this.manager = manager;
            Apply(source);
        }

        public event EventHandler<ClanEventArgs> OnChange;

        /// <summary>
        /// Always a non-empty string once constructed, because Apply refuses any source without
        /// one.
        /// </summary>
        public string id { get; private set; }
        /// <summary>
        /// Only code in the assembly can set this; the constructor leaves it false.
        /// </summary>
        public bool connected { get; internal set; }
        public string createdBy { get; private set; }
        public long createdAt { get; private set; }
        public string updatedBy { get; private set; }
        public long updatedAt { get; private set; }
        public string displayName { get; private set; }
        public string displayImage { get; private set; }
        public string motto { get; private set; }
        public string description { get; private set; }
        public int visibility { get; private set; }
        public JoinPermission joinPermission { get; private set; }
        public string language { get; private set; }
        public string country { get; private set; }
        public Region region { get; private set; }
        public IDictionary<string, object> players { get; private set; }
        public IDictionary<string, object> pending { get; private set; }
        public IDictionary<string, object> banned { get; private set; }
        public IDictionary<string, object> data { get; private set; }

        /// <summary>Asks to join the clan; data goes with the request ("joinMessage"). success gets {"status": "joined"|"requested"}.</summary>
        public void join(IDictionary<string, object> data, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            // A null data is replaced by an empty map, so the request always carries a "data" map;
            // accept, invite and ban do the same.
            Send("clan.join", Data.Obj("data", data ?? new Dictionary<string, object>()), success, failure);
        }

        public void leave(Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            // The request carries only the clanId that Send adds.
            Send("clan.leave", Data.Obj(), success, failure);
        }

        /// <summary>Changes several of the clan's fields at once: {"displayName": ..., "joinPermission": ..., ...}.</summary>
        public void change(IDictionary<string, object> changes, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.change", Data.Obj("changes", changes), success, failure);
        }

        /// <summary>Sets fields of the clan's own data (clan.data).</summary>
        public void updateData(IDictionary<string, object> data, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.updateData", Data.Obj("data", data), success, failure);
        }

        public void setName(string name, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            SetField("displayName", name, success, failure);
        }

        public void setImage(string image, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            SetField("displayImage", image, success, failure);
        }

        public void setMotto(string motto, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            SetField("motto", motto, success, failure);
        }

        public void setDescription(string description, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            SetField("description", description, success, failure);
        }

        public void setLanguage(string language, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            SetField("language", language, success, failure);
        }

        public void setCountry(string country, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            SetField("country", country, success, failure);
        }

        public void setRegion(Region region, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            // The enum is sent as its number: Region.Europe goes as 3, and setJoinPermission
            // likewise sends PENDING as 1.
            SetField("region", (long)region, success, failure);
        }

        public void setJoinPermission(JoinPermission joinPermission, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            SetField("joinPermission", (long)joinPermission, success, failure);
        }

        /// <summary>Accepts a player's request to join; data becomes the new member's entry in players.</summary>
        public void accept(string playerId, IDictionary<string, object> data, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.accept", Data.Obj("playerId", playerId, "data", data ?? new Dictionary<string, object>()), success, failure);
        }

        public void decline(string playerId, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            // decline, uninvite, kick and unban send just the playerId next to the clanId.
            Send("clan.decline", Data.Obj("playerId", playerId), success, failure);
        }

        public void invite(string playerId, IDictionary<string, object> data, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.invite", Data.Obj("playerId", playerId, "data", data ?? new Dictionary<string, object>()), success, failure);
        }

        public void uninvite(string playerId, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.uninvite", Data.Obj("playerId", playerId), success, failure);
        }

        /// <summary>Raises a member to rank (a higher rank than they have).</summary>
        public void promote(string playerId, Rank rank, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            // The rank goes as its number, so Rank.Elder is sent as 2; this method does not
            // compare it with the member's current rank.
            Send("clan.promote", Data.Obj("playerId", playerId, "rank", (long)rank), success, failure);
        }

        /// <summary>Lowers a member to rank (a lower rank than they have).</summary>
        public void demote(string playerId, Rank rank, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.demote", Data.Obj("playerId", playerId, "rank", (long)rank), success, failure);
        }

        public void kick(string playerId, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.kick", Data.Obj("playerId", playerId), success, failure);
        }

        /// <summary>Sets fields of a member's entry in players (e.g. "optedOut").</summary>
        public void update(string playerId, IDictionary<string, object> data, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.update", Data.Obj("playerId", playerId, "data", data), success, failure);
        }

        public void ban(string playerId, long minutes, IDictionary<string, object> data, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            // minutes is passed on as given, with no range check here.
            Send("clan.ban", Data.Obj("playerId", playerId, "minutes", minutes, "data", data ?? new Dictionary<string, object>()), success, failure);
        }

        public void unban(string playerId, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.unban", Data.Obj("playerId", playerId), success, failure);
        }

        /// <summary>The clan's data as the server sends it.</summary>
        public IDictionary<string, object> ToMap()
        {
            // The enums and visibility are stored as long values, so a RESTRICTED joinPermission
            // appears as 2L, the same numeric form that setRegion and setJoinPermission send.
            return Data.Obj(
                "id", id,
                "createdBy", createdBy,
                "createdAt", createdAt,
                "updatedBy", updatedBy,
                "updatedAt", updatedAt,
                "displayName", displayName,
                "displayImage", displayImage,
                "motto", motto,
                "description", description,
                "visibility", (long)visibility,
                "joinPermission", (long)joinPermission,
                "language", language,
                "country", country,
                "region", (long)region,
                "players", players,
                "pending", pending,
                "banned", banned,
                "data", data);
        }

        /// <summary>Takes the clan's new data (the whole clan as the server sent it) and raises OnChange.</summary>
        internal void Update(IDictionary<string, object> source)
        {
            // Apply checks the id before it assigns anything, so a source without an id throws and
            // leaves both the clan and its listeners untouched.
            Apply(source);
            // Copying the event to a local first means a handler removed between the null check
            // and the call cannot cause a NullReferenceException; by then every field already
            // holds the new data.
            EventHandler<ClanEventArgs> handler = OnChange;
            if (handler != null)
            {
                handler(this, new ClanEventArgs(this));
            }
        }

        private void Apply(IDictionary<string, object> source)
        {
            // This check comes before any assignment, so a rejected source changes no property;
            // with its null default, Data.Opt treats a missing id like an empty one.
            if (source == null || string.IsNullOrEmpty(Data.Opt<string>(source, "id", null)))
            {
                throw new ArgumentException("Clan data needs an id", "source");
            }
            // The other keys fall back when absent: null for createdBy and updatedBy, 0 for the
            // times and visibility, empty strings for the text fields, and AUTO and Unknown for
            // the enums.
            id = Data.Get<string>(source, "id");
            createdBy = Data.Opt<string>(source, "createdBy", null);
            createdAt = Data.Opt<long>(source, "createdAt", 0L);
            updatedBy = Data.Opt<string>(source, "updatedBy", null);
            updatedAt = Data.Opt<long>(source, "updatedAt", 0L);
            displayName = Data.Opt<string>(source, "displayName", string.Empty);
            displayImage = Data.Opt<string>(source, "displayImage", string.Empty);
            motto = Data.Opt<string>(source, "motto", string.Empty);
            description = Data.Opt<string>(source, "description", string.Empty);
            visibility = Data.Opt<int>(source, "visibility", 0);
            joinPermission = Data.Opt<JoinPermission>(source, "joinPermission", JoinPermission.AUTO);
            language = Data.Opt<string>(source, "language", string.Empty);
            country = Data.Opt<string>(source, "country", string.Empty);
            region = Data.Opt<Region>(source, "region", Region.Unknown);
            // Each nested map goes through Map, so a source with no "banned" key leaves banned as
            // an empty dictionary rather than null.
            players = Map(source, "players");
            pending = Map(source, "pending");
            banned = Map(source, "banned");
            data = Map(source, "data");
        }

        private static IDictionary<string, object> Map(IDictionary<string, object> source, string key)
        {
            // When the key is absent, Opt returns the null default; if Clone then yields null, the
            // ?? supplies a fresh empty dictionary, so callers never get null.
            return Data.Clone(Data.Opt<IDictionary<string, object>>(source, key, null)) ?? new Dictionary<string, object>();
        }

        private void SetField(string field, object value, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            // Wraps the one field in a changes map, so setMotto("Hi") sends clan.change with
            // {"changes": {"motto": "Hi"}, "clanId": id}.
            change(Data.Obj(field, value), success, failure);
        }

        private void Send(string op, Dictionary<string, object> request, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            // Written last, so it overwrites any clanId already in the request; it uses the id as
            // it stands at call time, which a later Update may replace.
            request["clanId"] = id;
            manager.Send(op, request, this, success, failure);
        }
    }
}
