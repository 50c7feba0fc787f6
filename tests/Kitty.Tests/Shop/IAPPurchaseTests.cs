using System.Collections.Generic;
using gs.data;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Tests.DataModel;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using Xunit;

namespace Kitty.Tests.Shop
{
    [Collection("Engine")]
    public class IAPPurchaseTests
    {
        private static Dictionary<string, object> Config()
        {
            return Data.Obj(
                "iap", Data.Obj(
                    "gems100", Data.Obj(
                        "active", true,
                        "activeinshop", true,
                        "androidbundleid", "com.kitty.gems100",
                        "premiumcurrencyvalue", 100L,
                        "alloffersdisplayorder", 1L)));
        }

        [Fact]
        public void APurchaseTheStoreDoesNotPayForIsRefusedAndGrantsNothing()
        {
            using (OfflineGame game = new OfflineGame(Config()))
            {
                // Disposed here and again at the end, so no IAPManager state carries over between
                // tests in the Engine collection.
                IAPManager.Dispose();
                bool opened = false;
                IAPManager.Instance.InitializationSuccessEvent += () => opened = true;
                IAPManager.Instance.InitializePlatformStore();
                Host.Frame(0.1f);
                Assert.True(opened);

                // gems100 is the only definition, and it is active and shown in the shop, so it is
                // the single entry of the "all" group.
                IAPDef def = Assert.Single(IAPManager.Instance.GetActiveShopDefinitions()["all"]);
                bool granted = false;
                PurchaseFailureReason? refused = null;
                IAPManager.Instance.TryPurchase(def, (d, contexts) => granted = true, (id, reason) => refused = reason);
                Host.Frame(0.1f);

                Assert.False(granted);
                Assert.Equal(PurchaseFailureReason.PaymentDeclined, refused);
                // A missing balance counts as 0; the pack's premiumcurrencyvalue of 100 must not
                // have been credited.
                Assert.Equal(0L, Data.Opt<long>(game.State, "currencies.premium.balance", 0L));
                IAPManager.Dispose();
            }
        }
    }
}
