// Stand-in for the game's server: the clan competitions (competitions.*): a competition per league that clans enter, tasks and points kept in the clan's data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>
    /// The data as the game reads it (times in ms):
    ///   a competition (GetCompetitionInstance): {"id", "league", "leaderboard", "starttime", "endtime", "lastupdate",
    ///     "clans": {clanId: {"points": {"p": points, "t": when they last changed}}}};
    ///   the clan's part, in its data "competitions" (Kitty.Social.Competitions.ClanCompetitionsData): {"league",
    ///     "current", "previous", "instances": {competitionId: {"score", "finalization", "players": {userId: {"points",
    ///     "tasks", "task"}}}}}; a started task is {"id", "defid", "points", "startedts", "buckets": [{"size",
    ///     "filledby"}], "helpbucket"}.
    /// A clan enters the running competition of its league (made when there is none) when a member asks for the lobby;
    /// the members then, and those who ask later, take part. Settings in the data's "settings": "competitionseconds"
    /// (how long a competition runs; a week when unset) and "leagues" (the league ids from the lowest up, as the
    /// game's config "leagues" has them; ["league-1"] when unset).
    /// </summary>
    public partial class Ops
    {
        // Kitty.Social.Competitions.Exceptions.ErrorCodes
        private const long COMP_UNKNOWN = 0, COMP_INVALID_ID = 1, COMP_ALREADY_FINALIZED = 2, COMP_INVALID_INDEX = 3, COMP_NOT_IN_CLAN = 4,
            COMP_PLAYER_NOT_PARTICIPATING = 7, COMP_NO_CURRENT_COMPETITION = 8, COMP_BUCKET_UNFILLABLE = 9;
        private const long WEEK_SECONDS = 7 * 24 * 3600;
        private const long PROMOTED_RANKS = 3;

        private void AddCompetitionOps()
        {
            Add("competitions.GetLobby", (me, a) =>
            {
                Dictionary<string, object> clan = CompetingClan(me);
                Dictionary<string, object> competition = EnterCompetition(clan, me);
                return Tree.Obj("lobby", Tree.Obj("id", competition["id"], "starttime", competition["starttime"],
                    "endtime", competition["endtime"]), "clan", clan);
            });
            Add("competitions.GetCompetitionInstance", (me, a) => Tree.Obj("instance", Competition(Required(a, "id"))));
            Add("competitions.GetLeaderboard", (me, a) =>
            {
                string id = Required(a, "id");
                List<Dictionary<string, object>> competitions = data.Competitions.Values.Cast<Dictionary<string, object>>()
                    .Where(c => Tree.Str(c, "leaderboard") == id).ToList();
                if (competitions.Count == 0)
                {
                    throw new OpError(COMP_INVALID_ID, "no such leaderboard: " + id);
                }
                // A clan's score on its league's board: its points of all the league's competitions.
                Dictionary<string, object> entries = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> entry in competitions.SelectMany(c => Tree.MapAt(c, "clans")))
                {
                    Dictionary<string, object> total = Tree.MapAt(entries, entry.Key);
                    total["p"] = Tree.Long(total, "p") + Tree.Long(entry.Value, "points.p");
                    total["t"] = Math.Max(Tree.Long(total, "t"), Tree.Long(entry.Value, "points.t"));
                }
                return Tree.Obj("leaderboard", Tree.Obj("id", id, "entries", entries));
            });
            Add("competitions.GetActiveLeaguesOp", (me, a) => Tree.Obj("activeLeagues",
                data.Competitions.Values.Where(c => Running(c)).Select(c => Tree.Str(c, "league")).Distinct().Cast<object>().ToList()));
            Add("competitions.GetNewTasks", (me, a) =>
            {
                long level = Tree.Long(a, "level");
                HashSet<string> difficulties = new HashSet<string>(Tree.Strings(Tree.Get(a, "difficulties")));
                List<object> defs = (Tree.Get(data.Root, "taskdefs") as List<object>) ?? new List<object>();
                return Tree.Obj("tasks", defs.Where(d => Tree.Long(d, "minlevel") <= level
                    && (Tree.Get(d, "maxlevel") == null || Tree.Long(d, "maxlevel") >= level)
                    && (difficulties.Count == 0 || difficulties.Contains(Tree.Str(d, "difficulty", "")))).ToList());
            });
            Add("competitions.StartTask", (me, a) => TaskChange(me, a, (clan, player, task) =>
            {
                if (player.ContainsKey("task"))
                {
                    throw new OpError(COMP_UNKNOWN, "a task is started already");
                }
                Dictionary<string, object> started = (Dictionary<string, object>)Json.Clone(Tree.Map(a, "task") ?? new Dictionary<string, object>());
                if (Tree.Str(started, "defid") == null)
                {
                    throw new OpError(400, "missing task.defid");
                }
                List<object> buckets = (started.ContainsKey("buckets") ? started["buckets"] as List<object> : null) ?? new List<object>();
                started["id"] = data.NextId("t");
                started["startedts"] = GameData.Now;
                started["buckets"] = buckets.Select(b => (object)Tree.Obj("size", Tree.Long(b, "size", -1))).ToList();
                started["helpbucket"] = -1L;
                player["task"] = started;
                return Tree.Obj("task", started);
            }));
            Add("competitions.AbortTask", (me, a) => TaskChange(me, a, (clan, player, task) =>
            {
                player.Remove("task");
                return Tree.Obj();
            }));
            Add("competitions.CompleteTask", (me, a) => TaskChange(me, a, (clan, player, task) =>
            {
                long points = Tree.Get(a, "points") != null ? Tree.Long(a, "points") : Tree.Long(task, "points");
                player.Remove("task");
                player["points"] = Tree.Long(player, "points") + points;
                player["tasks"] = Tree.Long(player, "tasks") + 1;
                Dictionary<string, object> instance = Instance(clan, CurrentId(clan));
                instance["score"] = Tree.Long(instance, "score") + points;
                Dictionary<string, object> competition = Competition(CurrentId(clan));
                Tree.MapAt(competition, "clans." + clan["id"])["points"] = Tree.Obj("p", instance["score"], "t", GameData.Now);
                competition["lastupdate"] = GameData.Now;
                return Tree.Obj();
            }));
            Add("competitions.RequestTaskHelp", (me, a) => TaskChange(me, a, (clan, player, task) =>
            {
                long index = Tree.Long(a, "bucketindex");
                Dictionary<string, object> bucket = Bucket(task, index);
                if (Tree.Long(task, "helpbucket", -1) >= 0 || Tree.Str(bucket, "filledby") != null)
                {
                    throw new OpError(COMP_INVALID_INDEX, "help cannot be asked for bucket " + index);
                }
                task["helpbucket"] = index;
                return Tree.Obj();
            }));
            Add("competitions.FillBucket", (me, a) => TaskChange(me, a, (clan, player, task) =>
            {
                long index = Tree.Long(a, "bucketindex");
                Dictionary<string, object> bucket = Bucket(task, index);
                bool helping = Tree.Str(a, "userid", (string)me["id"]) != (string)me["id"];
                if (Tree.Str(bucket, "filledby") != null || (helping && Tree.Long(task, "helpbucket", -1) != index))
                {
                    throw new OpError(COMP_BUCKET_UNFILLABLE, "bucket " + index + " cannot be filled");
                }
                bucket["filledby"] = me["id"];
                return Tree.Obj();
            }));
            Add("competitions.FinalizeCompetition", (me, a) =>
            {
                Dictionary<string, object> clan = CompetingClan(me);
                Dictionary<string, object> competition = Competition(Required(a, "id"));
                if (Tree.Long(competition, "endtime") > GameData.Now)
                {
                    throw new OpError(COMP_UNKNOWN, "competition " + competition["id"] + " has not ended");
                }
                Dictionary<string, object> instance = Instance(clan, (string)competition["id"]);
                if (instance.ContainsKey("finalization"))
                {
                    throw new OpError(COMP_ALREADY_FINALIZED, "competition " + competition["id"] + " is finalized already");
                }
                List<string> standings = Tree.MapAt(competition, "clans")
                    .OrderByDescending(kvp => Tree.Long(kvp.Value, "points.p")).ThenBy(kvp => Tree.Long(kvp.Value, "points.t"))
                    .Select(kvp => kvp.Key).ToList();
                long rank = standings.IndexOf((string)clan["id"]);
                long score = Tree.Long(instance, "score");
                // Below the threshold a clan goes down a league, among the first PROMOTED_RANKS up (as far as there are leagues).
                long step = score < Tree.Long(a, "minpointthreshold") ? -1 : (rank < PROMOTED_RANKS ? 1 : 0);
                List<string> leagues = Leagues();
                string oldLeague = Tree.Str(competition, "league");
                int at = Math.Max(0, leagues.IndexOf(oldLeague));
                int to = Math.Clamp(at + (int)step, 0, leagues.Count - 1);
                string newLeague = leagues[to];
                long movement = to - at;
                Dictionary<string, object> result = Tree.Obj("oldleague", oldLeague, "newleague", newLeague, "rank", rank, "movement", movement);
                instance["finalization"] = result;
                Tree.MapAt(clan, "data.competitions")["league"] = newLeague;
                Touch(clan);
                return Tree.Obj("result", result, "clan", clan);
            });
        }

        private Dictionary<string, object> CompetingClan(Dictionary<string, object> me)
        {
            Dictionary<string, object> clan = data.ClanOf((string)me["id"]);
            if (clan == null)
            {
                throw new OpError(COMP_NOT_IN_CLAN, "the player is in no clan");
            }
            return clan;
        }

        private Dictionary<string, object> Competition(string id)
        {
            Dictionary<string, object> competition = Tree.Map(data.Competitions, id);
            if (competition == null)
            {
                throw new OpError(COMP_INVALID_ID, "no such competition: " + id);
            }
            return competition;
        }

        private static bool Running(object competition)
        {
            long now = GameData.Now;
            return Tree.Long(competition, "starttime") <= now && now < Tree.Long(competition, "endtime");
        }

        private List<string> Leagues()
        {
            List<string> leagues = Tree.Strings(Tree.Get(data.Root, "settings.leagues"));
            return leagues.Count > 0 ? leagues : new List<string> { "league-1" };
        }

        private static string CurrentId(Dictionary<string, object> clan)
        {
            return Tree.Str(clan, "data.competitions.current");
        }

        /// <summary>The clan's part in a competition (made empty when missing).</summary>
        private static Dictionary<string, object> Instance(Dictionary<string, object> clan, string competitionId)
        {
            if (competitionId == null)
            {
                throw new OpError(COMP_NO_CURRENT_COMPETITION, "the clan is in no competition");
            }
            return Tree.MapAt(Tree.MapAt(clan, "data.competitions.instances"), competitionId);
        }

        /// <summary>
        /// The clan's running competition; when it has none, the clan enters the running one of its league (made when
        /// there is none) with its members. The asking member takes part too.
        /// </summary>
        private Dictionary<string, object> EnterCompetition(Dictionary<string, object> clan, Dictionary<string, object> me)
        {
            Dictionary<string, object> competitions = Tree.MapAt(clan, "data.competitions");
            string league = Tree.Str(competitions, "league") ?? Leagues()[0];
            competitions["league"] = league;
            Dictionary<string, object> competition = Tree.Map(data.Competitions, Tree.Str(competitions, "current") ?? "");
            if (competition == null || !Running(competition))
            {
                competition = data.Competitions.Values.Cast<Dictionary<string, object>>()
                    .FirstOrDefault(c => Tree.Str(c, "league") == league && Running(c));
                if (competition == null)
                {
                    string id = data.NextId("comp");
                    long now = GameData.Now;
                    long length = Tree.Long(data.Root, "settings.competitionseconds", WEEK_SECONDS) * 1000;
                    competition = Tree.Obj("id", id, "league", league, "leaderboard", "leaderboard-" + league,
                        "starttime", now, "endtime", now + length, "lastupdate", now, "clans", new Dictionary<string, object>());
                    data.Competitions[id] = competition;
                }
                if (competitions.ContainsKey("current"))
                {
                    competitions["previous"] = competitions["current"];
                }
                competitions["current"] = competition["id"];
                Tree.MapAt(competition, "clans." + clan["id"])["points"] = Tree.Obj("p", 0L, "t", GameData.Now);
                Dictionary<string, object> instance = Instance(clan, (string)competition["id"]);
                instance["score"] = 0L;
                foreach (string member in Tree.MapAt(clan, "players").Keys)
                {
                    Tree.MapAt(instance, "players")[member] = Tree.Obj("points", 0L, "tasks", 0L);
                }
                Touch(clan);
            }
            Dictionary<string, object> players = Tree.MapAt(Instance(clan, (string)competition["id"]), "players");
            if (!players.ContainsKey((string)me["id"]))
            {
                players[(string)me["id"]] = Tree.Obj("points", 0L, "tasks", 0L);
                Touch(clan);
            }
            return competition;
        }

        private static Dictionary<string, object> Bucket(Dictionary<string, object> task, long index)
        {
            List<object> buckets = task.ContainsKey("buckets") ? task["buckets"] as List<object> : null;
            Dictionary<string, object> bucket = buckets != null && index >= 0 && index < buckets.Count ? buckets[(int)index] as Dictionary<string, object> : null;
            if (bucket == null || Tree.Long(bucket, "size", -1) <= 0)
            {
                throw new OpError(COMP_INVALID_INDEX, "no bucket " + index);
            }
            return bucket;
        }

        /// <summary>
        /// A change to a started task ("taskid", of the player "userid" when given, else the caller's; StartTask has no
        /// task yet) in the clan's running competition; answers with the clan.
        /// </summary>
        private object TaskChange(Dictionary<string, object> me, Dictionary<string, object> args,
            Func<Dictionary<string, object>, Dictionary<string, object>, Dictionary<string, object>, Dictionary<string, object>> change)
        {
            Dictionary<string, object> clan = CompetingClan(me);
            string competitionId = CurrentId(clan);
            Dictionary<string, object> competition = competitionId == null ? null : Tree.Map(data.Competitions, competitionId);
            if (competition == null || !Running(competition))
            {
                throw new OpError(COMP_NO_CURRENT_COMPETITION, "the clan's competition is not running");
            }
            string owner = Tree.Str(args, "userid", (string)me["id"]);
            Dictionary<string, object> player = Tree.Map(Instance(clan, competitionId), "players." + owner);
            if (player == null)
            {
                throw new OpError(COMP_PLAYER_NOT_PARTICIPATING, owner + " does not take part");
            }
            Dictionary<string, object> task = null;
            if (args.ContainsKey("taskid"))
            {
                task = Tree.Map(player, "task");
                if (task == null || Tree.Str(task, "id") != Tree.Str(args, "taskid"))
                {
                    throw new OpError(COMP_INVALID_ID, "no such task: " + Tree.Str(args, "taskid"));
                }
            }
            Dictionary<string, object> result = change(clan, player, task);
            Touch(clan);
            result["clan"] = clan;
            return result;
        }
    }
}
