// Stand-in for the game's server: the clan competitions (competitions.*): a week-long competition per league, clan points from the members' tasks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class Ops
    {
        private const long WEEK_SECONDS = 7 * 24 * 3600;

        private void AddCompetitionOps()
        {
            Add("competitions.GetLobby", (me, a) =>
            {
                Dictionary<string, object> competition = CurrentCompetition(MyClan(me));
                return Tree.Obj("lobby", Tree.Obj("id", competition["id"], "starttime", competition["starttime"],
                    "endtime", competition["endtime"], "data", competition["data"]));
            });
            Add("competitions.GetCompetitionInstance", (me, a) => Tree.Obj("instance", Competition(Required(a, "id"))));
            Add("competitions.GetLeaderboard", (me, a) =>
            {
                Dictionary<string, object> competition = Competition(Required(a, "id"));
                return Tree.Obj("leaderboard", Tree.Obj("id", competition["id"], "entries", Standings(competition), "data", Tree.Obj()));
            });
            Add("competitions.GetActiveLeaguesOp", (me, a) => Tree.Obj("activeLeagues",
                data.Competitions.Values.Where(c => Tree.Long(c, "endtime") > GameData.NowSeconds)
                    .Select(c => Tree.Str(c, "league")).Distinct().Cast<object>().ToList()));
            Add("competitions.GetNewTasks", (me, a) =>
            {
                long level = Tree.Long(a, "level");
                HashSet<string> difficulties = new HashSet<string>(Tree.Strings(Tree.Get(a, "difficulties")));
                List<object> defs = (Tree.Get(data.Root, "taskdefs") as List<object>) ?? new List<object>();
                return Tree.Obj("tasks", defs.Where(d => Tree.Long(d, "minlevel") <= level
                    && (Tree.Get(d, "maxlevel") == null || Tree.Long(d, "maxlevel") >= level)
                    && (difficulties.Count == 0 || difficulties.Contains(Tree.Str(d, "difficulty", "")))).ToList());
            });
            Add("competitions.StartTask", (me, a) => TaskChange(me, a, true, (clan, tasks, task) =>
            {
                string id = data.NextId("t");
                Dictionary<string, object> started = (Dictionary<string, object>)Json.Clone(Tree.Map(a, "task") ?? new Dictionary<string, object>());
                started["id"] = id;
                started["startedts"] = GameData.NowSeconds;
                started["owner"] = me["id"];
                tasks[id] = started;
                return Tree.Obj("task", started);
            }));
            Add("competitions.AbortTask", (me, a) => TaskChange(me, a, false, (clan, tasks, task) =>
            {
                tasks.Remove((string)task["id"]);
                return Tree.Obj();
            }));
            Add("competitions.CompleteTask", (me, a) => TaskChange(me, a, false, (clan, tasks, task) =>
            {
                long points = Tree.Get(a, "points") != null ? Tree.Long(a, "points") : Tree.Long(task, "points");
                tasks.Remove((string)task["id"]);
                Dictionary<string, object> competition = CurrentCompetition(clan);
                Dictionary<string, object> entry = Tree.MapAt(competition, "clans." + clan["id"]);
                entry["points"] = Tree.Long(entry, "points") + points;
                Dictionary<string, object> member = Tree.MapAt(entry, "members");
                member[(string)me["id"]] = Tree.Long(member, (string)me["id"]) + points;
                competition["lastupdate"] = GameData.NowSeconds;
                return Tree.Obj();
            }));
            Add("competitions.RequestTaskHelp", (me, a) => TaskChange(me, a, false, (clan, tasks, task) =>
            {
                task["helpbucket"] = Tree.Long(a, "bucketindex");
                return Tree.Obj();
            }));
            Add("competitions.FillBucket", (me, a) => TaskChange(me, a, false, (clan, tasks, task) =>
            {
                long index = Tree.Long(a, "bucketindex");
                List<object> buckets = task.ContainsKey("buckets") ? task["buckets"] as List<object> : null;
                if (buckets == null || index < 0 || index >= buckets.Count)
                {
                    throw new OpError(400, "no bucket " + index);
                }
                Dictionary<string, object> bucket = buckets[(int)index] as Dictionary<string, object>;
                if (bucket == null)
                {
                    bucket = new Dictionary<string, object>();
                    buckets[(int)index] = bucket;
                }
                bucket["filled"] = true;
                bucket["filledby"] = Tree.Str(a, "userid", (string)me["id"]);
                if (Tree.Long(task, "helpbucket", -1) == index)
                {
                    task.Remove("helpbucket");
                }
                return Tree.Obj();
            }));
            Add("competitions.FinalizeCompetition", (me, a) =>
            {
                Dictionary<string, object> clan = MyClan(me);
                Dictionary<string, object> competition = Competition(Required(a, "id"));
                List<object> standings = Standings(competition);
                int rank = standings.FindIndex(e => Tree.Str(e, "id") == (string)clan["id"]) + 1;
                long points = Tree.Long(competition, "clans." + clan["id"] + ".points");
                string oldLeague = Tree.Str(competition, "league");
                long movement = points < Tree.Long(a, "minpointthreshold") ? -1 : (rank >= 1 && rank <= 3 ? 1 : 0);
                long league = Math.Max(0, long.Parse(oldLeague) + movement);
                Tree.MapAt(clan, "data")["league"] = league.ToString();
                Tree.MapAt(competition, "clans." + clan["id"])["finalized"] = true;
                return Tree.Obj("result", Tree.Obj("rank", (long)rank, "movement", movement, "oldleague", oldLeague,
                    "newleague", league.ToString(), "data", Tree.Obj("points", points)), "clan", clan);
            });
        }

        private Dictionary<string, object> MyClan(Dictionary<string, object> me)
        {
            Dictionary<string, object> clan = data.ClanOf((string)me["id"]);
            if (clan == null)
            {
                throw new OpError(NOT_CONNECTED, "the player is in no clan");
            }
            return clan;
        }

        private Dictionary<string, object> Competition(string id)
        {
            Dictionary<string, object> competition = Tree.Map(data.Competitions, id);
            if (competition == null)
            {
                throw new OpError(NOT_FOUND, "no such competition: " + id);
            }
            return competition;
        }

        /// <summary>The running competition of the clan's league (made when there is none), with the clan in it.</summary>
        private Dictionary<string, object> CurrentCompetition(Dictionary<string, object> clan)
        {
            string league = Tree.Str(clan, "data.league", "0");
            long now = GameData.NowSeconds;
            Dictionary<string, object> competition = data.Competitions.Values.Cast<Dictionary<string, object>>()
                .FirstOrDefault(c => Tree.Str(c, "league") == league && Tree.Long(c, "starttime") <= now && Tree.Long(c, "endtime") > now);
            if (competition == null)
            {
                string id = data.NextId("comp");
                long start = now - now % WEEK_SECONDS;
                competition = Tree.Obj("id", id, "league", league, "starttime", start, "endtime", start + WEEK_SECONDS,
                    "clans", new Dictionary<string, object>(), "data", Tree.Obj(), "lastupdate", now);
                data.Competitions[id] = competition;
            }
            Dictionary<string, object> entry = Tree.MapAt(competition, "clans." + clan["id"]);
            if (!entry.ContainsKey("points"))
            {
                entry["points"] = 0L;
            }
            return competition;
        }

        private static List<object> Standings(Dictionary<string, object> competition)
        {
            return (Tree.Map(competition, "clans") ?? new Dictionary<string, object>())
                .OrderByDescending(kvp => Tree.Long(kvp.Value, "points"))
                .Select(kvp => (object)Tree.Obj("id", kvp.Key, "points", Tree.Long(kvp.Value, "points")))
                .ToList();
        }

        /// <summary>A change to one of the clan's competition tasks (clan data "tasks"); answers with the clan.</summary>
        private object TaskChange(Dictionary<string, object> me, Dictionary<string, object> args, bool newTask,
            Func<Dictionary<string, object>, Dictionary<string, object>, Dictionary<string, object>, Dictionary<string, object>> change)
        {
            Dictionary<string, object> clan = MyClan(me);
            Dictionary<string, object> tasks = Tree.MapAt(clan, "data.tasks");
            Dictionary<string, object> task = null;
            if (!newTask)
            {
                task = Tree.Map(tasks, Required(args, "taskid"));
                if (task == null)
                {
                    throw new OpError(NOT_FOUND, "no such task: " + Tree.Str(args, "taskid"));
                }
            }
            Dictionary<string, object> result = change(clan, tasks, task);
            clan["updatedAt"] = GameData.NowSeconds;
            result["clan"] = clan;
            return result;
        }
    }
}
