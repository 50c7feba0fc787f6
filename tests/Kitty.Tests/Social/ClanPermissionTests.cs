/*
 * Checks the client's clan rank permissions and how a server refusal is turned into a clan error.
 * The constructor starts GS online with clan role and permission definitions, then starts
 * ClientClanManager and loads ClanDataManager's definitions from that config. Dispose tears these
 * down in reverse order. JoinClan answers the startup clan.current call so that the player belongs
 * to a clan of four ranked members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using gs;
using gs.asyncop;
using gs.data;
using Kitty.Managers;
using Kitty.Social.Clans;
using Xunit;

namespace Kitty.Tests.Social
{
    /// <summary>The test's game server: it keeps the async ops sent, for the test to answer.</summary>
    public class ClanTestServer : AsyncOpTransport
    {
        /// <summary>
        /// Static because the transport is named by type in the di config; the constructor clears
        /// it for each test.
        /// </summary>
        public static readonly List<AsyncOpCall> Calls = new List<AsyncOpCall>();

        public void Send(AsyncOpCall call)
        {
            Calls.Add(call);
        }
    }

    [Collection("Engine")]
    public class ClanPermissionTests : IDisposable
    {
        private readonly string dataPath;
        private readonly string oldDataPath;

        public ClanPermissionTests()
        {
            // Reset and clear come first, so GS.Init starts from nothing and its startup calls are
            // the only ones recorded.
            GS.Reset();
            ClanTestServer.Calls.Clear();
            oldDataPath = UnityEngine.Application.persistentDataPath;
            dataPath = Path.Combine(Path.GetTempPath(), "kitty-clan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            UnityEngine.StandIn.Host.SetPersistentDataPath(dataPath);

            GS.Init(Data.Obj(
                "gameId", "kitty",
                "http", Data.Obj("url", "http://server.test/gs/"),
                "di", Data.Obj("gs.asyncop.AsyncOpTransport", typeof(ClanTestServer).FullName),
                "config0", Config(),
                "state0", Data.Obj()), null);
            Assert.NotNull(GS.Api);
            ClientClanManager.Init();
            // Runs after GS.Init because the definitions come from the config0 passed to it.
            ClanDataManager.LoadDefs();
        }

        public void Dispose()
        {
            ClanDataManager.Dispose();
            ClientClanManager.Dispose();
            GS.Reset();
            UnityEngine.StandIn.Host.SetPersistentDataPath(oldDataPath);
            Directory.Delete(dataPath, true);
        }

        private static Dictionary<string, object> Config()
        {
            // Roles run leader, elder, member. Leader and elder may kick, member may not. The
            // three join permission ids map to the AUTO, PENDING and RESTRICTED permissions.
            return Data.Obj(
                "clandefaults", Data.Obj("settingid", "standard", "minlevel", 0L, "joinpermission", "open"),
                "clansettings", Data.Obj("standard", Data.Obj(
                    "role0", "leader", "role1", "elder", "role2", "member",
                    "joinpermission0", "open", "joinpermission1", "approval", "joinpermission2", "closed",
                    "maxmembercount", 30L)),
                "clanroles", Data.Obj(
                    "leader", Data.Obj("displayid", "clan-role-leader", "gsrank", "Leader", "maxnumber", 1L, "cankick", true),
                    "elder", Data.Obj("displayid", "clan-role-elder", "gsrank", "Elder", "maxnumber", 5L, "cankick", true),
                    "member", Data.Obj("displayid", "clan-role-member", "gsrank", "Member", "maxnumber", 30L, "cankick", false)),
                "clanpermission", Data.Obj(
                    "open", Data.Obj("displayid", "clan-open", "gspermission", "AUTO"),
                    "approval", Data.Obj("displayid", "clan-approval", "gspermission", "PENDING"),
                    "closed", Data.Obj("displayid", "clan-closed", "gspermission", "RESTRICTED")));
        }

        /// <summary>The server tells the client at startup which clan the player is in.</summary>
        private static void JoinClan(string playerId, long playerRank)
        {
            AsyncOpCall current = ClanTestServer.Calls.Single(call => call.Name == "clan.current");
            // Besides the player, the clan has one member at each of ranks 1, 2 and 3.
            // joinPermission 1 is read back as PENDING further down.
            current.Respond(Data.Obj("clan", Data.Obj(
                "id", "c1",
                "displayName", "Whiskers",
                "joinPermission", 1L,
                "players", Data.Obj(
                    playerId, Data.Obj("rank", playerRank),
                    "leader-1", Data.Obj("rank", 1L),
                    "elder-1", Data.Obj("rank", 2L),
                    "member-1", Data.Obj("rank", 3L)))));
            // The clan.current answer is applied only on the next frame.
            UnityEngine.StandIn.Host.Frame(0.1f);
        }

        [Theory]
        [InlineData(1L, true, true, true, true)]
        [InlineData(2L, true, false, true, false)]
        [InlineData(3L, false, false, false, false)]
        public void AMembersRank_DecidesWhatTheyManage_AndOnlyMembersOfLowerRank(
            long rank, bool requests, bool details, bool manageMember, bool manageElder)
        {
            string me = ServerIdentityManager.ClientIdentity;
            Assert.Null(GS.Api.ClanManager.currentClan);
            // With no clan yet, no permission holds.
            Assert.False(ClanDataManager.CanManageRequests());

            JoinClan(me, rank);

            Assert.Equal("c1", ClientClanManager.ClientClanProxy().ClanId);
            Assert.Equal(gs.clan.JoinPermission.PENDING, GS.Api.ClanManager.currentClan.joinPermission);
            Assert.Equal(requests, ClanDataManager.CanManageRequests());
            Assert.Equal(details, ClanDataManager.CanManageDetails());
            Assert.Equal(manageMember, ClanDataManager.CanManagePlayer("member-1"));
            Assert.Equal(manageElder, ClanDataManager.CanManagePlayer("elder-1"));
            // Nobody manages the leader, themselves or a player outside the clan.
            Assert.False(ClanDataManager.CanManagePlayer("leader-1"));
            Assert.False(ClanDataManager.CanManagePlayer(me));
            Assert.False(ClanDataManager.CanManagePlayer("not-in-clan"));
        }

        [Fact]
        public void AClanOperationTheServerRefuses_ReachesTheGameAsTheClanErrorOfItsCode()
        {
            JoinClan(ServerIdentityManager.ClientIdentity, 2L);
            gs.APIError refusal = null;
            Kitty.Social.Clans.Ops.KickClanOp kickOp = new Kitty.Social.Clans.Ops.KickClanOp(GS.Api.ClanManager.currentClan, "leader-1");
            kickOp.OperationFailed += error => refusal = error;
            // CanManagePlayer would be false here, yet the op is still sent; the refusal comes
            // from the server's answer.
            kickOp.StartTask();

            AsyncOpCall kick = ClanTestServer.Calls.Single(call => call.Name == "clan.kick");
            Assert.Equal("c1", Data.Get<string>(kick.Request, "clanId"));
            Assert.Equal("leader-1", Data.Get<string>(kick.Request, "playerId"));
            kick.RespondError(Data.Obj("error", (long)gs.clan.NotAuthorizedError.CODE, "msg", "elders cannot kick the leader"));
            UnityEngine.StandIn.Host.Frame(0.1f);

            Assert.IsType<gs.clan.NotAuthorizedError>(refusal);
            // The error's type is mapped back to the game's ClanErrorCode.
            Assert.Equal(ClanErrorCode.NotAuthorized, ClanErrorUtils.GetCodeFromError(refusal));
        }
    }
}
