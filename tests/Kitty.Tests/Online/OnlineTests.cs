using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using gs;
using gs.data;
using Xunit;

namespace Kitty.Tests.Online
{
    /// <summary>
    /// Two gs clients (two devices: two persistent data folders) against the game server stand-in, started as
    /// GSInitAsyncTask starts gs online: each registers its own user, the first one's state changes reach the server
    /// and come back at its next start, and the second reaches the first through the server's ops.
    /// </summary>
    [Collection("Engine")]
    public class OnlineTests : IDisposable
    {
        private readonly GameServer.Server server;
        private readonly string oldDataPath;
        private readonly List<string> folders = new List<string>();

        public OnlineTests()
        {
            oldDataPath = UnityEngine.Application.persistentDataPath;
            // A listener bound to port 0 gets a free port from the operating system; the port is
            // read and the listener stopped so that the server can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new GameServer.Server(port, null);
            server.Start();
        }

        public void Dispose()
        {
            GS.Reset();
            server.Dispose();
            UnityEngine.StandIn.Host.SetPersistentDataPath(oldDataPath);
            foreach (string folder in folders)
            {
                // A recursive delete removes each device's saved files along with its folder.
                Directory.Delete(folder, true);
            }
        }

        private string NewDevice()
        {
            // The "N" format gives 32 hex digits without dashes, so each call makes a folder name
            // of its own.
            string folder = Path.Combine(Path.GetTempPath(), "kitty-online-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            folders.Add(folder);
            return folder;
        }

        /// <summary>Starts gs on a device as GSInitAsyncTask does with a server url.</summary>
        private void Start(string device)
        {
            // gs is reset and the data path switched before Init, so the new client reads and
            // writes only this device's folder; calling Start again with the same folder reloads
            // what that device saved.
            GS.Reset();
            UnityEngine.StandIn.Host.SetPersistentDataPath(device);
            Dictionary<string, object> descriptor = Data.Obj(
                "gameId", "kitty",
                "di", Data.Obj(
                    "gs.clan.ClanManager", "gs.clan.AsyncOpClanManager",
                    "gs.store.Store", "gs.store.FileStore",
                    "gs.bootstrap.Bootstrap", "gs.bootstrap.ServerBootstrap",
                    "gs.chat.ChatManager", "gs.chat.DefaultChatManager",
                    "gs.security.Authentication", "gs.security.HMACAuthentication",
                    "gs.util.GSGameObjectFactory", "gs.util.UnityGameObjectFactory",
                    "gs.state.StateManager", "gs.state.BootstrappableDeviceStateManager"),
                "config0", Data.Obj(),
                "state0", Data.Obj("account", Data.Obj("level", 1L)));
            Data.Set<int>(descriptor, "sm.update", 60000);
            Data.Set<int>(descriptor, "asyncOp.defaultTimeout", 10000);
            // The 10 s timeouts match the 10 s limit in RunFramesUntil.
            Data.Set<int>(descriptor, "timeout", 10000);
            Data.Set<string>(descriptor, "http.url", server.Url + "gs/");
            bool called = false;
            // The callback is checked as soon as Init returns, so the test expects initialization
            // to finish within the call.
            GS.Init(descriptor, () => called = true);
            Assert.True(called);
            Assert.NotNull(GS.GetAPI());
        }

        private static void RunFramesUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Each pass advances the host by one 0.05 s frame so that gs can handle answers, then
            // sleeps 5 ms; the loop fails once 10 s of wall-clock time have passed without done
            // turning true.
            while (!done())
            {
                Assert.True(clock.ElapsedMilliseconds < 10000, "no answer from the server in time");
                UnityEngine.StandIn.Host.Frame(0.05f);
                Thread.Sleep(5);
            }
        }

        /// <summary>An async op sent as NamedAsyncOpTask sends it (Client.SendAsyncOp), answered on a frame update.</summary>
        private static IDictionary<string, object> Op(string name, IDictionary<string, object> request)
        {
            IDictionary<string, object> response = null;
            APIError error = null;
            bool answered = false;
            // Either callback sets answered; the null check on error then fails the test on any
            // error answer.
            GS.Api.SendAsyncOp(name, request, r => { response = r; answered = true; }, e => { error = e; answered = true; });
            RunFramesUntil(() => answered);
            Assert.Null(error);
            return response;
        }

        [Fact]
        public void TwoDevices_EachHasItsUser_AndTheSecondVisitsTheFirstThroughTheServer()
        {
            string first = NewDevice();
            Start(first);
            string firstId = GS.Api.IdentityManager.UserId;
            Assert.NotNull(firstId);
            Assert.True(GS.Api.IdentityManager.Connected);

            Data.Set(GS.Api.State, "world.name", "Whisker Hollow");
            Data.Set(GS.Api.State, "account.level", 4L);
            GS.Api.Update();
            // The state change goes out on Update; until the server stores it, Opt returns the
            // default 0 and the loop keeps running.
            RunFramesUntil(() => Data.Opt<long>(server.Data.Player(firstId), "state.account.level", 0L) == 4L);
            Assert.Equal("Whisker Hollow", Data.Opt<string>(server.Data.Player(firstId), "state.world.name"));

            string second = NewDevice();
            // The second folder is empty, so this start registers a new user, whose id must differ
            // from the first one's.
            Start(second);
            string secondId = GS.Api.IdentityManager.UserId;
            Assert.NotNull(secondId);
            Assert.NotEqual(firstId, secondId);

            IDictionary<string, object> world = Op("GetWorld", Data.Obj("id", firstId));
            Assert.Equal("Whisker Hollow", Data.Opt<string>(world, "state.name"));

            // The request maps the first user's id to an empty object; the answer must list that
            // id under friends.
            IDictionary<string, object> friends = Op("friends.Update", Data.Obj("friends", Data.Obj(firstId, Data.Obj())));
            Assert.True(Data.Has(friends, "friends." + firstId));
            IDictionary<string, object> info = Op("GetFilteredState", Data.Obj("ids", Data.Arr(firstId), "paths", Data.Arr("account.level")));
            // The answer is keyed by user id, and each entry maps the requested paths to their
            // values.
            Assert.Equal(4L, ((IDictionary<string, object>)info[firstId])["account.level"]);

            // Restarting on the first folder must bring back the same user id and the world name
            // set earlier.
            Start(first);
            Assert.Equal(firstId, GS.Api.IdentityManager.UserId);
            Assert.Equal("Whisker Hollow", Data.Opt<string>(GS.Api.State, "world.name"));
        }
    }
}
