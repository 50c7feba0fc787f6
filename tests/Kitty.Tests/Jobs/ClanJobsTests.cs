using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // The clan jobs online: the game server's stand-in in this process, each player the player program in its own
    // process (as SocialJobsTests runs it) with its own --data folder (its own user on the server), on player commands.
    [Collection("Engine")]
    public class ClanJobsTests : PlayerJobs
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own server on a free port
        /// with no clans or players yet.
        /// </summary>
        private readonly GameServer.Server server;

        public ClanJobsTests()
        {
            server = new GameServer.Server(FreePort(), null);
            server.Start();
        }

        public override void Dispose()
        {
            // The server stops before the base cleans up.
            server.Dispose();
            base.Dispose();
        }

        [Fact]
        public void J27_APlayerCreatesAClanForItsCost_AnEmptyOrRejectedNameIsRefused_TheClanIsEdited_AnotherFindsItAndJoins_TheLeaderPromotesAndKicks()
        {
            // The leader opens the clan hub from the HUD and creates a clan; the untouched name and a name with a bad word
            // are refused first. The leader then edits the clan's description (the name is not edited).
            string leader = NewFolder();
            PlayerOutput output = RunPlayer(leader,
                "wait 2", "state currencies.soft.balance", "click ClanButton", "wait 3", "click CreateClanButton", "wait 2",
                "type DescInput We farm together", "click CreateButton", "wait 0.2", "tree invalidActionManager/instancesParent", "wait 2",
                "type NameInput stupid cats", "click CreateButton", "wait 0.2",
                "tree invalidActionManager/instancesParent", "wait 2", "state currencies.soft.balance",
                "type NameInput Whiskers", "click CreateButton", "wait 5",
                "state currencies.soft.balance", "tree ClanInfo",
                "click EditClanButton", "wait 2", "tree CreateEditClanUI(Clone)", "type DescInput Cats only", "click SaveButton", "wait 4");
            // The balance before any create attempt.
            long before = output.State<long>("currencies.soft.balance", true);
            // Both refusals, the untouched name and the bad word, show the same notice.
            Assert.All(output.All("tree invalidActionManager/instancesParent"), tree => Assert.Contains("\"That clan name can't be used\"", tree));
            // The second balance, after both refusals: nothing was charged.
            Assert.Equal(before, output.States<long>("currencies.soft.balance")[1]);
            // The clan costs what ClanSettings says (100 soft in the config); the server keeps it with its leader.
            Assert.Equal(before - 100, output.States<long>("currencies.soft.balance")[2]);
            // Single holds because this test's server is new. The dictionary is the server's live
            // one, so reads further down see later joins and kicks.
            Dictionary<string, object> clan = server.Data.Clans.Values.Cast<Dictionary<string, object>>().Single();
            Assert.Equal("Whiskers", clan["displayName"]);
            // Read before anyone joins, so the only player is the leader.
            string leaderId = ((Dictionary<string, object>)clan["players"]).Keys.Single();
            Assert.Contains("clanNameLabel [TextMeshPro] \"Whiskers\"", output.After("tree ClanInfo"));
            Assert.Contains("We farm together\"", output.After("tree ClanInfo"));
            string edit = output.After("tree CreateEditClanUI(Clone)");
            Assert.DoesNotContain("NameInput", edit);
            Assert.Contains("permissionLabel [TextMeshPro] \"Anyone can join\"", edit);
            Assert.Equal("Cats only", clan["description"]);

            // Another player's search for a name no clan has finds none; by the clan's name it finds it, opens its info and
            // joins (the clan lets anyone in).
            string member = NewFolder();
            PlayerOutput join = RunPlayer(member,
                "wait 2", "click ClanButton", "wait 3", "click FindClanButton", "wait 2", "type SearchInput zzzz",
                "click SearchButton", "wait 4", "tree ClanVH(Clone)", "type SearchInput Whiskers",
                "click SearchButton", "wait 4", "tree ShortList", "click MoreInfoButton", "wait 4",
                "click JoinClanButton", "wait 4", "click ClanButton", "wait 4", "tree ClanInfo");
            Assert.DoesNotContain("Whiskers", join.After("tree ClanVH(Clone)"));
            Assert.Contains("nameLabel [TextMeshPro] \"Whiskers\"", join.After("tree ShortList"));
            // The member is the one server player who is not the leader.
            string memberId = server.Data.Players.Keys.Single(id => id != leaderId);
            Assert.Contains(memberId, ((Dictionary<string, object>)clan["players"]).Keys);
            string info = join.After("tree ClanInfo");
            Assert.Contains("clanNameLabel [TextMeshPro] \"Whiskers\"", info);
            // Two members: the leader and the joiner.
            Assert.Contains("clanMemberCountLabel [TextMeshPro] \"2 of 30\"", info);
            Assert.Contains("clanLanguageLabel [TextMeshPro] \"Language: English\"", info);
            Assert.Contains("clanMinLevelLabel [TextMeshPro] \"Minimum level: 1\"", info);

            // The leader opens the clan hub from the clubhouse and manages the member from the members tab: promotes it
            // to elder (an elder may be promoted on to leader), then kicks it out.
            PlayerOutput manage = RunPlayer(leader,
                "wait 3", "tap clubhouse(Clone)", "wait 3", "click MembersTab", "wait 4", "click ManageButton", "wait 2",
                "click PromoteButton", "wait 2", "click Button1", "wait 2", "tree ClanPromotionUI(Clone)", "click ClosePromotionButton", "wait 4", "tree LongList",
                "click ManageButton", "wait 2", "click KickButton", "wait 2", "click Button1", "wait 4", "tree LongList");
            Assert.Contains("PromoteButton [", manage.After("tree ClanPromotionUI(Clone)"));
            Assert.Contains("clanRankLabel [TextMeshPro] \"Elder\"", manage.After("tree LongList"));
            // The second list, after the kick: no elder badge is left.
            Assert.DoesNotContain("clan-role-elder", manage.All("tree LongList")[1]);
            // Only the leader remains after the kick.
            Assert.Equal(new[] { leaderId }, ((Dictionary<string, object>)clan["players"]).Keys.ToArray());
        }

        [Fact]
        public void J28_ClanMatesChat_TheJoinNoticeIsASystemMessage_UnreadMessagesAreCountedUntilTheChatIsOpened()
        {
            string leader = NewFolder();
            string member = NewFolder();
            Dictionary<string, object> clan = FoundClanAndJoin(leader, member);

            // The leader opens the clan chat from the HUD and writes to the clan.
            PlayerOutput output = RunPlayer(leader,
                "wait 3", "click ChatButton", "wait 3", "type ChatInput Hello cats", "click SendButton", "wait 3",
                "tree ClanChatUI(Clone)/ScrollView");
            Assert.Contains("messageLabel [TextMeshPro] \"Hello cats\"", output.After("tree ClanChatUI(Clone)/ScrollView"));

            // The member sees one unread message on the chat button's badge; opening the chat shows it, marks it read
            // (the time of the newest message read is kept in the player's state) and the badge goes.
            PlayerOutput read = RunPlayer(member,
                "wait 4", "tree SocialRegion", "click ChatButton", "wait 3", "tree ClanChatUI(Clone)/ScrollView",
                "type ChatInput Hi there", "click SendButton", "wait 3", "tree ClanChatUI(Clone)/ScrollView",
                "click CloseButton", "wait 2", "tree SocialRegion", "state chat");
            Assert.Contains("chatNotificationGO", read.After("tree SocialRegion"));
            // One unread message, the leader's; the join notice is not counted.
            Assert.Contains("chatNotificationLabel [TextMeshPro] \"1\"", read.After("tree SocialRegion"));
            string chat = read.After("tree ClanChatUI(Clone)/ScrollView");
            Assert.Contains("\"Hello cats\"", chat);
            // The server's notice that the member joined is a system message: neither shown as an entry nor counted.
            Assert.DoesNotContain("joined the clan", chat);
            // The second tree, after the member's own message.
            Assert.Contains("\"Hi there\"", read.All("tree ClanChatUI(Clone)/ScrollView")[1]);
            Assert.DoesNotContain("chatNotificationGO", read.All("tree SocialRegion")[1]);
            Assert.Contains("\"lastread\"", read.After("state chat"));

            // The server keeps the channel: the join notice, then both messages.
            List<object> messages = (List<object>)server.Data.Chat[(string)clan["id"]];
            // The channel is keyed by the clan's id.
            List<Dictionary<string, object>> kept = messages.Cast<Dictionary<string, object>>().ToList();
            Assert.EndsWith(" joined the clan", (string)kept[0]["text"]);
            Assert.Equal(1L, kept[0]["type"]);
            // The join notice comes first, so the players' messages follow it in the order sent.
            Assert.Equal(new[] { "Hello cats", "Hi there" }, kept.Skip(1).Select(m => (string)m["text"]).ToArray());
        }

        [Fact]
        public void J29_ATaskIsStartedAndFilled_AClanMateFillsTheCrateAskedHelpFor_TheNextIsTrashed_TheCompetitionEndsAndItsRewardsAreClaimed()
        {
            // The players have apples (the easy task's good); the server's competitions last 45 s.
            Change("state0.json", state => Data.Set(state, "inventory.goods-apple.count", 6L));
            // Replaces the server's whole settings map. It is set before any player runs, so the
            // competition the leader's game loads lasts 45 s.
            server.Data.Root["settings"] = new Dictionary<string, object> { { "competitionseconds", 45L } };
            string leader = NewFolder();
            string member = NewFolder();
            Dictionary<string, object> clan = FoundClanAndJoin(leader, member);
            // The clan's creator is the leader.
            string leaderId = (string)clan["createdBy"];
            string memberId = server.Data.Players.Keys.Single(id => id != leaderId);

            // The leader's game loads the competition as it starts (the clan enters it); the leader opens the hub, starts the
            // apple task, fills two crates and asks the clan for help with the third.
            PlayerOutput started = RunPlayer(leader,
                "wait 3", "click CompetitionButton", "wait 3", "click RaceStartCloseButton", "wait 1",
                "tree Select/Task1", "click Task1/ChooseButton", "wait 3", "click Crate1", "wait 1", "click FillButton", "wait 3",
                "click Crate2", "wait 1", "click FillButton", "wait 3", "click Crate3", "wait 1", "click HelpButton", "wait 3",
                "tree Crates", "state inventory.goods-apple.count");
            Assert.Contains("pointsLabel [TextMeshPro] \"20\"", started.After("tree Select/Task1"));
            // Two crates are filled, so two buttons are off; the third only asked for help.
            Assert.Equal(2, Regex.Matches(started.After("tree Crates"), @"UIButton\(off\)").Count);
            // Six apples less two crates of two each: 2 left.
            Assert.Equal(2, started.State<long>("inventory.goods-apple.count", true));
            string competitionId = (string)GameServer.Tree.Get(clan, "data.competitions.current");
            string task = "data.competitions.instances." + competitionId + ".players." + leaderId + ".task";
            Assert.Equal("task-apples", GameServer.Tree.Get(clan, task + ".defid"));
            // helpbucket 2 is the third crate's zero-based index, the crate the member fills
            // below.
            Assert.Equal(2L, GameServer.Tree.Get(clan, task + ".helpbucket"));

            // The member sees on the hub's leaderboard tab that the leader asks for help, finds the request in the help
            // tab, visits the leader's town and fills the crate at its racetrack with two apples.
            PlayerOutput helped = RunPlayer(member, "wait 3", "click CompetitionButton", "wait 3",
                "click LeaderboardTab", "wait 3", "tree SocialCompetition_MyClubsPanel(Clone)/Layout", "click CloseButton", "wait 2",
                "click SocialButton", "wait 2", "click HelpTab", "wait 6", "click " + leaderId + "/VisitButton", "wait 8",
                "tap racetrack(Clone)", "wait 3", "click SocialCompetitionHelpUI(Clone)/Crates/Crate3", "wait 1", "click FillButton",
                "wait 4", "state inventory.goods-apple.count");
            Assert.Contains("helpRequestedGO", helped.After("tree SocialCompetition_MyClubsPanel(Clone)/Layout"));
            // The member's six apples less the two for the crate.
            Assert.Equal(4, helped.State<long>("inventory.goods-apple.count", true));
            List<object> buckets = (List<object>)GameServer.Tree.Get(clan, task + ".buckets");
            // buckets[2] is the third crate.
            Assert.Equal(memberId, GameServer.Tree.Get(buckets[2], "filledby"));

            // The leader sees the help, acknowledges it and the task is done: its 20 points go to the clan and a cooldown
            // follows; premium currency skips it, and the next task (catching fish) is trashed: a cooldown again.
            PlayerOutput trashed = RunPlayer(leader,
                "wait 3", "click CompetitionButton", "wait 3", "tree Crates/Crate3", "click Crate3",
                "wait 5", "tree Cooldown", "click GetTaskNowButton", "wait 3", "click Task2/ChooseButton", "wait 3",
                "tree Progress/NonTurnInTaskRenderer", "click Progress/TrashButton", "wait 2", "click Button2", "wait 3", "tree Cooldown");
            Assert.Contains("acknowledgeHelpFX", trashed.After("tree Crates/Crate3"));
            Assert.Contains("newTaskTimerLabel", trashed.After("tree Cooldown"));
            Assert.Contains("\"Fishing\"", trashed.After("tree Progress/NonTurnInTaskRenderer"));
            Assert.Contains("newTaskTimerLabel", trashed.All("tree Cooldown")[1]);
            Dictionary<string, object> player = (Dictionary<string, object>)GameServer.Tree.Get(clan, "data.competitions.instances." + competitionId + ".players." + leaderId);
            Assert.Equal(20L, player["points"]);
            // The trashed fishing task is not counted, and the open task is gone during the
            // cooldown.
            Assert.Equal(1L, player["tasks"]);
            Assert.False(player.ContainsKey("task"));
            Assert.Equal(20L, GameServer.Tree.Get(server.Data.Competitions, competitionId + ".clans." + clan["id"] + ".points.p"));

            // The competition ends: the leader's clan is first of its league (the top one) and gets its league rewards
            // (loot table lt-level-2: 50 coins, 5 premium); its 20 points reached the first checkpoint, whose chosen
            // reward (50 coins) is claimed too.
            long end = (long)GameServer.Tree.Get(server.Data.Competitions, competitionId + ".endtime");
            // endtime is in Unix milliseconds; sleeping until it plus a second lets the
            // competition end. Math.Max keeps the wait from going negative when the end has
            // already passed.
            System.Threading.Thread.Sleep((int)Math.Max(0, end - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 1000));
            PlayerOutput ended = RunPlayer(leader,
                "wait 3", "state currencies", "click CompetitionButton", "wait 5",
                "tree SocialCompetition_FundraiserComplete(Clone)", "click DismissButton", "wait 5", "state currencies",
                "click EntryTemplate(Clone)", "wait 1", "click ChooseButton", "wait 2", "click ClaimButton", "wait 5", "state currencies",
                "state CompetitionState.collectedcheckpointrewards");
            Assert.Contains("finishRankLabel [TextMeshPro] \"1\"", ended.After("tree SocialCompetition_FundraiserComplete(Clone)"));
            // The first read comes before the hub opens. The second follows the dismiss (+50 soft,
            // +5 premium), and the third follows the claim (another 50, so +100 in all).
            long soft = Currency(ended.After("state currencies"), "soft");
            long premium = Currency(ended.After("state currencies"), "premium");
            Assert.Equal(soft + 50, Currency(ended.All("state currencies")[1], "soft"));
            Assert.Equal(premium + 5, Currency(ended.All("state currencies")[1], "premium"));
            Assert.Equal(soft + 100, Currency(ended.All("state currencies")[2], "soft"));
            Assert.Equal("true", ended.After("state CompetitionState.collectedcheckpointrewards").Trim());
            // The server's rank is zero-based; the label above shows it as 1.
            Assert.Equal(0L, GameServer.Tree.Get(clan, "data.competitions.instances." + competitionId + ".finalization.rank"));
            Assert.Equal("league-1", GameServer.Tree.Get(clan, "data.competitions.instances." + competitionId + ".finalization.newleague"));
        }

        // The leader founds the clan Whiskers from the clan hub, the member finds it by name and joins; each has the
        // chat button at once. Returns the clan as the server keeps it.
        private Dictionary<string, object> FoundClanAndJoin(string leader, string member)
        {
            PlayerOutput founded = RunPlayer(leader, "wait 2", "click ClanButton", "wait 3", "click CreateClanButton", "wait 2",
                "type NameInput Whiskers", "type DescInput We farm together", "click CreateButton", "wait 5", "tree SocialRegion");
            PlayerOutput joined = RunPlayer(member, "wait 2", "click ClanButton", "wait 3", "click FindClanButton", "wait 2",
                "type SearchInput Whiskers", "click SearchButton", "wait 4", "click MoreInfoButton", "wait 4",
                "click JoinClanButton", "wait 4", "tree SocialRegion");
            // Single holds because this test's server is new, so the only clan is Whiskers.
            Dictionary<string, object> clan = server.Data.Clans.Values.Cast<Dictionary<string, object>>().Single();
            Assert.Equal(2, ((Dictionary<string, object>)clan["players"]).Count);
            Assert.Contains("ChatButton [", founded.After("tree SocialRegion"));
            Assert.Contains("ChatButton [", joined.After("tree SocialRegion"));
            return clan;
        }

        // A currency's balance in the JSON that "state currencies" printed.
        private static long Currency(string currencies, string currency)
        {
            return (long)GameServer.Tree.Get(GameServer.Json.Parse(currencies), currency + ".balance");
        }

        // Runs the player program online against the server, as the user of that data folder.
        private PlayerOutput RunPlayer(string data, params string[] commands)
        {
            // The folder and server arguments go before the commands.
            return Play(new[] { "--data", data, "--server", server.Url }, commands);
        }
    }
}
