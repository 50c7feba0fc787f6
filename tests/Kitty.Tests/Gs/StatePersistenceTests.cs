/*
 * Runs GS.Init end to end in offline mode over a temporary persistent data folder. The tests check
 * how player state is created, written to gsFileStore.json, and read back after GS.Reset. GS is
 * static, so the constructor and Dispose both reset it, and each test points the data path at a
 * new folder and restores the old path afterwards. A restart is GS.Reset followed by another Init
 * with a new descriptor. A flush raises STATE_FLUSH_REQUESTED through GlobalEventDispatcher, and
 * the tests rely on it to commit the state to the store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using gs;
using gs.data;
using Xunit;

namespace Kitty.Tests.Gs
{
    [Collection("Engine")]
    public class StatePersistenceTests : IDisposable
    {
        private readonly string dataPath;
        private readonly string oldDataPath;

        public StatePersistenceTests()
        {
            GS.Reset();
            oldDataPath = UnityEngine.Application.persistentDataPath;
            dataPath = Path.Combine(Path.GetTempPath(), "kitty-state-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            UnityEngine.StandIn.Host.SetPersistentDataPath(dataPath);
        }

        public void Dispose()
        {
            GS.Reset();
            UnityEngine.StandIn.Host.SetPersistentDataPath(oldDataPath);
            Directory.Delete(dataPath, true);
        }

        // The descriptor GSInitAsyncTask gives in offline mode (no server url).
        private static Dictionary<string, object> OfflineDescriptor()
        {
            // The "di" map chooses the implementations, resolved by name; assemblyPaths names the
            // assembly that holds OfflineDeviceStateManager.
            Dictionary<string, object> descriptor = Data.Obj(
                "gameId", "kitty",
                "version", 2,
                "di", Data.Obj(
                    "gs.clan.ClanManager", "gs.clan.AsyncOpClanManager",
                    "gs.currency.Wallet", "Kitty.Currency.DefaultWallet",
                    "gs.store.Store", "gs.store.FileStore",
                    "gs.chat.ChatManager", "gs.chat.DefaultChatManager",
                    "gs.servertime.ServerTime", "Kitty.ServerTime.ServerTimeProvider",
                    "gs.security.Authentication", "gs.security.HMACAuthentication",
                    "gs.analytics.Analytics", "gs.analytics.NullAnalytics",
                    "gs.util.GSGameObjectFactory", "gs.util.UnityGameObjectFactory",
                    "gs.state.StateManager", "Kitty.State.OfflineDeviceStateManager"),
                "currencies", Data.Obj("soft", Data.Obj(), "premium", Data.Obj()),
                "assemblyPaths", new string[] { typeof(Kitty.State.OfflineDeviceStateManager).Assembly.ToString() },
                "config0", Data.Obj("globals", Data.Obj("profiler", Data.Obj("value", false))),
                "state0", Data.Obj("account", Data.Obj("level", 1L)));
            // Set creates the "sm" and "http" maps these paths need.
            Data.Set<int>(descriptor, "sm.update", 60000);
            Data.Set<string>(descriptor, "http.url", "");
            return descriptor;
        }

        private static Client Init(Dictionary<string, object> descriptor)
        {
            // Init must finish synchronously here: the callback has to have run by the time
            // GS.Init returns.
            bool called = false;
            GS.Init(descriptor, () => called = true);
            Assert.True(called);
            Assert.NotNull(GS.GetAPI());
            return GS.Api;
        }

        private static void Flush()
        {
            GlobalEventDispatcher.DispatchEvent("STATE_FLUSH_REQUESTED", null);
        }

        [Fact]
        public void ANewPlayer_StartsFromACopyOfState0_WithTheConfigAndAClientId()
        {
            Dictionary<string, object> descriptor = OfflineDescriptor();

            Client client = Init(descriptor);
            // The write changes only the client's state, and the descriptor's state0 stays at 1,
            // so the state starts from a copy.
            Data.Set(client.State, "account.level", 2);

            Assert.Equal(2, Data.Get<int>(client.State, "account.level"));
            Assert.Equal(1, Data.Get<int>(descriptor, "state0.account.level"));
            Assert.False(Data.Get<bool>(client.Config, "globals.profiler.value"));
            Assert.False(string.IsNullOrEmpty(client.ClientId));
            Assert.Null(client.SocialId);
        }

        [Fact]
        public void TheState_SurvivesARestart_AfterAFlush()
        {
            Client client = Init(OfflineDescriptor());
            string clientId = client.ClientId;
            Data.Set(client.State, "account.level", 5);
            // After the restart, mvcc.lcid and ClientId both equal the first run's id, which shows
            // the id is kept.
            Data.Set(client.State, "mvcc.lcid", clientId);

            Flush();
            GS.Reset();
            Assert.Null(GS.GetAPI());
            client = Init(OfflineDescriptor());

            // The flush wrote the store file into this test's folder, and the second Init read 5
            // back from it.
            Assert.True(File.Exists(Path.Combine(dataPath, "gsFileStore.json")));
            Assert.Equal(5, Data.Get<int>(client.State, "account.level"));
            Assert.Equal(clientId, Data.Get<string>(client.State, "mvcc.lcid"));
            Assert.Equal(clientId, client.ClientId);
            // The soft balance is present in the restored state at zero.
            Assert.Equal(0L, Data.Get<long>(client.State, "currencies.soft.balance"));
        }

        [Fact]
        public void ARestart_WithACorruptStoreFile_UsesThePreviousCommit()
        {
            Client client = Init(OfflineDescriptor());
            Data.Set(client.State, "account.level", 5);
            Flush();
            Data.Set(client.State, "account.level", 6);
            // Two flushes make two commits, level 5 and then level 6. Overwriting the file with
            // truncated JSON makes the last commit unreadable, so Init falls back to 5.
            Flush();
            GS.Reset();

            File.WriteAllText(Path.Combine(dataPath, "gsFileStore.json"), "{\"gs.state.Device");
            client = Init(OfflineDescriptor());

            Assert.Equal(5, Data.Get<int>(client.State, "account.level"));
        }

        [Fact]
        public void TheSocialId_IsKeptAcrossARestart()
        {
            Client client = Init(OfflineDescriptor());

            // No flush happens before Reset, yet the social id is back after Init.
            client.SocialId = "fb-1";
            GS.Reset();
            client = Init(OfflineDescriptor());

            Assert.Equal("fb-1", client.SocialId);
        }
    }
}
