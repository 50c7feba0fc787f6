// Stand-in for the game's server: its data (players, help requests, inbox, clans, chat, competitions), kept in a JSON file when one is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace GameServer
{
    /// <summary>
    /// One JSON tree:
    ///   "players": {id: {"id", "secret", "name", "image", "state", "v", "friends": {id: entry}, "email", "password",
    ///               "verified", "code", "createdAt"}}
    ///   "help": {id: {"id", "createdBy", "createdAt", "type", "data", "completedBy", "completedAt"}}
    ///   "inbox": {playerId: [{"id", "type", "subject", "from", "params", "createdAt", "read"}]}
    ///   "clans": {id: clan (see gs.clan.Clan)}, "chat": {channel: [message]},
    ///   "competitions": {id: {"id", "league", "leaderboard", "starttime", "endtime", "lastupdate", "clans": {clanId: {"points"}}}}
    ///               (see Ops' CompetitionOps), "settings": {"competitionseconds", "leagues"} for them,
    ///   "taskdefs": [task definitions for competitions.GetNewTasks], "appstatus": the maintenance status,
    ///   "next": the last id given out.
    /// Written to the data file after every request that came in.
    /// </summary>
    public class GameData
    {
        private readonly string file;

        public GameData(string file)
        {
            this.file = file;
            Root = new Dictionary<string, object>();
            if (file != null && File.Exists(file))
            {
                Root = Json.Parse(File.ReadAllText(file)) as Dictionary<string, object> ?? new Dictionary<string, object>();
            }
        }

        public Dictionary<string, object> Root { get; private set; }

        public Dictionary<string, object> Players { get { return Tree.MapAt(Root, "players"); } }

        public Dictionary<string, object> Help { get { return Tree.MapAt(Root, "help"); } }

        public Dictionary<string, object> Inbox { get { return Tree.MapAt(Root, "inbox"); } }

        public Dictionary<string, object> Clans { get { return Tree.MapAt(Root, "clans"); } }

        public Dictionary<string, object> Chat { get { return Tree.MapAt(Root, "chat"); } }

        public Dictionary<string, object> Competitions { get { return Tree.MapAt(Root, "competitions"); } }

        public static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }

        public static long NowSeconds
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        public string NextId(string prefix)
        {
            long next = Tree.Long(Root, "next") + 1;
            Root["next"] = next;
            return prefix + next.ToString(CultureInfo.InvariantCulture);
        }

        public Dictionary<string, object> NewPlayer()
        {
            string id = NextId("u");
            byte[] secret = RandomNumberGenerator.GetBytes(24);
            Dictionary<string, object> player = Tree.Obj(
                "id", id,
                "secret", Convert.ToBase64String(secret),
                "name", "Player " + id.Substring(1),
                "image", "",
                "v", 0L,
                "friends", new Dictionary<string, object>(),
                "createdAt", Now);
            Players[id] = player;
            return player;
        }

        public Dictionary<string, object> Player(string id)
        {
            return id == null ? null : Tree.Map(Players, id);
        }

        public Dictionary<string, object> Clan(string id)
        {
            return id == null ? null : Tree.Map(Clans, id);
        }

        /// <summary>The clan the player is a member of, or null.</summary>
        public Dictionary<string, object> ClanOf(string playerId)
        {
            foreach (object clan in Clans.Values)
            {
                if (Tree.Get(clan, "players." + playerId) != null)
                {
                    return (Dictionary<string, object>)clan;
                }
            }
            return null;
        }

        public object AppStatus()
        {
            return Tree.Get(Root, "appstatus") ?? Tree.Obj("android", Tree.Obj("up", true));
        }

        public void Save()
        {
            if (file == null)
            {
                return;
            }
            string directory = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(directory);
            string temp = file + ".new";
            File.WriteAllText(temp, Json.Write(Root));
            File.Move(temp, file, true);
        }
    }
}
