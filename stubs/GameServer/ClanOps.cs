// Stand-in for the game's server: the clan ops of gs.clan.AsyncOpClanManager (clan.*), answered from the server's clans.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GameServer
{
    public partial class Ops
    {
        // gs.clan error codes and ranks
        private const long NOT_CONNECTED = 1, NOT_AUTHORIZED = 3, NOT_ALLOWED = 4, NOT_REQUESTED = 5, ALREADY_REQUESTED = 6,
            NOT_INVITED = 7, NOT_BANNED = 9, ALREADY_BANNED = 10, CLAN_FULL = 12, NOT_FOUND = 13, ALREADY_IN_CLAN = 15;
        private const long LEADER = 1, ELDER = 2, MEMBER = 3;
        private const long AUTO = 0, PENDING = 1, RESTRICTED = 2;
        private const long SYSTEM_MESSAGE = 1;
        private const int MAX_MEMBERS = 50;

        private void AddClanOps()
        {
            Add("clan.current", (me, a) => Tree.Obj("clan", data.ClanOf((string)me["id"])));
            Add("clan.create", ClanCreate);
            Add("clan.search", ClanSearch);
            Add("clan.join", ClanJoin);
            Add("clan.leave", ClanLeave);
            Add("clan.change", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                foreach (KeyValuePair<string, object> kvp in Tree.Map(a, "changes") ?? new Dictionary<string, object>())
                {
                    if (kvp.Key == "id" || kvp.Key == "players" || kvp.Key == "pending" || kvp.Key == "banned")
                    {
                        throw new OpError(NOT_ALLOWED, "cannot change " + kvp.Key);
                    }
                    clan[kvp.Key] = kvp.Value;
                }
            }));
            Add("clan.updateData", (me, a) => Change(me, a, MEMBER, (clan, p) =>
            {
                Dictionary<string, object> clanData = Tree.MapAt(clan, "data");
                foreach (KeyValuePair<string, object> kvp in Tree.Map(a, "data") ?? new Dictionary<string, object>())
                {
                    clanData[kvp.Key] = kvp.Value;
                }
            }));
            Add("clan.accept", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                if (Tree.Get(clan, "pending." + p) == null)
                {
                    throw new OpError(NOT_REQUESTED, p + " did not ask to join");
                }
                Tree.MapAt(clan, "pending").Remove(p);
                AddMember(clan, p, Tree.Map(a, "data"));
                PostJoined(clan, p);
            }));
            Add("clan.decline", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                if (!Tree.MapAt(clan, "pending").Remove(p))
                {
                    throw new OpError(NOT_REQUESTED, p + " did not ask to join");
                }
            }));
            Add("clan.invite", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                KnownPlayer(p);
                Tree.MapAt(clan, "invited")[p] = Tree.Obj("invitedBy", me["id"], "invitedAt", GameData.NowSeconds, "data", Tree.Map(a, "data"));
            }));
            Add("clan.uninvite", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                if (!Tree.MapAt(clan, "invited").Remove(p))
                {
                    throw new OpError(NOT_INVITED, p + " is not invited");
                }
            }));
            Add("clan.kick", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                Outranks(clan, me, p);
                Tree.MapAt(clan, "players").Remove(p);
            }));
            Add("clan.update", (me, a) => Change(me, a, MEMBER, (clan, p) =>
            {
                if (p != (string)me["id"])
                {
                    Outranks(clan, me, p);
                }
                Dictionary<string, object> entry = Member(clan, p);
                foreach (KeyValuePair<string, object> kvp in Tree.Map(a, "data") ?? new Dictionary<string, object>())
                {
                    if (kvp.Key != "rank")
                    {
                        entry[kvp.Key] = kvp.Value;
                    }
                }
            }));
            Add("clan.promote", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                long rank = Tree.Long(a, "rank");
                Dictionary<string, object> entry = Member(clan, p);
                if (rank < Rank(clan, (string)me["id"]) || rank >= Tree.Long(entry, "rank") || rank < LEADER)
                {
                    throw new OpError(NOT_AUTHORIZED, "cannot promote " + p + " to rank " + rank);
                }
                if (rank == LEADER)
                {
                    Member(clan, (string)me["id"])["rank"] = ELDER;
                }
                entry["rank"] = rank;
            }));
            Add("clan.demote", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                long rank = Tree.Long(a, "rank");
                Outranks(clan, me, p);
                Dictionary<string, object> entry = Member(clan, p);
                if (rank <= Tree.Long(entry, "rank") || rank > MEMBER)
                {
                    throw new OpError(NOT_AUTHORIZED, "cannot demote " + p + " to rank " + rank);
                }
                entry["rank"] = rank;
            }));
            Add("clan.ban", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                if (Tree.Get(clan, "banned." + p) != null)
                {
                    throw new OpError(ALREADY_BANNED, p + " is banned already");
                }
                if (Tree.Get(clan, "players." + p) != null)
                {
                    Outranks(clan, me, p);
                    Tree.MapAt(clan, "players").Remove(p);
                }
                Tree.MapAt(clan, "pending").Remove(p);
                long minutes = Tree.Long(a, "minutes");
                Tree.MapAt(clan, "banned")[p] = Tree.Obj("bannedBy", me["id"], "until", minutes > 0 ? GameData.NowSeconds + minutes * 60 : 0L,
                    "data", Tree.Map(a, "data"));
            }));
            Add("clan.unban", (me, a) => Change(me, a, ELDER, (clan, p) =>
            {
                if (!Tree.MapAt(clan, "banned").Remove(p))
                {
                    throw new OpError(NOT_BANNED, p + " is not banned");
                }
            }));
        }

        private Dictionary<string, object> ClanOfRequest(Dictionary<string, object> args)
        {
            Dictionary<string, object> clan = data.Clan(Tree.Str(args, "clanId"));
            if (clan == null)
            {
                throw new OpError(NOT_FOUND, "no such clan: " + Tree.Str(args, "clanId"));
            }
            return clan;
        }

        private static long Rank(Dictionary<string, object> clan, string playerId)
        {
            return Tree.Long(clan, "players." + playerId + ".rank", 0);
        }

        private static Dictionary<string, object> Member(Dictionary<string, object> clan, string playerId)
        {
            Dictionary<string, object> entry = Tree.Map(clan, "players." + playerId);
            if (entry == null)
            {
                throw new OpError(NOT_CONNECTED, playerId + " is not a member");
            }
            return entry;
        }

        private static void Outranks(Dictionary<string, object> clan, Dictionary<string, object> me, string playerId)
        {
            if (Rank(clan, (string)me["id"]) >= Tree.Long(Member(clan, playerId), "rank"))
            {
                throw new OpError(NOT_AUTHORIZED, "the player does not outrank " + playerId);
            }
        }

        /// <summary>The chat server's notice in the clan's channel that a player joined (a SYSTEM message, from no one).</summary>
        private void PostJoined(Dictionary<string, object> clan, string playerId)
        {
            string channel = (string)clan["id"];
            List<object> messages = Tree.Get(data.Chat, channel) as List<object>;
            if (messages == null)
            {
                messages = new List<object>();
                data.Chat[channel] = messages;
            }
            messages.Add(Tree.Obj("id", data.NextId("c"), "from", null, "name", null,
                "text", Tree.Str(data.Player(playerId), "name", playerId) + " joined the clan", "type", SYSTEM_MESSAGE, "ts", GameData.Now));
        }

        private static void AddMember(Dictionary<string, object> clan, string playerId, Dictionary<string, object> entryData)
        {
            Dictionary<string, object> players = Tree.MapAt(clan, "players");
            if (players.Count >= MAX_MEMBERS)
            {
                throw new OpError(CLAN_FULL, "the clan is full");
            }
            Dictionary<string, object> entry = entryData == null ? new Dictionary<string, object>() : (Dictionary<string, object>)Json.Clone(entryData);
            entry["rank"] = MEMBER;
            entry["joinedAt"] = GameData.NowSeconds;
            players[playerId] = entry;
            Tree.MapAt(clan, "invited").Remove(playerId);
        }

        /// <summary>A change to the clan of the request by a member of at least minRank, on the player "playerId" of the args.</summary>
        private object Change(Dictionary<string, object> me, Dictionary<string, object> args, long minRank,
            Action<Dictionary<string, object>, string> change)
        {
            Dictionary<string, object> clan = ClanOfRequest(args);
            long rank = Rank(clan, (string)me["id"]);
            if (rank == 0)
            {
                throw new OpError(NOT_CONNECTED, "not a member of clan " + clan["id"]);
            }
            if (rank > minRank)
            {
                throw new OpError(NOT_AUTHORIZED, "the player's rank cannot do that");
            }
            change(clan, Tree.Str(args, "playerId"));
            clan["updatedBy"] = me["id"];
            Touch(clan);
            return Tree.Obj("clan", clan);
        }

        private object ClanCreate(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            if (data.ClanOf((string)me["id"]) != null)
            {
                throw new OpError(ALREADY_IN_CLAN, "the player is in a clan already");
            }
            string id = data.NextId("clan");
            Dictionary<string, object> clan = Tree.Obj(
                "id", id, "displayName", Required(args, "name"), "displayImage", "", "motto", "", "description", "",
                "language", "", "country", "", "region", 0L, "visibility", 0L, "joinPermission", AUTO,
                "createdBy", me["id"], "createdAt", GameData.NowSeconds, "updatedBy", me["id"], "updatedAt", GameData.NowSeconds,
                "players", Tree.Obj((string)me["id"], Tree.Obj("rank", LEADER, "joinedAt", GameData.NowSeconds)),
                "pending", new Dictionary<string, object>(), "banned", new Dictionary<string, object>(),
                "data", Tree.Map(args, "data") ?? new Dictionary<string, object>());
            data.Clans[id] = clan;
            return Tree.Obj("clan", clan);
        }

        /// <summary>
        /// The filters are the game's query strings: clan ids ("meta().id LIKE '%clan:ID'", "ANY id IN [...] ...")
        /// pick those clans, "meta().id not like '%:ID'" leaves one out, and the name typed in the search
        /// (lower(d.name) like "%text%", % any run of characters, _ any one) must match the clan's name. Closed
        /// clans are only found by id. Ordered by name, then paged.
        /// </summary>
        private object ClanSearch(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            IEnumerable<Dictionary<string, object>> clans = data.Clans.Values.Cast<Dictionary<string, object>>();
            bool byId = false;
            foreach (string filter in Tree.Strings(Tree.Get(args, "filters")))
            {
                Match single = Regex.Match(filter, @"meta\(\)\.id LIKE '%clan:([^']*)'");
                Match many = Regex.Match(filter, @"ANY id IN (\[.*?\]) SATISFIES");
                Match other = Regex.Match(filter, @"meta\(\)\.id not like '%:([^']*)'");
                Match name = Regex.Match(filter, @"lower\(d\.name\) like ""((?:[^""\\]|\\.)*)""");
                if (single.Success)
                {
                    string id = single.Groups[1].Value;
                    clans = clans.Where(c => (string)c["id"] == id);
                    byId = true;
                }
                else if (many.Success)
                {
                    HashSet<string> ids = new HashSet<string>(Tree.Strings(Json.Parse(many.Groups[1].Value)));
                    clans = clans.Where(c => ids.Contains((string)c["id"]));
                    byId = true;
                }
                if (other.Success)
                {
                    clans = clans.Where(c => (string)c["id"] != other.Groups[1].Value);
                }
                if (name.Success)
                {
                    string like = Regex.Replace(name.Groups[1].Value, @"\\(.)", "$1");
                    Regex pattern = new Regex("^" + string.Join(".*", like.Split('%').Select(part => Regex.Escape(part).Replace("_", "."))) + "$", RegexOptions.Singleline);
                    clans = clans.Where(c => pattern.IsMatch(Tree.Str(c, "displayName", "").ToLowerInvariant()));
                }
            }
            if (!byId)
            {
                clans = clans.Where(c => Tree.Long(c, "joinPermission") != RESTRICTED);
            }
            int limit = (int)Tree.Long(args, "limit", 20);
            List<object> found = clans.OrderBy(c => Tree.Str(c, "displayName", "")).Skip((int)Math.Max(0, Tree.Long(args, "offset")))
                .Take(limit > 0 ? limit : int.MaxValue).Cast<object>().ToList();
            return Tree.Obj("clans", found);
        }

        private object ClanJoin(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            string myId = (string)me["id"];
            Dictionary<string, object> clan = ClanOfRequest(args);
            if (data.ClanOf(myId) != null)
            {
                throw new OpError(ALREADY_IN_CLAN, "the player is in a clan already");
            }
            if (Tree.Get(clan, "banned." + myId) != null)
            {
                long until = Tree.Long(clan, "banned." + myId + ".until");
                if (until == 0 || until > GameData.NowSeconds)
                {
                    throw new OpError(NOT_ALLOWED, "the player is banned from clan " + clan["id"]);
                }
                Tree.MapAt(clan, "banned").Remove(myId);
            }
            long permission = Tree.Long(clan, "joinPermission");
            bool invited = Tree.Get(clan, "invited." + myId) != null;
            if (permission == AUTO || invited)
            {
                AddMember(clan, myId, Tree.Map(args, "data"));
                PostJoined(clan, myId);
                return Tree.Obj("status", "joined", "clan", clan);
            }
            if (permission == RESTRICTED)
            {
                throw new OpError(NOT_ALLOWED, "clan " + clan["id"] + " is closed");
            }
            if (Tree.Get(clan, "pending." + myId) != null)
            {
                throw new OpError(ALREADY_REQUESTED, "the player asked already");
            }
            Dictionary<string, object> request = Tree.Map(args, "data") == null ? new Dictionary<string, object>() : (Dictionary<string, object>)Json.Clone(Tree.Map(args, "data"));
            request["requestedAt"] = GameData.NowSeconds;
            Tree.MapAt(clan, "pending")[myId] = request;
            return Tree.Obj("status", "requested", "clan", clan);
        }

        private object ClanLeave(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            string myId = (string)me["id"];
            Dictionary<string, object> clan = ClanOfRequest(args);
            Member(clan, myId);
            Dictionary<string, object> players = Tree.MapAt(clan, "players");
            bool wasLeader = Rank(clan, myId) == LEADER;
            players.Remove(myId);
            if (players.Count == 0)
            {
                data.Clans.Remove((string)clan["id"]);
            }
            else if (wasLeader)
            {
                string heir = players.OrderBy(p => Tree.Long(p.Value, "rank")).ThenBy(p => Tree.Long(p.Value, "joinedAt")).First().Key;
                ((Dictionary<string, object>)players[heir])["rank"] = LEADER;
            }
            return Tree.Obj();
        }

        private object UpdateClanData(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> clan = data.ClanOf((string)me["id"]);
            if (clan == null)
            {
                throw new OpError(NOT_CONNECTED, "the player is in no clan");
            }
            Dictionary<string, object> updated = Tree.ApplyDelta(Tree.MapAt(clan, "data"), Tree.Get(args, "delta") as IList<object>);
            if (updated == null)
            {
                throw new OpError(400, "the delta cannot be applied");
            }
            clan["data"] = updated;
            clan["updatedBy"] = me["id"];
            Touch(clan);
            return Tree.Obj("clan", clan);
        }

        /// <summary>
        /// Marks the clan changed: its "updatedAt" (seconds) goes up with every change, even in the same second, as the
        /// game keeps a clan it gets only when it is newer than the one it has (ClientClanManager.CacheClan).
        /// </summary>
        private static void Touch(Dictionary<string, object> clan)
        {
            clan["updatedAt"] = Math.Max(GameData.NowSeconds, Tree.Long(clan, "updatedAt") + 1);
        }
    }
}
