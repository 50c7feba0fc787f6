using System;
using System.Collections.Generic;
using System.IO;
using gs;
using gs.data;
using Xunit;

namespace Kitty.Tests.DataModel
{
    /// <summary>
    /// The gs library started offline, as GSInitAsyncTask starts it without a server, with a test's config0 and
    /// state0 (a new player) and the game's wallet; its files go to a temporary folder removed on Dispose.
    /// </summary>
    public sealed class OfflineGame : IDisposable
    {
        private readonly string dataPath;
        private readonly string oldDataPath;

        public OfflineGame(Dictionary<string, object> config0, Dictionary<string, object> state0 = null)
        {
            // GS is reset here and in Dispose, so each test starts from its own config0 and state0
            // only.
            GS.Reset();
            oldDataPath = UnityEngine.Application.persistentDataPath;
            dataPath = Path.Combine(Path.GetTempPath(), "kitty-datamodel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            // gs writes its files under the persistent data path, which points at the temporary
            // folder until Dispose puts it back.
            UnityEngine.StandIn.Host.SetPersistentDataPath(dataPath);

            Dictionary<string, object> descriptor = Data.Obj(
                "gameId", "kitty",
                "di", Data.Obj("gs.currency.Wallet", "Kitty.Currency.DefaultWallet"),
                "currencies", Data.Obj("soft", Data.Obj(), "premium", Data.Obj()),
                "assemblyPaths", new string[] { typeof(Kitty.Currency.DefaultWallet).Assembly.ToString() },
                "config0", config0 ?? Data.Obj(),
                "state0", state0 ?? Data.Obj());
            Data.Set<string>(descriptor, "http.url", "");
            GS.Init(descriptor, null);
            // Config and State below read through this API, so the start must have left one.
            Assert.NotNull(GS.GetAPI());
        }

        public IDictionary<string, object> Config
        {
            get { return GS.Api.Config; }
        }

        public IDictionary<string, object> State
        {
            get { return GS.Api.State; }
        }

        public void Dispose()
        {
            GS.Reset();
            UnityEngine.StandIn.Host.SetPersistentDataPath(oldDataPath);
            Directory.Delete(dataPath, true);
        }
    }
}
