using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using gs;
using gs.asyncop;
using gs.data;
using Kitty.AsyncTasks;
using Kitty.Social.Clans.Ops;
using Xunit;

namespace Kitty.Tests.Social
{
    /// <summary>A transport that keeps the ops sent, for the test to answer.</summary>
    public class AsyncOpTestServer : AsyncOpTransport
    {
        /// <summary>
        /// The transport is named in the di config by type name, so the test holds no instance and
        /// reads calls through this static list. Start and Dispose clear the list.
        /// </summary>
        public static readonly List<AsyncOpCall> Calls = new List<AsyncOpCall>();

        public void Send(AsyncOpCall call)
        {
            Calls.Add(call);
        }
    }

    /// <summary>
    /// The rules of the game's async ops (NamedAsyncOpTask and the clan/inbox ops over Client.SendAsyncOp):
    /// answers come on a later frame, offline every op fails with an OfflineError, server errors and timeouts
    /// reach the op's failure event, and the clan ops keep the player's current clan.
    /// </summary>
    [Collection("Engine")]
    public class AsyncOpTests : IDisposable
    {
        private readonly string dataPath;
        private readonly string oldDataPath;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh temporary directory
        /// as the persistent data path.
        /// </summary>
        public AsyncOpTests()
        {
            oldDataPath = UnityEngine.Application.persistentDataPath;
            dataPath = Path.Combine(Path.GetTempPath(), "kitty-asyncop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            UnityEngine.StandIn.Host.SetPersistentDataPath(dataPath);
        }

        public void Dispose()
        {
            // GS is reset before the old path is restored and the directory deleted, so nothing
            // still refers to the directory when it goes.
            GS.Reset();
            AsyncOpTestServer.Calls.Clear();
            UnityEngine.StandIn.Host.SetPersistentDataPath(oldDataPath);
            Directory.Delete(dataPath, true);
        }

        private static void Start(string url)
        {
            // Clearing before Init drops calls left by an earlier test. Init itself may send
            // calls, such as clan.current when online.
            GS.Reset();
            AsyncOpTestServer.Calls.Clear();
            GS.Init(Data.Obj(
                "gameId", "kitty",
                "http", Data.Obj("url", url),
                "di", Data.Obj("gs.asyncop.AsyncOpTransport", typeof(AsyncOpTestServer).FullName),
                "asyncOps", Data.Obj("Ping", Data.Obj("timeout", 500L)),
                "config0", Data.Obj(),
                "state0", Data.Obj()), null);
            Assert.NotNull(GS.Api);
        }

        [Fact]
        public void Offline_AnOpFailsWithOfflineError_OnTheNextFrame()
        {
            Start("");
            NamedAsyncOpTask op = new NamedAsyncOpTask("Ping", Data.Obj("msg", "verified"));
            APIError error = null;
            bool taskFailed = false;
            op.OperationFailed += e => error = e;
            op.TaskError += t => taskFailed = true;

            op.StartTask();
            // The failure is not raised inside StartTask; it arrives only with the next frame.
            Assert.Null(error);
            UnityEngine.StandIn.Host.Frame(0.1f);

            Assert.IsType<OfflineError>(error);
            Assert.True(taskFailed);
            // Offline, nothing reaches the transport.
            Assert.Empty(AsyncOpTestServer.Calls);
            Assert.Null(GS.Api.ClanManager.currentClan);
        }

        [Fact]
        public void Online_TheCurrentClanConnects_AndLeavingDisconnects()
        {
            Start("http://server.test/gs/");
            // Going online sends clan.current once at startup; Single fails if it was sent any
            // other number of times.
            AsyncOpCall current = AsyncOpTestServer.Calls.Single(c => c.Name == "clan.current");
            int connects = 0;
            int disconnects = 0;
            GS.Api.ClanManager.OnConnect += (s, e) => connects++;
            GS.Api.ClanManager.OnDisconnect += (s, e) => disconnects++;

            current.Respond(Data.Obj("clan", Data.Obj("id", "c1", "displayName", "Cats", "joinPermission", 2L,
                "players", Data.Obj("p1", Data.Obj("rank", 1L)))));
            UnityEngine.StandIn.Host.Frame(0.1f);

            Assert.Equal(1, connects);
            Assert.Equal("c1", GS.Api.ClanManager.currentClan.id);
            // The assertion maps joinPermission 2 in the response to RESTRICTED.
            Assert.Equal(gs.clan.JoinPermission.RESTRICTED, GS.Api.ClanManager.currentClan.joinPermission);
            Assert.True(GS.Api.ClanManager.currentClan.connected);

            LeaveClanOp leave = new LeaveClanOp(GS.Api.ClanManager.currentClan);
            bool left = false;
            leave.OperationSucceeded += r => left = true;
            leave.StartTask();
            AsyncOpCall leaveCall = AsyncOpTestServer.Calls.Single(c => c.Name == "clan.leave");
            // The leave request names the clan taken from currentClan.
            Assert.Equal("c1", leaveCall.Request.Opt<string>("clanId"));
            leaveCall.Respond(Data.Obj());
            UnityEngine.StandIn.Host.Frame(0.1f);

            Assert.True(left);
            Assert.Equal(1, disconnects);
            Assert.Null(GS.Api.ClanManager.currentClan);
        }

        [Fact]
        public void Online_ServerErrorsAndTimeoutsReachTheFailureEvent()
        {
            Start("http://server.test/gs/");

            NamedAsyncOpTask op = new NamedAsyncOpTask("GetClans", Data.Obj("ids", Data.Arr("c9")));
            APIError error = null;
            op.OperationFailed += e => error = e;
            op.StartTask();
            // An error response carrying a code and message reaches the op as an AsyncOpException.
            AsyncOpTestServer.Calls.Single(c => c.Name == "GetClans").RespondError(Data.Obj("error", 13L, "msg", "nope"));
            UnityEngine.StandIn.Host.Frame(0.1f);
            Assert.IsType<global::Core.Exceptions.AsyncOpException>(error);

            NamedAsyncOpTask ping = new NamedAsyncOpTask("Ping", null);
            APIError pingError = null;
            ping.OperationFailed += e => pingError = e;
            ping.StartTask();
            // After 0.3 seconds the 500 timeout has not passed, so no error is raised. After a
            // second 0.3-second frame (0.6 in total) it has, and the op fails with
            // AsyncOpTimeoutError.
            UnityEngine.StandIn.Host.Frame(0.3f);
            Assert.Null(pingError);
            UnityEngine.StandIn.Host.Frame(0.3f);
            Assert.IsType<AsyncOpTimeoutError>(pingError);
        }

        [Fact]
        public void Online_TheInboxListsTheServersMessages()
        {
            Start("http://server.test/gs/");
            IList<object> listed = null;
            // List sends an inbox.list call, and the callback gets the server's messages on the
            // next frame.
            GS.Api.inbox.List((messages, error) => listed = messages);
            AsyncOpTestServer.Calls.Single(c => c.Name == "inbox.list")
                .Respond(Data.Obj("messages", Data.Arr(Data.Obj("id", "m1", "type", "gift"))));
            UnityEngine.StandIn.Host.Frame(0.1f);
            Assert.Single(listed);
        }
    }
}
