using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // The social jobs online: the game server's stand-in in this process, each player the player program in its own
    // process (as BootTests runs it) with its own --data folder (its own user on the server), on player commands.
    [Collection("Engine")]
    public class SocialJobsTests : PlayerJobs
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server on a free
        /// port.
        /// </summary>
        private readonly GameServer.Server server;

        public SocialJobsTests()
        {
            server = new GameServer.Server(FreePort(), null);
            // Started before any player runs, since players connect to it at their start.
            server.Start();
            // Each new player has a few of every good, so that a friend can load what a train car asks for.
            Change("state0.json", state =>
            {
                foreach (string good in new[] { "goods-wheat", "goods-bread", "goods-cookie", "goods-pie", "goods-apple", "goods-milk" })
                {
                    Data.Set(state, "inventory." + good + ".count", 6L);
                }
            });
        }

        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }

        [Fact]
        public void J23_TheSocialHub_ListsFriends_SwitchesTabs_VisitsAnNpcFriend_AndFacebookConnectIsSignedOut()
        {
            // A new folder means a new user on the server.
            string player = NewFolder();
            PlayerOutput output = RunPlayer(player,
                "click SocialButton", "wait 3", "tree SocialHubContainerSmall(Clone)",
                "click ConnectButton", "wait 2", "tree UI Root/Camera", "click Button1", "wait 1",
                "click InboxTab", "wait 3", "tree SocialHubContainerSmall(Clone)",
                "click FriendsTab", "wait 3", "click npc-granny/VisitButton", "wait 8", "tree VisitUI(Clone)",
                "click ExitButton", "wait 6", "tree UI Root/WorldUI(Clone)/HUD");

            // The friends tab lists the NPC friend of the config, with the Facebook panel (signed out: Connect).
            string hub = output.After("tree SocialHubContainerSmall(Clone)");
            Assert.Contains("FriendsList [FriendsListVH]", hub);
            Assert.Contains("npc-granny [FriendEntryUIController", hub);
            Assert.Contains("\"Granny\"", hub);
            Assert.Contains("ConnectButton", hub);
            // Connect reaches the Facebook stand-in, which stays signed out: the game shows its Facebook error popup.
            Assert.Contains("\"Could not connect to Facebook.\"", output.After("tree UI Root/Camera"));

            // The inbox tab shows the inbox in place of the friends list.
            string inbox = output.All("tree SocialHubContainerSmall(Clone)")[1];
            Assert.Contains("Inbox [InboxVH]", inbox);
            Assert.DoesNotContain("FriendsList", inbox);

            // Visiting the NPC loads its town in the visit state; the button home brings the world back.
            string visit = output.After("tree VisitUI(Clone)");
            Assert.Contains("PlayerInfo [ContactRenderer]", visit);
            Assert.Contains("\"Granny\"", visit);
            Assert.Contains("SocialButton", output.After("tree UI Root/WorldUI(Clone)/HUD"));
        }

        [Fact]
        public void J24_APlayerFindsAnotherThroughTheHelpTab_VisitsTheirWorld_AddsAndRemovesThemAsFriend_AndGoesHome()
        {
            // The bushes of the towns spawn and expire all the time (the pathfinding's walkability updates go on).
            Change("config0.json", config =>
            {
                // Zero delays with a total of 1000 keep the bushes spawning and expiring
                // throughout the visit.
                foreach (string delay in new[] { "itemttlmin", "itemttlmax", "spawndelaymin", "spawndelaymax", "respawndelaymin", "respawndelaymax" })
                {
                    Data.Set(config, "placeablespawners.spawner-bushes." + delay, "0s");
                }
                Data.Set(config, "placeablespawners.spawner-bushes.totalcount", 1000L);
            });
            // The first player picks its apples (the tree grows again) and asks for help on a train car; the server keeps
            // the request.
            string first = NewFolder();
            RunPlayer(first, "tap appletree(Clone)", "click HarvestTool", "wait 2");
            // Must run after the harvest, in a second start of the same folder.
            string firstId = AskForHelpOnTheFirstCar(first);

            // The second player bakes bread (its quest goes on), finds the first among the help requests of other players
            // and visits its world (growing tree and all) and back.
            string second = NewFolder();
            PlayerOutput output = RunPlayer(second,
                "tap bakery(Clone)", "click GoodsGrid/goods-bread", "click RushButton", "tap bakery(Clone)", "tap bakery(Clone)",
                "tap bakery(Clone)", "click SocialButton", "wait 2", "click HelpTab", "wait 6", "tree HelpList",
                "click " + firstId + "/VisitButton", "wait 10", "tree VisitUI(Clone)", "tree WorldContainer",
                "click AddFriendButton", "wait 5", "tree VisitUI(Clone)",
                "click RemoveFriendButton", "wait 5", "tree VisitUI(Clone)",
                "click AddFriendButton", "wait 5",
                "click ExitButton", "wait 6", "click SocialButton", "wait 4", "tree FriendsList");
            Assert.Contains(firstId + " [HelpEntryUIController]", output.After("tree HelpList"));
            // Checked over the whole output of the second player's run.
            Assert.DoesNotContain("no timer provider", output.Text);
            // The server holds exactly two players here, and the second is the one that is not
            // first.
            string secondId = server.Data.Players.Keys.Single(id => id != firstId);

            // The visit shows the first player's town as the server keeps it, and offers to add it as a friend.
            string visit = output.After("tree VisitUI(Clone)");
            Assert.Contains("Friendable", visit);
            Assert.Contains("AddFriendButton", visit);
            Assert.Contains("orderboard(Clone) [Placeable", output.After("tree WorldContainer"));
            // The second snapshot comes after the add, the third after the remove.
            Assert.Contains("RemoveFriendButton", output.All("tree VisitUI(Clone)")[1]);
            Assert.Contains("AddFriendButton", output.All("tree VisitUI(Clone)")[2]);

            // Home again, the friends list holds the first player beside the NPC; the server keeps the friendship.
            string friends = output.After("tree FriendsList");
            Assert.Contains(firstId + " [FriendEntryUIController", friends);
            Assert.Contains("npc-granny", friends);
            // Checked on the server's copy, not the device's.
            Assert.True(((Dictionary<string, object>)server.Data.Player(secondId)["friends"]).ContainsKey(firstId));
        }

        [Fact]
        public void J25_AFriendFillsTheTrainCarAndTheOrderCratesAPlayerAskedHelpFor_AndThePlayerIsToldAndAcknowledges()
        {
            // A player may ask help on two crates of a timed order set; players have the goods crates may ask for.
            Change("config0.json", config => Data.Set(config, "socialhelp.timed-order.maxrequestsperorderset", 2L));
            Change("state0.json", state =>
            {
                foreach (string good in new[] { "goods-wheat", "goods-bread", "goods-milk" })
                {
                    Data.Set(state, "inventory." + good + ".count", 8L);
                }
            });
            string asker = NewFolder();
            // Sets askedGood and askedCount, so it must run before count is built.
            string askerId = AskForHelpOnTheFirstCar(asker);
            string car = "Car1";
            string count = "inventory." + askedGood + ".count";
            Dictionary<string, object> request = server.Data.Help.Values.Cast<Dictionary<string, object>>()
                .Single(r => (string)r["createdBy"] == askerId);
            // A train car's help request is stored with type untimed-order.
            Assert.Equal("untimed-order", request["type"]);

            // The helper sees the request in the help tab, visits, taps the car and loads it with its own goods.
            string helper = NewFolder();
            PlayerOutput output = RunPlayer(helper,
                "state " + count, "state currencies.soft.balance",
                "click SocialButton", "wait 2", "click HelpTab", "wait 6",
                "click " + askerId + "/VisitButton", "wait 8", "tap " + car, "wait 3", "tree NewOrderSystemLoadingPanel(Clone)",
                "click loadButton", "wait 5", "click ExitButton", "wait 5",
                "state " + count, "state currencies.soft.balance");
            Assert.Contains("loadButton", output.After("tree NewOrderSystemLoadingPanel(Clone)"));
            // The helper's stock drops by exactly what the car asked for.
            Assert.Equal(output.State<long>(count, true) - askedCount, output.States<long>(count)[1]);
            Assert.True(output.States<long>("currencies.soft.balance")[1] > output.State<long>("currencies.soft.balance", true));
            // The helper is the only player on the server besides the asker.
            string helperId = server.Data.Players.Keys.Single(id => id != askerId);
            Assert.Equal(helperId, request["completedBy"]);

            // The asker is told at its next start (the toaster, tracked as seen) and acknowledges by tapping the car.
            Dictionary<string, object> asked = server.Data.Player(askerId);
            // The server's copy is kept from before the asker's next start so that it can be put
            // back afterwards.
            object keptState = GameServer.Json.Clone(asked["state"]);
            object keptVersion = asked["v"];
            // The wait lets the start's checks run and show the toaster before the car is tapped.
            PlayerOutput back = RunPlayer(asker, "wait 10", "state tracking", "tap " + car, "wait 4", "state world.trains");
            Assert.Contains("social-help-completed-request-seen", back.After("state tracking"));
            string trains = back.After("state world.trains");
            string acknowledged = "\"helperuserid\": \"" + helperId + "\"";
            Assert.Contains(acknowledged, trains);
            Assert.Contains("\"filled\": true", trains);
            // Once the asker acknowledges, the server drops the request.
            Assert.DoesNotContain((string)request["id"], server.Data.Help.Keys);

            // Had the server not got what the asker did before quitting, the next start keeps it (the device's state goes
            // on from the server's copy) and sends it to the server.
            asked["state"] = keptState;
            asked["v"] = keptVersion;
            Assert.Contains(acknowledged, RunPlayer(asker, "wait 2", "state world.trains").After("state world.trains"));
            // The restarted player has sent its state, and the server's copy names the helper
            // again.
            Assert.Contains(helperId, GameServer.Json.Write(GameServer.Tree.Get(asked, "state.world.trains")));

            // The asker starts a timed order and asks help on its crates 2 and 3; another player visits and taps crate 2,
            // then crate 3: each opens its panel and is loaded.
            string crate = "orderboard(Clone)/Orders/Order1/Crate{0}/WorldTimedOrderCrate(Clone)";
            RunPlayer(asker, "wait 3", "tap orderboard(Clone)", "wait 1", "click TimedOrdersWorldUI(Clone)/StartButton", "wait 3",
                "tap " + string.Format(crate, 2), "wait 2", "click NewOrderSystemLoadingPanel(Clone)/helpButton", "wait 2",
                "tap " + string.Format(crate, 3), "wait 2", "click NewOrderSystemLoadingPanel(Clone)/helpButton", "wait 2");
            List<Dictionary<string, object>> crates = server.Data.Help.Values.Cast<Dictionary<string, object>>()
                .Where(r => (string)r["type"] == "timed-order").ToList();
            // Sorted because the server's order is not fixed.
            Assert.Equal(new[] { "cargo_2", "cargo_3" }, crates.Select(r => GameServer.Tree.Str(r, "data.minorEntry")).OrderBy(c => c));
            RunPlayer(NewFolder(), "click SocialButton", "wait 2", "click HelpTab", "wait 6", "click " + askerId + "/VisitButton", "wait 8",
                "tap " + string.Format(crate, 2), "wait 3", "click loadButton", "wait 5",
                "tap " + string.Format(crate, 3), "wait 3", "click loadButton", "wait 5", "click ExitButton", "wait 5");
            // The third player is the one that is neither the asker nor the car's helper.
            string crateHelperId = server.Data.Players.Keys.Single(id => id != askerId && id != helperId);
            Assert.All(crates, r => Assert.Equal(crateHelperId, r["completedBy"]));
        }

        [Fact]
        public void J26_TheInbox_ListsAGift_TheGiftIsTakenAndTheMessageDeleted()
        {
            string player = NewFolder();
            // One start registers the player on the server before it has an inbox.
            RunPlayer(player, "wait 1");
            // The only player on this test's server.
            string id = server.Data.Players.Keys.Single();
            // An admin gift waits in the player's inbox on the server.
            server.Data.Inbox[id] = new List<object>
            {
                new Dictionary<string, object>
                {
                    { "id", "m-gift" }, { "type", "adminGift" }, { "subject", "A present" }, { "from", "admin" },
                    { "params", new Dictionary<string, object> { { "subType", "goods-wheat" }, { "quantity", 3L }, { "isFree", true } } },
                    { "createdAt", GameServer.GameData.Now }, { "read", false },
                },
            };

            PlayerOutput output = RunPlayer(player,
                "state inventory.goods-wheat.count", "wait 2", "tree SocialRegion",
                "click SocialButton", "wait 2", "click InboxTab", "wait 4", "tree Inbox",
                "click ActionButton", "wait 4", "tree Inbox", "state inventory.goods-wheat.count");
            // The first line after the command is the printed value.
            string before = output.After("state inventory.goods-wheat.count").Split('\n')[0].Trim();
            // The inbox check at the start counts the new message on the HUD's social button.
            Assert.Contains("socialNotificationLabel [TextMeshPro] \"1\"", output.After("tree SocialRegion"));
            string inbox = output.After("tree Inbox");
            Assert.Contains("InboxMessage", inbox);
            Assert.Contains("\"A present\"", inbox);
            // Taking the gift adds it to the inventory and deletes the message on the server.
            Assert.DoesNotContain("\"A present\"", output.All("tree Inbox")[1]);
            string after = output.All("state inventory.goods-wheat.count")[1].Split('\n')[0].Trim();
            // The gift's quantity of 3 is added to the count read at the start.
            Assert.Equal(long.Parse(before) + 3, long.Parse(after));
            // The server's inbox for the player is emptied by taking the gift.
            Assert.Empty((List<object>)server.Data.Inbox[id]);
        }

        /// <summary>
        /// Set by AskForHelpOnTheFirstCar. Each test has its own instance, so these never carry
        /// over between tests.
        /// </summary>
        private string askedGood;
        private long askedCount;

        // A first start: once the world's intro is over, the player taps the train's first car and asks for help on it.
        // Returns the player's id on the server; askedGood and askedCount are what the car wants.
        private string AskForHelpOnTheFirstCar(string player)
        {
            PlayerOutput trains = RunPlayer(player, "state world.trains.train_1.traincars");
            // Picks the car with displayIndex 0. [^}]* keeps the match inside that one car's
            // object.
            Match first = Regex.Match(trains.After("state world.trains.train_1.traincars"),
                "\"requiredgood\": \"([^\"]+)\",\\s*\"requiredgoodcount\": ([0-9]+)[^}]*\"displayIndex\": 0,");
            Assert.True(first.Success, trains.Text);
            askedGood = first.Groups[1].Value;
            askedCount = long.Parse(first.Groups[2].Value);
            // A second start of the same folder; the wait lets the intro finish before the car is
            // tapped.
            PlayerOutput output = RunPlayer(player, "wait 10", "tap Car1", "wait 3", "click helpButton", "wait 4",
                "state world.trains.train_1.traincars");
            Assert.Contains("\"helprequested\": true", output.After("state world.trains.train_1.traincars"));
            // Single requires that exactly one player on the server has made a help request, so
            // this is called before any other player asks.
            return server.Data.Players.Keys.Single(id => server.Data.Help.Values.Cast<Dictionary<string, object>>()
                .Any(r => (string)r["createdBy"] == id));
        }

        // Runs the player program online against the server, as the user of that data folder.
        private PlayerOutput RunPlayer(string data, params string[] commands)
        {
            // --data selects the user and --server points the player at this test's server.
            return Play(new[] { "--data", data, "--server", server.Url }, commands);
        }
    }
}
