// Stand-in for the game's server: the async ops the game sends (worlds, user info, friends, identity, help, inbox, chat, clans, competitions), answered from the server's data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace GameServer
{
    /// <summary>
    /// Each op gets the calling player and the op's args and returns its result map, or throws OpError. The op
    /// names and keys are those of the game's *Op classes and of gs.clan.AsyncOpClanManager / gs.inbox.Inbox.
    /// </summary>
    public partial class Ops
    {
        private readonly GameData data;
        private readonly Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>, object>> ops;
        private readonly Random random = new Random();

        public Ops(GameData data)
        {
            this.data = data;
            ops = new Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>, object>>
            {
                { "Ping", (me, a) => Tree.Obj("msg", Tree.Str(a, "msg")) },
                { "GetWorld", GetWorld },
                { "GetFilteredState", GetFilteredState },
                { "GetCombinedUserInfo", GetCombinedUserInfo },
                { "GetClans", (me, a) => ToMap(Tree.Strings(Tree.Get(a, "ids")), id => data.Clan(id)) },
                { "GetClansForUsers", (me, a) => ToMap(Tree.Strings(Tree.Get(a, "ids")), id => data.ClanOf(id)) },
                { "UpdateClanData", UpdateClanData },
                { "friends.GetPlayers", (me, a) => Tree.Obj("friends", Tree.MapAt(me, "friends")) },
                { "friends.Update", FriendsUpdate },
                { "friends.Remove", FriendsRemove },
                { "identity.GetFriends", IdentityGetFriends },
                { "identity.ChangeDisplayName", (me, a) => SetField(me, "name", Required(a, "name")) },
                { "identity.ChangeDisplayImage", (me, a) => SetField(me, "image", Required(a, "image")) },
                { "identity.Create", IdentityCreate },
                { "identity.Verify", IdentityVerify },
                { "identity.Login", IdentityLogin },
                { "identity.Logout", (me, a) => Tree.Obj() },
                { "identity.ResetPassword", IdentityResetPassword },
                { "CreateHelpRequest", CreateHelpRequest },
                { "GetUsersActiveHelpRequests", (me, a) => Tree.Obj("requests", HelpRequestsOf(Tree.Str(a, "userId") ?? (string)me["id"], false)) },
                { "GetUsersCompletedHelpRequests", (me, a) => Tree.Obj("requests", HelpRequestsOf(Tree.Str(a, "userId") ?? (string)me["id"], true)) },
                { "GetActiveHelpRequests", GetActiveHelpRequests },
                { "CompleteHelpRequest", CompleteHelpRequest },
                { "DeleteHelpRequest", DeleteHelpRequest },
                { "inbox.send", InboxSend },
                { "inbox.list", InboxList },
                { "inbox.del", InboxDel },
                { "chat.post", ChatPost },
                { "chat.list", ChatList },
            };
            AddClanOps();
            AddCompetitionOps();
        }

        public object Run(Dictionary<string, object> me, string name, Dictionary<string, object> args)
        {
            Func<Dictionary<string, object>, Dictionary<string, object>, object> op;
            if (!ops.TryGetValue(name, out op))
            {
                throw new OpError(404, "no such op: " + name);
            }
            return op(me, args ?? new Dictionary<string, object>());
        }

        private void Add(string name, Func<Dictionary<string, object>, Dictionary<string, object>, object> op)
        {
            ops[name] = op;
        }

        private static string Required(Dictionary<string, object> args, string key)
        {
            string value = Tree.Str(args, key);
            if (string.IsNullOrEmpty(value))
            {
                throw new OpError(400, "missing " + key);
            }
            return value;
        }

        private static Dictionary<string, object> ToMap(IEnumerable<string> ids, Func<string, object> value)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            foreach (string id in ids)
            {
                map[id] = value(id);
            }
            return map;
        }

        private Dictionary<string, object> KnownPlayer(string id)
        {
            Dictionary<string, object> player = data.Player(id);
            if (player == null)
            {
                throw new OpError(1, "no such user: " + id);
            }
            return player;
        }

        private static object SetField(Dictionary<string, object> me, string field, string value)
        {
            me[field] = value;
            return Tree.Obj(field, value);
        }

        // ---- worlds and user info

        private object GetWorld(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> player = KnownPlayer(Required(args, "id"));
            // The world part of the player's state, as the game's own world state reads it (WorldState.State).
            object state = Tree.Get(player, "state.world");
            if (state == null)
            {
                throw new OpError(2, "user " + player["id"] + " has no world yet");
            }
            return Tree.Obj("state", state);
        }

        private object GetFilteredState(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            List<string> paths = Tree.Strings(Tree.Get(args, "paths"));
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (string id in Tree.Strings(Tree.Get(args, "ids")))
            {
                Dictionary<string, object> player = KnownPlayer(id);
                object state = Tree.Get(player, "state");
                if (state == null)
                {
                    throw new OpError(2, "user " + id + " has no state yet");
                }
                result[id] = ToMap(paths, path => Tree.Get(state, path));
            }
            return result;
        }

        private object GetCombinedUserInfo(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (string id in Tree.Strings(Tree.Get(args, "ids")))
            {
                Dictionary<string, object> player = data.Player(id);
                if (player == null)
                {
                    continue;
                }
                object state = Tree.Get(player, "state");
                result[id] = Tree.Obj(
                    "display", Tree.Obj("name", Tree.Str(player, "name", ""), "img", Tree.Str(player, "image", "")),
                    "clan", data.ClanOf(id),
                    "player", Tree.Obj("world.name", Tree.Str(state, "world.name", Tree.Str(player, "name", "")),
                        "account.level", Tree.Long(state, "account.level", 1)));
            }
            return result;
        }

        // ---- friends and identity

        private object FriendsUpdate(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> friends = Tree.MapAt(me, "friends");
            Dictionary<string, object> changes = Tree.Map(args, "friends") ?? new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kvp in changes)
            {
                if (kvp.Key == (string)me["id"])
                {
                    throw new OpError(3, "a player cannot be their own friend");
                }
                KnownPlayer(kvp.Key);
                Dictionary<string, object> entry = Tree.MapAt(friends, kvp.Key);
                foreach (KeyValuePair<string, object> field in (kvp.Value as Dictionary<string, object>) ?? new Dictionary<string, object>())
                {
                    entry[field.Key] = field.Value;
                }
                entry["id"] = kvp.Key;
                if (!entry.ContainsKey("addedAt"))
                {
                    entry["addedAt"] = GameData.Now;
                }
            }
            return Tree.Obj("friends", friends);
        }

        private object FriendsRemove(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> friends = Tree.MapAt(me, "friends");
            foreach (string id in Tree.Strings(Tree.Get(args, "ids")))
            {
                friends.Remove(id);
            }
            return Tree.Obj("friends", friends);
        }

        private object IdentityGetFriends(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> friends = Tree.MapAt(me, "friends");
            List<object> recommended = data.Players.Keys
                .Where(id => id != (string)me["id"] && !friends.ContainsKey(id))
                .Take(20)
                .Select(id => (object)Tree.Obj("id", id))
                .ToList();
            return Tree.Obj("friends", recommended);
        }

        private static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""))).ToLowerInvariant();
        }

        private Dictionary<string, object> PlayerByEmail(string email)
        {
            return data.Players.Values.Cast<Dictionary<string, object>>().FirstOrDefault(p => Tree.Str(p, "email") == email);
        }

        private object IdentityCreate(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            string email = Required(args, "email");
            Dictionary<string, object> owner = PlayerByEmail(email);
            if (owner != null && owner != me)
            {
                throw new OpError(5, "the email " + email + " is taken");
            }
            me["email"] = email;
            me["password"] = Hash(Required(args, "password"));
            me["verified"] = false;
            me["code"] = random.Next(100000, 1000000).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Tree.Obj();
        }

        private object IdentityVerify(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            if (Tree.Str(me, "code") == null || Tree.Str(me, "code") != Tree.Str(args, "code"))
            {
                throw new OpError(6, "wrong verification code");
            }
            me["verified"] = true;
            me.Remove("code");
            return Tree.Obj();
        }

        private object IdentityLogin(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> player = PlayerByEmail(Required(args, "email"));
            if (player == null || Tree.Str(player, "password") != Hash(Tree.Str(args, "password")))
            {
                throw new OpError(7, "wrong email or password");
            }
            return Tree.Obj("userId", player["id"], "secret", player["secret"], "name", player["name"]);
        }

        private object IdentityResetPassword(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> player = PlayerByEmail(Required(args, "email"));
            if (player == null)
            {
                throw new OpError(8, "no account with that email");
            }
            player["code"] = random.Next(100000, 1000000).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Tree.Obj();
        }

        // ---- help requests

        private object CreateHelpRequest(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            string id = data.NextId("h");
            Dictionary<string, object> request = Tree.Obj(
                "id", id,
                "createdBy", me["id"],
                "createdAt", GameData.Now,
                "type", Required(args, "type"),
                "data", Tree.Map(args, "data") ?? new Dictionary<string, object>());
            data.Help[id] = request;
            return Tree.Obj("request", request);
        }

        private List<object> HelpRequestsOf(string userId, bool completed)
        {
            return data.Help.Values.Cast<Dictionary<string, object>>()
                .Where(r => Tree.Str(r, "createdBy") == userId && (Tree.Get(r, "completedBy") != null) == completed)
                .OrderBy(r => Tree.Long(r, "createdAt"))
                .Cast<object>()
                .ToList();
        }

        private object GetActiveHelpRequests(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> requests = new Dictionary<string, object>();
            string myId = (string)me["id"];
            foreach (string userId in Tree.Strings(Tree.Get(args, "userIds")).Where(id => id != myId))
            {
                List<object> active = HelpRequestsOf(userId, false);
                if (active.Count > 0)
                {
                    requests[userId] = active;
                }
            }
            long numRandom = Tree.Long(args, "numRandom");
            List<string> others = data.Players.Keys.Where(id => id != myId && !requests.ContainsKey(id) && HelpRequestsOf(id, false).Count > 0)
                .OrderBy(id => random.Next()).Take((int)Math.Max(0, numRandom)).ToList();
            foreach (string userId in others)
            {
                List<object> active = HelpRequestsOf(userId, false)
                    .Select(r => { Dictionary<string, object> copy = (Dictionary<string, object>)Json.Clone(r); copy["randomUser"] = true; return (object)copy; })
                    .ToList();
                requests[userId] = active;
            }
            return Tree.Obj("requests", requests);
        }

        private object CompleteHelpRequest(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            Dictionary<string, object> request = Tree.Map(data.Help, Required(args, "requestId"));
            if (request == null || Tree.Str(request, "createdBy") != Required(args, "userId"))
            {
                throw new OpError(1, "no such help request");
            }
            if (Tree.Get(request, "completedBy") != null)
            {
                throw new OpError(2, "the help request is completed already");
            }
            if (Tree.Str(request, "createdBy") == (string)me["id"])
            {
                throw new OpError(3, "a player cannot help themselves");
            }
            request["completedBy"] = me["id"];
            request["completedAt"] = GameData.Now;
            return Tree.Obj("request", request);
        }

        private object DeleteHelpRequest(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            string id = Required(args, "requestId");
            Dictionary<string, object> request = Tree.Map(data.Help, id);
            if (request == null || Tree.Str(request, "createdBy") != (string)me["id"])
            {
                throw new OpError(1, "no such help request of the player");
            }
            data.Help.Remove(id);
            return Tree.Obj();
        }

        // ---- inbox and chat

        private List<object> InboxOf(string playerId)
        {
            List<object> messages = Tree.Get(data.Inbox, playerId) as List<object>;
            if (messages == null)
            {
                messages = new List<object>();
                data.Inbox[playerId] = messages;
            }
            return messages;
        }

        private object InboxSend(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            List<string> to = Tree.Strings(Tree.Get(args, "to"));
            if (to.Count == 0)
            {
                throw new OpError(400, "no recipient");
            }
            foreach (string id in to)
            {
                KnownPlayer(id);
            }
            foreach (string id in to)
            {
                InboxOf(id).Add(Tree.Obj(
                    "id", data.NextId("m"),
                    "type", Tree.Str(args, "type"),
                    "subject", Tree.Str(args, "subject"),
                    "from", me["id"],
                    "params", Tree.Map(args, "params") ?? new Dictionary<string, object>(),
                    "createdAt", GameData.Now,
                    "read", false));
            }
            return Tree.Obj();
        }

        private object InboxList(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            List<object> messages = InboxOf((string)me["id"]);
            int offset = (int)Math.Max(0, Tree.Long(args, "offset"));
            int max = (int)Tree.Long(args, "max");
            List<object> page = messages.Skip(offset).Take(max > 0 ? max : int.MaxValue).ToList();
            List<object> result = page.Select(Json.Clone).ToList();
            if (Tree.Bool(args, "clear"))
            {
                foreach (object message in page)
                {
                    ((Dictionary<string, object>)message)["read"] = true;
                }
            }
            return Tree.Obj("messages", result);
        }

        private object InboxDel(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            HashSet<string> ids = new HashSet<string>(Tree.Strings(Tree.Get(args, "ids")));
            InboxOf((string)me["id"]).RemoveAll(m => ids.Contains(Tree.Str(m, "id")));
            return Tree.Obj();
        }

        /// <summary>chat.post {"channel", "text", "type"}: the channel of a clan takes posts from its members only.</summary>
        private object ChatPost(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            string channel = Required(args, "channel");
            CheckChannel(me, channel);
            List<object> messages = Tree.Get(data.Chat, channel) as List<object>;
            if (messages == null)
            {
                messages = new List<object>();
                data.Chat[channel] = messages;
            }
            Dictionary<string, object> message = Tree.Obj("id", data.NextId("c"), "from", me["id"], "name", me["name"],
                "text", Tree.Str(args, "text", ""), "type", Tree.Get(args, "type") ?? 0L, "ts", GameData.Now);
            messages.Add(message);
            return Tree.Obj("message", message);
        }

        /// <summary>chat.list {"channel", "since": ts}: the messages posted after since.</summary>
        private object ChatList(Dictionary<string, object> me, Dictionary<string, object> args)
        {
            string channel = Required(args, "channel");
            CheckChannel(me, channel);
            long since = Tree.Long(args, "since");
            List<object> messages = (Tree.Get(data.Chat, channel) as List<object>) ?? new List<object>();
            return Tree.Obj("messages", messages.Where(m => Tree.Long(m, "ts") > since).ToList());
        }

        private void CheckChannel(Dictionary<string, object> me, string channel)
        {
            if (data.Clan(channel) != null && Tree.Get(data.Clan(channel), "players." + me["id"]) == null)
            {
                throw new OpError(1, "not a member of clan " + channel);
            }
        }
    }
}
