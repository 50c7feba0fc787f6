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
    // The clan jobs online: the game server's stand-in in this process, each player the player program in its own
    // process (as SocialJobsTests runs it) with its own --data folder (its own user on the server), on player commands.
    [Collection("Engine")]
    public class ClanJobsTests : IDisposable
    {
        private readonly GameServer.Server server;
        private readonly string resources;
        private readonly List<string> folders = new List<string>();

        public ClanJobsTests()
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
        public void J27_APlayerCreatesAClanForItsCost_ARejectedNameIsRefused_AnotherFindsItAndJoins_TheLeaderPromotesAndKicks()
        {
            // The leader opens the clan hub from the HUD and creates a clan; a name with a bad word is refused first.
            string leader = NewPlayer();
            string output = RunPlayer(leader,
                "wait 2", "state currencies.soft.balance", "click ClanButton", "wait 3", "click CreateClanButton", "wait 2",
                "type NameInput stupid cats", "type DescInput We farm together", "click CreateButton", "wait 0.2",
                "tree invalidActionManager/instancesParent", "wait 2", "state currencies.soft.balance",
                "type NameInput Whiskers", "click CreateButton", "wait 5",
                "state currencies.soft.balance", "tree ClanInfo");
            Assert.DoesNotContain("[Exception]", output);
            long before = First(After(output, "> state currencies.soft.balance"));
            Assert.Contains("\"That clan name can't be used\"", After(output, "> tree invalidActionManager/instancesParent"));
            Assert.Equal(before, First(After(output, "> state currencies.soft.balance", 2)));
            // The clan costs what ClanSettings says (100 soft in the config); the server keeps it with its leader.
            Assert.Equal(before - 100, First(After(output, "> state currencies.soft.balance", 3)));
            Dictionary<string, object> clan = server.Data.Clans.Values.Cast<Dictionary<string, object>>().Single();
            Assert.Equal("Whiskers", clan["displayName"]);
            Assert.Equal("We farm together", clan["description"]);
            string leaderId = ((Dictionary<string, object>)clan["players"]).Keys.Single();
            Assert.Contains("clanNameLabel [TextMeshPro] \"Whiskers\"", After(output, "> tree ClanInfo"));

            // Another player searches for it by name, opens its info and joins (the clan lets anyone in).
            string member = NewPlayer();
            string join = RunPlayer(member,
                "wait 2", "click ClanButton", "wait 3", "click FindClanButton", "wait 2", "type SearchInput Whiskers",
                "click SearchButton", "wait 4", "tree ShortList", "click MoreInfoButton", "wait 4",
                "click JoinClanButton", "wait 4", "click ClanButton", "wait 4", "tree ClanInfo");
            Assert.DoesNotContain("[Exception]", join);
            Assert.Contains("nameLabel [TextMeshPro] \"Whiskers\"", After(join, "> tree ShortList"));
            string memberId = server.Data.Players.Keys.Single(id => id != leaderId);
            Assert.Contains(memberId, ((Dictionary<string, object>)clan["players"]).Keys);
            string info = After(join, "> tree ClanInfo");
            Assert.Contains("clanNameLabel [TextMeshPro] \"Whiskers\"", info);
            Assert.Contains("clanMemberCountLabel [TextMeshPro] \"2 of 30\"", info);

            // The leader opens the clan hub from the clubhouse and manages the member from the members tab: promotes it
            // to elder, then kicks it out.
            string manage = RunPlayer(leader,
                "wait 3", "tap clubhouse(Clone)", "wait 3", "click MembersTab", "wait 4", "click ManageButton", "wait 2",
                "click PromoteButton", "wait 2", "click Button1", "wait 2", "click ClosePromotionButton", "wait 4", "tree LongList",
                "click ManageButton", "wait 2", "click KickButton", "wait 2", "click Button1", "wait 4", "tree LongList");
            Assert.DoesNotContain("[Exception]", manage);
            Assert.Contains("clanRankLabel [TextMeshPro] \"clan-role-elder\"", After(manage, "> tree LongList"));
            Assert.DoesNotContain("clan-role-elder", After(manage, "> tree LongList", 2));
            Assert.Equal(new[] { leaderId }, ((Dictionary<string, object>)clan["players"]).Keys.ToArray());
        }

        [Fact]
        public void J28_ClanMatesChat_TheJoinNoticeIsASystemMessage_UnreadMessagesAreCountedUntilTheChatIsOpened()
        {
            string leader = NewPlayer();
            string member = NewPlayer();
            Dictionary<string, object> clan = FoundClanAndJoin(leader, member);

            // The leader opens the clan chat from the HUD and writes to the clan.
            string output = RunPlayer(leader,
                "wait 3", "click ChatButton", "wait 3", "type ChatInput Hello cats", "click SendButton", "wait 3",
                "tree ClanChatUI(Clone)/ScrollView");
            Assert.DoesNotContain("[Exception]", output);
            Assert.Contains("messageLabel [TextMeshPro] \"Hello cats\"", After(output, "> tree ClanChatUI(Clone)/ScrollView"));

            // The member sees one unread message on the chat button's badge; opening the chat shows it, marks it read
            // (the time of the newest message read is kept in the player's state) and the badge goes.
            string read = RunPlayer(member,
                "wait 4", "tree SocialRegion", "click ChatButton", "wait 3", "tree ClanChatUI(Clone)/ScrollView",
                "type ChatInput Hi there", "click SendButton", "wait 3", "tree ClanChatUI(Clone)/ScrollView",
                "click CloseButton", "wait 2", "tree SocialRegion", "state chat");
            Assert.DoesNotContain("[Exception]", read);
            Assert.Contains("chatNotificationGO", After(read, "> tree SocialRegion"));
            Assert.Contains("chatNotificationLabel [TextMeshPro] \"1\"", After(read, "> tree SocialRegion"));
            string chat = After(read, "> tree ClanChatUI(Clone)/ScrollView");
            Assert.Contains("\"Hello cats\"", chat);
            // The server's notice that the member joined is a system message: neither shown as an entry nor counted.
            Assert.DoesNotContain("joined the clan", chat);
            Assert.Contains("\"Hi there\"", After(read, "> tree ClanChatUI(Clone)/ScrollView", 2));
            Assert.DoesNotContain("chatNotificationGO", After(read, "> tree SocialRegion", 2));
            Assert.Contains("\"lastread\"", After(read, "> state chat"));

            // The server keeps the channel: the join notice, then both messages.
            List<object> messages = (List<object>)server.Data.Chat[(string)clan["id"]];
            List<Dictionary<string, object>> kept = messages.Cast<Dictionary<string, object>>().ToList();
            Assert.EndsWith(" joined the clan", (string)kept[0]["text"]);
            Assert.Equal(1L, kept[0]["type"]);
            Assert.Equal(new[] { "Hello cats", "Hi there" }, kept.Skip(1).Select(m => (string)m["text"]).ToArray());
        }

        // The leader founds the clan Whiskers from the clan hub, the member finds it by name and joins; returns the
        // clan as the server keeps it.
        private Dictionary<string, object> FoundClanAndJoin(string leader, string member)
        {
            string founded = RunPlayer(leader, "wait 2", "click ClanButton", "wait 3", "click CreateClanButton", "wait 2",
                "type NameInput Whiskers", "type DescInput We farm together", "click CreateButton", "wait 5");
            Assert.DoesNotContain("[Exception]", founded);
            string joined = RunPlayer(member, "wait 2", "click ClanButton", "wait 3", "click FindClanButton", "wait 2",
                "type SearchInput Whiskers", "click SearchButton", "wait 4", "click MoreInfoButton", "wait 4",
                "click JoinClanButton", "wait 4");
            Assert.DoesNotContain("[Exception]", joined);
            Dictionary<string, object> clan = server.Data.Clans.Values.Cast<Dictionary<string, object>>().Single();
            Assert.Equal(2, ((Dictionary<string, object>)clan["players"]).Count);
            return clan;
        }

        private static long First(string value)
        {
            return long.Parse(value.Split('\n')[0].Trim());
        }

        private string NewPlayer()
        {
            string folder = Path.Combine(Path.GetTempPath(), "kitty-clan-" + Guid.NewGuid().ToString("N"));
            folders.Add(folder);
            return folder;
        }

        // Runs the player program online against the server with these commands; returns its output.
        private string RunPlayer(string data, params string[] commands)
        {
            string commandFile = Path.Combine(Path.GetTempPath(), "kitty-clan-commands-" + Guid.NewGuid().ToString("N") + ".txt");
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
