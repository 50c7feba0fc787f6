/*
 * Tests DefaultInjector, which takes a map from service type full names to implementation type
 * names and builds services only when they are first asked for, filling constructor parameters
 * with other services. The test classes below write to the static InjectorTestCounter.Events list,
 * so tests can check the order of construction, OnStartup and Dispose. The test class constructor
 * clears that list and points the persistent data path at a new temporary folder; Dispose restores
 * the path and deletes the folder. The "Engine" collection makes these tests run one after another
 * with the other classes that share that static path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using gs.currency;
using gs.data;
using gs.di;
using gs.state;
using Xunit;

namespace Kitty.Tests.Gs
{
    /// <summary>
    /// TestInjector maps this interface to InjectorTestGreeter.
    /// </summary>
    public interface IInjectorTestGreeter
    {
        string Greet();
    }

    /// <summary>
    /// Neither mapped nor implemented anywhere here, so it cannot be resolved.
    /// </summary>
    public interface IInjectorTestMissing
    {
    }

    /// <summary>
    /// It has no mapping, yet GetService&lt;InjectorTestCounter&gt; resolves it, and it is the
    /// greeter's constructor dependency.
    /// </summary>
    public class InjectorTestCounter : Lifecycle, IDisposable
    {
        /// <summary>
        /// This list is static, so every instance writes to one list, and it outlives a single
        /// test.
        /// </summary>
        public static List<string> Events = new List<string>();

        public int Count;

        public void OnStartup()
        {
            Events.Add("counter started");
        }

        public void Dispose()
        {
            Events.Add("counter disposed");
        }
    }

    public class InjectorTestGreeter : IInjectorTestGreeter, Lifecycle, IDisposable
    {
        /// <summary>
        /// The injector fills counter with its own counter service and leaves greeting at its
        /// default "hello".
        /// </summary>
        public InjectorTestGreeter(InjectorTestCounter counter, string greeting = "hello")
        {
            Counter = counter;
            Greeting = greeting;
        }

        public InjectorTestCounter Counter { get; private set; }

        public string Greeting { get; private set; }

        public string Greet()
        {
            Counter.Count++;
            return Greeting;
        }

        public void OnStartup()
        {
            InjectorTestCounter.Events.Add("greeter started");
        }

        public void Dispose()
        {
            InjectorTestCounter.Events.Add("greeter disposed");
        }
    }

    /// <summary>
    /// Its only constructor needs a service that cannot be resolved, so building it throws
    /// InvalidOperationException.
    /// </summary>
    public class InjectorTestNeedsMissing
    {
        public InjectorTestNeedsMissing(IInjectorTestMissing missing)
        {
        }
    }

    /// <summary>
    /// As a PriorityService, it is built by StartAll before the other services; its constructor
    /// logs "clock built" so that order can be seen.
    /// </summary>
    public class InjectorTestClock : PriorityService
    {
        public InjectorTestClock()
        {
            InjectorTestCounter.Events.Add("clock built");
        }
    }

    [Collection("Engine")]
    public class InjectorTests : IDisposable
    {
        private readonly string dataPath;
        private readonly string oldDataPath;

        public InjectorTests()
        {
            InjectorTestCounter.Events.Clear();
            oldDataPath = UnityEngine.Application.persistentDataPath;
            // A GUID gives each test its own folder, so files stored by one test never reach
            // another.
            dataPath = Path.Combine(Path.GetTempPath(), "kitty-injector-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            UnityEngine.StandIn.Host.SetPersistentDataPath(dataPath);
        }

        public void Dispose()
        {
            UnityEngine.StandIn.Host.SetPersistentDataPath(oldDataPath);
            Directory.Delete(dataPath, true);
        }

        /// <summary>
        /// The ClanManager entry names a type no assembly declares, and StartAll skips it instead
        /// of failing.
        /// </summary>
        private static DefaultInjector TestInjector()
        {
            return new DefaultInjector(Data.Obj(
                typeof(IInjectorTestGreeter).FullName, typeof(InjectorTestGreeter).FullName,
                "gs.clan.ClanManager", "gs.clan.UndeclaredClanManager"));
        }

        [Fact]
        public void GetService_BuildsTheMappedClass_WithConstructorInjection_OnceOnly()
        {
            DefaultInjector injector = TestInjector();

            IInjectorTestGreeter greeter = injector.GetService<IInjectorTestGreeter>();

            InjectorTestGreeter built = Assert.IsType<InjectorTestGreeter>(greeter);
            // Services are single instances for each injector: the counter given to the greeter is
            // the same one GetService returns, and a second GetService returns the first greeter.
            Assert.Same(injector.GetService<InjectorTestCounter>(), built.Counter);
            Assert.Same(greeter, injector.GetService<IInjectorTestGreeter>());
            Assert.Equal("hello", built.Greeting);
        }

        [Fact]
        public void Services_AreStartedAfterTheirDependencies_AndDisposedInReverse()
        {
            DefaultInjector injector = TestInjector();

            // Building the greeter builds and starts its counter first, and Dispose then runs in
            // the reverse order.
            injector.GetService<IInjectorTestGreeter>();
            injector.Dispose();

            Assert.Equal(new[] { "counter started", "greeter started", "greeter disposed", "counter disposed" },
                InjectorTestCounter.Events);
        }

        [Fact]
        public void AnUnresolvableService_IsNull_AndADependencyOnItFailsTheBuild()
        {
            DefaultInjector injector = TestInjector();

            Assert.Null(injector.GetService<IInjectorTestMissing>());
            // The unmapped interface resolves to null on its own, but it causes an exception when
            // a constructor requires it.
            Assert.Throws<InvalidOperationException>(() => injector.GetService<InjectorTestNeedsMissing>());
        }

        [Fact]
        public void IterateServices_BuildsTheMappedServicesOfThatType()
        {
            DefaultInjector injector = TestInjector();

            // The counter is listed even though only the greeter is mapped, because it is built as
            // the greeter's dependency.
            List<Lifecycle> started = new List<Lifecycle>(injector.IterateServices<Lifecycle>());

            Assert.Contains(started, s => s is InjectorTestGreeter);
            Assert.Contains(started, s => s is InjectorTestCounter);
        }

        [Fact]
        public void StartAll_BuildsPriorityServicesFirst_AndSkipsTypesNoAssemblyDeclares()
        {
            DefaultInjector injector = new DefaultInjector(Data.Obj(
                typeof(IInjectorTestGreeter).FullName, typeof(InjectorTestGreeter).FullName,
                "gs.clan.ClanManager", "gs.clan.UndeclaredClanManager",
                typeof(InjectorTestClock).FullName, typeof(InjectorTestClock).FullName));

            // "clock built" comes before both startups, and the undeclared ClanManager does not
            // stop StartAll.
            injector.StartAll();

            Assert.Equal(new[] { "clock built", "counter started", "greeter started" }, InjectorTestCounter.Events);
        }

        [Fact]
        public void TheLaunchDiMap_BuildsTheKittyStateManagerWalletAndServerTime()
        {
            // The empty http.url is the offline setup; the two currencies have empty settings, and
            // state0 gives account level 1.
            Dictionary<string, object> descriptor = Data.Obj(
                "http.url", "",
                "currencies", Data.Obj("soft", Data.Obj(), "premium", Data.Obj()),
                "state0", Data.Obj("account", Data.Obj("level", 1L)));
            DefaultInjector injector = new DefaultInjector(Data.Obj(
                "gs.currency.Wallet", "Kitty.Currency.DefaultWallet",
                "gs.store.Store", "gs.store.FileStore",
                "gs.servertime.ServerTime", "Kitty.ServerTime.ServerTimeProvider",
                "gs.state.StateManager", "Kitty.State.OfflineDeviceStateManager",
                "gs.persist.DeviceOnlyPersistence", "gs.persist.StorePersistence",
                "gs.util.GSGameObjectFactory", "gs.util.UnityGameObjectFactory"));
            // Registering an instance means services that need Environment get this descriptor
            // instead of having one built for them.
            injector.Register(typeof(gs.environment.Environment), new gs.environment.Environment(descriptor));

            try
            {
                Wallet wallet = injector.GetService<Wallet>();
                StateManager stateManager = injector.GetService<StateManager>();
                gs.servertime.ServerTime serverTime = injector.GetService<gs.servertime.ServerTime>();

                Assert.IsType<Kitty.Currency.DefaultWallet>(wallet);
                Assert.IsType<Kitty.State.OfflineDeviceStateManager>(stateManager);
                Assert.IsType<Kitty.ServerTime.ServerTimeProvider>(serverTime);
                // The state is seeded from state0, and both currencies start at zero in the wallet
                // and in the state tree.
                Assert.Equal(1, Data.Get<int>(stateManager.State, "account.level"));
                Assert.Equal(0L, wallet.getCurrency("soft").balance);
                Assert.Equal(0L, Data.Get<long>(stateManager.State, "currencies.premium.balance"));
            }
            finally
            {
                // Disposing in finally releases the built services even if an assert fails, before
                // the test's Dispose deletes the data folder.
                injector.Dispose();
            }
        }
    }
}
