using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // The Christmas 2017 event, ads and CRM offers played as a person plays them: the player program (stubs/Player,
    // built next to the tests) starts the game from the project's Resources on a new data folder and runs taps, clicks and
    // waits; the results are read from its "state" and "tree" output. Each job runs in its own player process.
    [Collection("Engine")]
    public class EventJobsTests : PlayerJobs
    {
        // J30: the Christmas 2017 event is on from the start (the test sets its dates in config shindigs around now);
        // its touch points in the town (brought on screen by zooming out) open its menu on their tab. The Orders tab
        // makes an order per slot: catch a fish (easy, 1 cocoa), send trains; a fish caught at the pond fills the
        // first, whose complete button brings its cocoa into the inventory and a new order into the slot. The cocoa is
        // the energy of the MiniGame tab's scroll game "christmas": played, it is used up at once, a toy mouse is
        // caught with the net, and the out of energy popup shows. The prize track's first checkpoint (1 toy mouse) is
        // then claimed as its tab opens: its reward menu shows 2 fishing nets, collected. Back on the Orders tab, the first
        // order trashed, its slot cools down (10 minutes), and its rush button skips the cooldown for its cost (2 premium
        // currency): a new order fills the slot.
        [Fact]
        public void J30_Christmas2017_OrdersGiveCocoaForTheMiniGameWhoseMiceClaimThePrizeTrack()
        {
            // Unix seconds. 86400 is one day.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Relative to now: p is 7 days back, s is 1 day back, e is 30 days on, c is 37 days
            // on. So now lies after s and before e.
            Change("config0.json", config => Data.Set(config, "shindigs.e.christmas2017.t", new Dictionary<string, object>
            {
                { "p", now - 7 * 86400 }, { "s", now - 86400 }, { "e", now + 30 * 86400 }, { "c", now + 37 * 86400 },
            }));
            // "scroll townhall(Clone) 0.5" zooms out, bringing the event's touch points on screen.
            PlayerOutput output = Play(
                "scroll townhall(Clone) 0.5", "wait 1", "tap OrdersTouchPoint", "wait 1", "tree Slots",
                "state world.shindigs.christmas2017.orders.os.0.o", "click Event_Christmas17_Container(Clone)/CloseButton", "wait 1",
                "tap pond(Clone)", "wait 2", "click StartButton", "wait 3", "drag RodIcon Chunk0/sg-fish(Clone)", "wait 3",
                "click CloseButton", "wait 1", "click OkButton", "wait 2",
                "tap OrdersTouchPoint", "wait 1", "tree Slots/Slot(Clone)/Fishing", "click Slot(Clone)/Fishing/CompleteButton", "wait 3",
                "state inventory.xmas17-cocoa.count", "state world.shindigs.christmas2017.orders.os.0.o",
                "click MiniGameTab", "wait 1", "click PlayButton", "wait 2", "tree ChristmasUI(Clone)/Tools", "click StartButton", "wait 1",
                "drag NetIcon Chunk0/sg-mouse(Clone)", "wait 3", "tree OutOfEnergyPopup", "click OutOfEnergyPopup/OkButton", "wait 2",
                "tap PrizeTrackTouchPoint", "wait 3", "tree RewardMenu", "click RewardMenu/CollectButton", "wait 3",
                "state inventory", "state world.shindigs.christmas2017.prizetrack.cci",
                "click OrdersTab", "wait 1", "click Slot(Clone)/TrashButton", "wait 1", "click GenericPopup(Clone)/Button2", "wait 2",
                "tree Slot(Clone)/Cooldown", "click Slot(Clone)/Cooldown/RushButton", "click HCSpendConfirmationTooltip(Clone)/confirmButton",
                "wait 2", "state currencies.premium.balance", "state world.shindigs.christmas2017.orders.os.0");

            string slots = output.After("tree Slots");
            Assert.Contains("ProgressLabel [TextMeshPro] \"0 of 1\"", slots);
            Assert.Contains("RewardLabel [TextMeshPro, TooltipReceiver] \"1\"", slots);
            Assert.Contains("ProgressLabel [TextMeshPro] \"1 of 1\"", output.After("tree Slots/Slot(Clone)/Fishing"));
            Assert.Equal(1L, output.State<long>("inventory.xmas17-cocoa.count"));
            // The first reading of the slot's order differs from the last, so completing the order
            // put a new order in the slot.
            Assert.NotEqual(output.State<string>("world.shindigs.christmas2017.orders.os.0.o", true), output.State<string>("world.shindigs.christmas2017.orders.os.0.o"));
            Assert.Contains("NetIcon [UIWidget, BoxCollider, SGNUIDragDropItem]", output.After("tree ChristmasUI(Clone)/Tools"));
            Assert.Contains("BuyButton", output.After("tree OutOfEnergyPopup"));
            Assert.Contains("Count [TextMeshPro] \"2\"", output.After("tree RewardMenu"));
            Dictionary<string, object> inventory = output.State<Dictionary<string, object>>("inventory");
            // The one cocoa earned was used up by the single game played.
            Assert.Equal(0L, Data.Opt<long>(inventory, "xmas17-cocoa.count", 0L));
            Assert.Equal(1L, Data.Opt<long>(inventory, "xmas17-mouse.count", 0L));
            // The two nets come from the prize track's first reward.
            Assert.Equal(2L, Data.Opt<long>(inventory, "fishing-net.count", 0L));
            Assert.Equal(1L, output.State<long>("world.shindigs.christmas2017.prizetrack.cci"));
            Assert.Contains("RushLabel [TextMeshPro] \"Get it now 2 <sprite", output.After("tree Slot(Clone)/Cooldown"));
            // 25 - 2 to rush the cooldown = 23.
            Assert.Equal(23L, output.State<long>("currencies.premium.balance"));
            Dictionary<string, object> slot = output.State<Dictionary<string, object>>("world.shindigs.christmas2017.orders.os.0");
            // The slot holds an order again after the rush.
            Assert.NotEqual("", Data.Opt<string>(slot, "o", ""));
            // A cooldown time of 0 means the cooldown was skipped. The -1 default makes a missing
            // key fail the check.
            Assert.Equal(0L, Data.Opt<long>(slot, "cdt", -1L));
        }

        // J31: the ad station (brought on screen by zooming out) shows the ad offers; the rewarded video (the stand-in's blank
        // one, ending at once) grants its loot (25 coins, 30 experience) in the reward menu, whose button watches another
        // (levels 2 and 3 are reached, with 50 coins and 5 gems; then a customer message greets the idle player); the
        // placement allows two views a day, so then the video panel offers no video to watch, while the offerwall still opens.
        // The HUD's ad button offers its own placement's video (one a day): its menu closes without watching it (the button
        // stays); watched, it grants the loot and the button goes away.
        [Fact]
        public void J31_AdStation_RewardedVideosGrantLootUpToTheDailyLimit()
        {
            // Each reward menu's MainButton watches the next video, so two station videos run
            // before the level up popups appear.
            PlayerOutput output = Play(
                "scroll townhall(Clone) 0.5", "wait 1", "tap adstation(Clone)", "wait 1",
                "tree AdOptions(Clone)", "click AdOptions(Clone)/VideoPanel/WatchButton", "wait 2",
                "tree RewardedVideo(Clone)", "click RewardedVideo(Clone)/MainButton", "wait 2",
                "click RewardedVideo(Clone)/MainButton", "wait 3",
                "click LevelUpPopup(Clone)/DoneButton", "wait 2", "click LevelUpPopup(Clone)/DoneButton", "wait 2",
                "click CMWelcome(Clone)/CloseButton", "wait 1",
                "tap adstation(Clone)", "wait 1", "tree AdOptions(Clone)/VideoPanel",
                "click AdOptions(Clone)/OfferwallPanel/ShowButton", "wait 1", "click AdOptions(Clone)/CloseButton", "wait 1",
                "click AdButton", "wait 2", "click RewardedVideo(Clone)/CloseButton", "wait 2", "state ads.rv",
                "click AdButton", "wait 2", "tree UI Root/WorldUI(Clone)/RewardedVideo(Clone)", "click UI Root/WorldUI(Clone)/RewardedVideo(Clone)/MainButton", "wait 2",
                "tree UI Root/WorldUI(Clone)/HUD/AdsRegion",
                "state currencies.soft.balance", "state account.level", "state ads.rv.rv-station.w", "state ads.rv.rv-hud.w");

            // The badge shows the 25 coins one video grants.
            Assert.Contains("badgeText [TextMeshPro] \"25\"", output.After("tree AdOptions(Clone)"));
            Assert.Contains("RewardedItem [ItemIcon]", output.After("tree RewardedVideo(Clone)"));
            // 500 + three videos at 25 each + 50 from the level reward = 625.
            Assert.Equal(625L, output.State<long>("currencies.soft.balance"));
            Assert.Contains("MainButton", output.After("tree UI Root/WorldUI(Clone)/RewardedVideo(Clone)"));
            // The last reading holds the one HUD video watched.
            Assert.Single(output.State<List<object>>("ads.rv.rv-hud.w"));
            Assert.DoesNotContain("AdButton", output.After("tree UI Root/WorldUI(Clone)/HUD/AdsRegion"));
            // Three videos at 30 XP each take the player to level 3.
            Assert.Equal(3L, output.State<long>("account.level"));
            // Two station views, the placement's daily limit.
            Assert.Equal(2, output.State<List<object>>("ads.rv.rv-station.w").Count);
            // With the daily limit reached, the video panel has no watch button.
            Assert.DoesNotContain("WatchButton", output.After("tree AdOptions(Clone)/VideoPanel"));
            // The reading taken after the HUD menu was closed unwatched has no rv-hud entry, so
            // closing the menu records no view.
            Assert.Null(Data.Opt<object>(output.State<Dictionary<string, object>>("ads.rv"), "rv-hud", null));
        }

        // J34: CRM and customer messages start at level 3, reached here by two rewarded videos. Back in the idle world, the
        // customer message for an idle player shows once and is counted as viewed. At the next launch the CRM's game_launch
        // sale shows the starter pack (its kitten and premium currency); its purchase goes to the store stand-in, which
        // answers unpaid (nothing granted; the failure is shown); then the map_sale badge shows in the HUD, and a click on it
        // brings the map_ready starter pack badge.
        [Fact]
        public void J34_IdleCustomerMessageThenCrmSaleAndBadgesAtLaunch()
        {
            // Level 3 is reached here because CRM and customer messages start at that level.
            PlayerOutput first = Play(
                "scroll townhall(Clone) 0.5", "wait 1", "tap adstation(Clone)", "wait 1",
                "click AdOptions(Clone)/VideoPanel/WatchButton", "wait 2", "click RewardedVideo(Clone)/MainButton", "wait 2",
                "click RewardedVideo(Clone)/MainButton", "wait 3",
                "click LevelUpPopup(Clone)/DoneButton", "wait 2", "click LevelUpPopup(Clone)/DoneButton", "wait 2",
                "tree CMWelcome(Clone)", "click CMWelcome(Clone)/CloseButton", "wait 1",
                "state account.level", "state customermessages.entries.cm-welcome.cvs");

            Assert.Equal(3L, first.State<long>("account.level"));
            Assert.Contains("Welcome back! The town missed you.", first.After("tree CMWelcome(Clone)"));
            // The idle message is counted as viewed once.
            Assert.Equal(1L, first.State<long>("customermessages.entries.cm-welcome.cvs"));

            // This second Play is the next launch, where the game_launch sale shows.
            PlayerOutput output = Play(
                "wait 1", "tree StarterPack(Clone)", "click StarterPack(Clone)/PurchaseButton", "wait 2",
                "tree IAPShopConfirmationMenu(Clone)", "click IAPShopConfirmationMenu(Clone)/OkButton", "wait 2",
                "tree HUD/SalesRegion", "click HUD/SalesRegion/saleButton", "wait 2", "tree UI Root/WorldUI(Clone)/HUD/SalesRegion",
                "state currencies.premium.balance");

            Assert.Contains("GemCountLabel [TextMeshPro] \"x100\"", output.After("tree StarterPack(Clone)"));
            Assert.Contains("LargeLabel [TextMeshPro] \"Purchase failed\"", output.After("tree IAPShopConfirmationMenu(Clone)"));
            // None of the starter pack's 100 gems is granted by the unpaid purchase.
            Assert.Equal(30L, output.State<long>("currencies.premium.balance"));
            Assert.Contains("saleButton [CRMSaleBadge]", output.After("tree HUD/SalesRegion"));
            // The starter pack badge is shown only after the sale badge is clicked.
            Assert.DoesNotContain("starterPackButton", output.After("tree HUD/SalesRegion"));
            Assert.Contains("starterPackButton [CRMStarterPackBadge]", output.After("tree UI Root/WorldUI(Clone)/HUD/SalesRegion"));
        }
    }
}
