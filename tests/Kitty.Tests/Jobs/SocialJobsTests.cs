using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // The social jobs online: the game server's stand-in in this process, each player the player program in its own
    // process (as BootTests runs it) with its own --data folder (its own user on the server), on player commands.
    [Collection("Engine")]
    public class SocialJobsTests : IDisposable
    {
        private readonly GameServer.Server server;
        private readonly string resources;
        private readonly List<string> folders = new List<string>();

        public SocialJobsTests()
        {
            resources = Path.Combine(FindRepository(), "src", "Resources");
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new GameServer.Server(port, null);
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
            foreach (string folder in folders.Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void J23_TheSocialHub_ListsFriends_SwitchesTabs_VisitsAnNpcFriend_AndFacebookConnectIsSignedOut()
        {
            string player = NewPlayer();
            string output = RunPlayer(player,
                "click SocialButton", "wait 3", "tree SocialHubContainerSmall(Clone)",
                "click ConnectButton", "wait 2", "tree UI Root/Camera", "click Button1", "wait 1",
                "click InboxTab", "wait 3", "tree SocialHubContainerSmall(Clone)",
                "click FriendsTab", "wait 3", "click npc-granny/VisitButton", "wait 8", "tree VisitUI(Clone)",
                "click ExitButton", "wait 6", "tree UI Root/WorldUI(Clone)/HUD");
            Assert.Contains("World loaded", output);
            Assert.DoesNotContain("[Exception]", output);

            // The friends tab lists the NPC friend of the config, with the Facebook panel (signed out: Connect).
            string hub = After(output, "> tree SocialHubContainerSmall(Clone)");
            Assert.Contains("FriendsList [FriendsListVH]", hub);
            Assert.Contains("npc-granny [FriendEntryUIController", hub);
            Assert.Contains("\"Granny\"", hub);
            Assert.Contains("ConnectButton", hub);
            // Connect reaches the Facebook stand-in, which stays signed out: the game shows its Facebook error popup.
            Assert.Contains("\"Could not connect to Facebook.\"", After(output, "> tree UI Root/Camera"));

            // The inbox tab shows the inbox in place of the friends list.
            string inbox = After(output, "> tree SocialHubContainerSmall(Clone)", 2);
            Assert.Contains("Inbox [InboxVH]", inbox);
            Assert.DoesNotContain("FriendsList", inbox);

            // Visiting the NPC loads its town in the visit state; the button home brings the world back.
            string visit = After(output, "> tree VisitUI(Clone)");
            Assert.Contains("PlayerInfo [ContactRenderer]", visit);
            Assert.Contains("\"Granny\"", visit);
            Assert.Contains("SocialButton", After(output, "> tree UI Root/WorldUI(Clone)/HUD"));
        }

        [Fact]
        public void J24_APlayerFindsAnotherThroughTheHelpTab_VisitsTheirWorld_AddsAndRemovesThemAsFriend_AndGoesHome()
        {
            // The first player asks for help on a train car; the server keeps the request.
            string first = NewPlayer();
            string firstId = AskForHelpOnTheWheatCar(first);

            // The second player finds the first among the help requests of other players and visits its world.
            string second = NewPlayer();
            string output = RunPlayer(second,
                "click SocialButton", "wait 2", "click HelpTab", "wait 6", "tree HelpList",
                "click " + firstId + "/VisitButton", "wait 10", "tree VisitUI(Clone)", "tree WorldContainer",
                "click AddFriendButton", "wait 5", "tree VisitUI(Clone)",
                "click RemoveFriendButton", "wait 5", "tree VisitUI(Clone)",
                "click AddFriendButton", "wait 5",
                "click ExitButton", "wait 6", "click SocialButton", "wait 4", "tree FriendsList");
            Assert.DoesNotContain("[Exception]", output);
            Assert.Contains(firstId + " [HelpEntryUIController]", After(output, "> tree HelpList"));
            string secondId = server.Data.Players.Keys.Single(id => id != firstId);

            // The visit shows the first player's town as the server keeps it, and offers to add it as a friend.
            string visit = After(output, "> tree VisitUI(Clone)");
            Assert.Contains("Friendable", visit);
            Assert.Contains("AddFriendButton", visit);
            Assert.Contains("orderboard(Clone) [Placeable", After(output, "> tree WorldContainer"));
            Assert.Contains("RemoveFriendButton", After(output, "> tree VisitUI(Clone)", 2));
            Assert.Contains("AddFriendButton", After(output, "> tree VisitUI(Clone)", 3));

            // Home again, the friends list holds the first player beside the NPC; the server keeps the friendship.
            string friends = After(output, "> tree FriendsList");
            Assert.Contains(firstId + " [FriendEntryUIController", friends);
            Assert.Contains("npc-granny", friends);
            Assert.True(((Dictionary<string, object>)server.Data.Player(secondId)["friends"]).ContainsKey(firstId));
        }

        [Fact]
        public void J25_AFriendFillsTheTrainCarAPlayerAskedHelpFor_AndThePlayerIsToldAndAcknowledges()
        {
            string asker = NewPlayer();
            string askerId = AskForHelpOnTheWheatCar(asker);
            string car = wheatCar;
            Dictionary<string, object> request = server.Data.Help.Values.Cast<Dictionary<string, object>>()
                .Single(r => (string)r["createdBy"] == askerId);
            Assert.Equal("untimed-order", request["type"]);

            // The helper sees the request in the help tab, visits, taps the car and loads it with its own wheat.
            string helper = NewPlayer();
            string output = RunPlayer(helper,
                "state inventory.goods-wheat.count", "state currencies.soft.balance",
                "click SocialButton", "wait 2", "click HelpTab", "wait 6",
                "click " + askerId + "/VisitButton", "wait 8", "tap " + car, "wait 3", "tree NewOrderSystemLoadingPanel(Clone)",
                "click loadButton", "wait 5", "click ExitButton", "wait 5",
                "state inventory.goods-wheat.count", "state currencies.soft.balance");
            Assert.DoesNotContain("[Exception]", output);
            Assert.Contains("loadButton", After(output, "> tree NewOrderSystemLoadingPanel(Clone)"));
            Assert.Equal(First(After(output, "> state inventory.goods-wheat.count")) - 2, First(After(output, "> state inventory.goods-wheat.count", 2)));
            Assert.True(First(After(output, "> state currencies.soft.balance", 2)) > First(After(output, "> state currencies.soft.balance")));
            string helperId = server.Data.Players.Keys.Single(id => id != askerId);
            Assert.Equal(helperId, request["completedBy"]);

            // The asker is told at its next start (the toaster, tracked as seen) and acknowledges by tapping the car.
            string back = RunPlayer(asker, "wait 10", "state tracking", "tap " + car, "wait 4", "state world.trains");
            Assert.DoesNotContain("[Exception]", back);
            Assert.Contains("social-help-completed-request-seen", After(back, "> state tracking"));
            string trains = After(back, "> state world.trains");
            Assert.Contains("\"helperuserid\": \"" + helperId + "\"", trains);
            Assert.Contains("\"filled\": true", trains);
            Assert.DoesNotContain((string)request["id"], server.Data.Help.Keys);
        }

        [Fact]
        public void J26_TheInbox_ListsAGift_TheGiftIsTakenAndTheMessageDeleted()
        {
            string player = NewPlayer();
            Assert.Contains("World loaded", RunPlayer(player, "wait 1"));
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

            string output = RunPlayer(player,
                "state inventory.goods-wheat.count", "wait 2", "tree SocialRegion",
                "click SocialButton", "wait 2", "click InboxTab", "wait 4", "tree Inbox",
                "click ActionButton", "wait 4", "tree Inbox", "state inventory.goods-wheat.count");
            Assert.DoesNotContain("[Exception]", output);
            string before = After(output, "> state inventory.goods-wheat.count").Split('\n')[0].Trim();
            // The inbox check at the start counts the new message on the HUD's social button.
            Assert.Contains("socialNotificationLabel [TextMeshPro] \"1\"", After(output, "> tree SocialRegion"));
            string inbox = After(output, "> tree Inbox");
            Assert.Contains("InboxMessage", inbox);
            Assert.Contains("\"A present\"", inbox);
            // Taking the gift adds it to the inventory and deletes the message on the server.
            Assert.DoesNotContain("\"A present\"", After(output, "> tree Inbox", 2));
            string after = After(output, "> state inventory.goods-wheat.count", 2).Split('\n')[0].Trim();
            Assert.Equal(long.Parse(before) + 3, long.Parse(after));
            Assert.Empty((List<object>)server.Data.Inbox[id]);
        }

        private string wheatCar;

        // A first start: once the world's intro is over, the player taps the train car that wants wheat and asks for
        // help on it. Returns the player's id on the server; wheatCar names the car.
        private string AskForHelpOnTheWheatCar(string player)
        {
            string trains = RunPlayer(player, "state world.trains.train_1.traincars");
            Assert.Contains("World loaded", trains);
            Match wheat = Regex.Match(After(trains, "> state world.trains.train_1.traincars"),
                "\"requiredgood\": \"goods-wheat\"[^}]*\"displayIndex\": ([0-9]+)");
            Assert.True(wheat.Success, trains);
            wheatCar = "Car" + (int.Parse(wheat.Groups[1].Value) + 1);
            string output = RunPlayer(player, "wait 10", "tap " + wheatCar, "wait 3", "click helpButton", "wait 4",
                "state world.trains.train_1.traincars");
            Assert.DoesNotContain("[Exception]", output);
            Assert.Contains("\"helprequested\": true", After(output, "> state world.trains.train_1.traincars"));
            return server.Data.Players.Keys.Single(id => server.Data.Help.Values.Cast<Dictionary<string, object>>()
                .Any(r => (string)r["createdBy"] == id));
        }

        private static long First(string value)
        {
            return long.Parse(value.Split('\n')[0].Trim());
        }

        private string NewPlayer()
        {
            string folder = Path.Combine(Path.GetTempPath(), "kitty-social-" + Guid.NewGuid().ToString("N"));
            folders.Add(folder);
            return folder;
        }

        // Runs the player program online against the server with these commands; returns its output.
        private string RunPlayer(string data, params string[] commands)
        {
            string commandFile = Path.Combine(Path.GetTempPath(), "kitty-social-commands-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(commandFile, commands.Concat(new[] { "quit" }));
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
                start.ArgumentList.Add("--resources");
                start.ArgumentList.Add(resources);
                start.ArgumentList.Add("--data");
                start.ArgumentList.Add(data);
                start.ArgumentList.Add("--server");
                start.ArgumentList.Add(server.Url);
                start.ArgumentList.Add(commandFile);
                using (Process process = Process.Start(start))
                {
                    Task<string> error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(300000), "the player did not end");
                    return (output + error.Result).Replace("\r", "");
                }
            }
            finally
            {
                File.Delete(commandFile);
            }
        }

        // What the nth echo of a command printed, up to the next command.
        private static string After(string output, string commandEcho, int nth = 1)
        {
            int index = -1;
            for (int i = 0; i < nth; i++)
            {
                index = output.IndexOf(commandEcho + "\n", index + 1, StringComparison.Ordinal);
                Assert.True(index >= 0, "no output for " + commandEcho + " #" + nth);
            }
            int start = index + commandEcho.Length + 1;
            int end = output.IndexOf("\n> ", start, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        private static string FindRepository()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Kitty.slnx")))
                    {
                        return dir.FullName;
                    }
                }
            }
            throw new InvalidOperationException("No Kitty.slnx above " + AppContext.BaseDirectory);
        }
    }
}
