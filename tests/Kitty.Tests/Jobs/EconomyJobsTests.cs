using System;
using System.Collections.Generic;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Economy jobs played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources (or a copy whose new player holds more) on a new data folder and runs
    // taps, clicks, typing and waits; the results are read from its "state" and "tree" output. Each job runs in its own
    // player process, as one start of the game.
    [Collection("Engine")]
    public class EconomyJobsTests : PlayerJobs
    {
        /// <summary>
        /// These jobs start with a three-second wait instead of the base class's first wait.
        /// </summary>
        protected override string FirstWait { get { return "wait 3"; } }

        // J15: a player whose goods storage is full (50 of 50) is told so when picking apples. A tap on the goods warehouse
        // closes the tree's menu, the next opens the warehouse's: it lists what the storage holds, the most plentiful item
        // (40 cookies) selected; selling one cookie brings its 4 coins; the increase storage menu asks for a bolt and 100
        // coins, and paying them raises the storage to its next tier (75). Then the apples go into the storage.
        [Fact]
        public void J15_Storage_WarnsWhenFull_ListsSellsAndUpgrades()
        {
            // The other starting goods fill the remaining 10 places, so 40 cookies make the
            // storage full ("50 of 50"). The count is a long because counts are read back as
            // longs.
            Change("state0.json", state => Data.Set(state, "inventory.goods-cookie.count", 40L));
            // The warehouse is tapped twice: the first tap only closes the tree's menu left open
            // by the refused harvest.
            PlayerOutput output = Play(
                "tap appletree(Clone)", "click HarvestTool", "wait 0.5",
                "tree invalidActionManager", "state inventory.goods-apple", "wait 2",
                "tap goodswarehouse(Clone)", "wait 1", "tap goodswarehouse(Clone)", "wait 1",
                "tree StorageBuildingUI(Clone)",
                "click StorageBuildingUI(Clone)/Details/SellOneButton", "wait 1",
                "state inventory.goods-cookie.count", "state currencies.soft.balance",
                "click StorageBuildingUI(Clone)/IncreaseStorageButton", "wait 1",
                "tree IncreaseStorageUI(Clone)",
                "click IncreaseStorageUI(Clone)/PurchaseButton", "wait 1",
                "tree StorageBuildingUI(Clone)/CapacityLabel",
                "state account", "state inventory.bum-bolt", "state currencies.soft.balance",
                "click StorageBuildingUI(Clone)/CloseButton", "wait 1",
                "tap appletree(Clone)", "click HarvestTool", "wait 2",
                "state inventory.goods-apple.count");

            // The refusal appears as a message in the invalid action manager's tree.
            Assert.Contains("\"Storage full!\"", output.After("tree invalidActionManager"));
            // "null" means the harvest refused by the full storage created no apple entry.
            Assert.Equal("null", output.After("state inventory.goods-apple"));

            string menu = output.After("tree StorageBuildingUI(Clone)");
            Assert.Contains("TitleLabel [TextMeshPro] \"Goods storage\"", menu);
            // 40 cookies plus the rest of the starting goods make 50 of 50.
            Assert.Contains("CapacityLabel [TextMeshPro] \"50 of 50\"", menu);
            // The selected item is the most plentiful one, so the details show the cookies.
            Assert.Contains("QuantityLabel [TextMeshPro] \"x40\"", menu);
            Assert.Contains("NameLabel [TextMeshPro] \"Cookie\"", menu);
            Assert.Contains("SellQuantityLabel [TextMeshPro] \"Sell 1\"", menu);

            // 40 - 1 = 39 after one cookie is sold.
            Assert.Equal(39L, output.State<long>("inventory.goods-cookie.count"));
            // The balance is read twice. The first reading, taken right after the sale, is 500 + 4
            // = 504.
            Assert.Equal(504L, output.State<long>("currencies.soft.balance", first: true));

            string upgrade = output.After("tree IncreaseStorageUI(Clone)");
            Assert.Contains("NewCapacityLabel [TextMeshPro] \"75\"", upgrade);
            // "1/1": the upgrade asks for one bolt and the player holds one.
            Assert.Contains("AmountLabel [TextMeshPro] \"1/1\"", upgrade);

            // 50 - 1 sold cookie = 49 held, under the new capacity of 75.
            Assert.Contains("\"49 of 75\"", output.After("tree StorageBuildingUI(Clone)/CapacityLabel"));
            Dictionary<string, object> account = output.State<Dictionary<string, object>>("account");
            Assert.Equal(75L, Data.Opt<long>(account, "attributes.goodsstoragecapacity", 0L));
            // The goods storage moves from tier 1 to tier 2.
            Assert.Equal(2L, Data.Opt<long>(account, "storagetiers.goods", 0L));
            // The only bolt was spent, so no bolt entry is left.
            Assert.Equal("null", output.After("state inventory.bum-bolt"));
            // 504 - 100 paid for the upgrade = 404.
            Assert.Equal(404L, output.State<long>("currencies.soft.balance"));
            // With 49 of 75 used, the apples now fit.
            Assert.True(output.State<long>("inventory.goods-apple.count") > 0);
        }

        // J16: the town hall shows the city's name and the achievement groups; a name with a word the filter knows and a
        // name too short are refused with the reason, the name staying; an allowed name renames the city.
        [Fact]
        public void J16_TownHall_ShowsTheCityAndAchievements_AndRenamesIt()
        {
            PlayerOutput output = Play(
                "tap townhall(Clone)", "wait 1",
                "tree townhallbuildingmenu(Clone)",
                "click EditNameButton",
                "tree ChangeCityNameUI(Clone)",
                "type ChangeCityNameUI(Clone)/NameInput Stupid Town",
                "click ChangeCityNameUI(Clone)/ConfirmButton",
                "tree ChangeCityNameUI(Clone)/ErrorLabel",
                "type ChangeCityNameUI(Clone)/NameInput Ab",
                "click ChangeCityNameUI(Clone)/ConfirmButton",
                "tree ChangeCityNameUI(Clone)/ErrorLabel",
                "state world.name",
                "type ChangeCityNameUI(Clone)/NameInput Catford",
                "click ChangeCityNameUI(Clone)/ConfirmButton",
                "tree townhallbuildingmenu(Clone)/Header/CityNameLabel",
                "state world.name");

            string menu = output.After("tree townhallbuildingmenu(Clone)");
            // Shows "Kittyville" while world.name is still unset (see below).
            Assert.Contains("CityNameLabel [TextMeshPro, UIWidget, TextWidgetSizeSetter] \"Kittyville\"", menu);
            Assert.Contains("TitleLabel [TextMeshPro] \"Bigger Barns\"", menu);
            // Only the prefix is checked, so the achievement's target count is not fixed here.
            Assert.Contains("CountLabel [TextMeshPro] \"0 of ", menu);
            // The name input starts out holding the current city name.
            Assert.Contains("Text [TextMeshPro] \"Kittyville\"", output.After("tree ChangeCityNameUI(Clone)"));

            // Both refusals print the same ErrorLabel tree. This one checks the first refusal.
            Assert.Contains("\"That name is not allowed\"", output.After("tree ChangeCityNameUI(Clone)/ErrorLabel"));
            // The second refusal is looked for in the whole output, because the first refusal is
            // printed under the same tree command.
            Assert.Contains("\"That name is too short\"", output.Text);
            // After both refusals, world.name is still absent: a refused name is never stored.
            Assert.Equal("null", output.After("state world.name"));

            Assert.Contains("\"Catford\"", output.After("tree townhallbuildingmenu(Clone)/Header/CityNameLabel"));
            // Only an allowed name is written to world.name.
            Assert.Equal("Catford", output.State<string>("world.name"));
        }

        // J35: upgrading the goods storage completes the town hall's "Bigger Barns" achievement; its 25 XP reward, claimed
        // there, raises the player to level 2: the level's rewards (50 coins, 5 gems) are granted and, once the town hall is
        // closed, the level up popup lists them with the good the level unlocks. The town hall, opened again, shows the
        // achievement's next tier (two upgrades).
        [Fact]
        public void J35_EnoughXp_RaisesTheLevel_ThePopupListsRewardsAndUnlocks()
        {
            PlayerOutput output = Play(
                "tap goodswarehouse(Clone)", "wait 1",
                "click StorageBuildingUI(Clone)/IncreaseStorageButton", "wait 1",
                "click IncreaseStorageUI(Clone)/PurchaseButton", "wait 1",
                "click StorageBuildingUI(Clone)/CloseButton", "wait 1",
                "tap townhall(Clone)", "wait 1",
                "tree townhallbuildingmenu(Clone)/Achievements",
                "click ClaimButton", "wait 1",
                "state account", "state currencies.soft.balance", "state currencies.premium.balance",
                "click townhallbuildingmenu(Clone)/CloseButton", "wait 1",
                "tree LevelUpPopup(Clone)",
                "click LevelUpPopup(Clone)/DoneButton", "wait 2",
                "tree levelProgressWidget", "state currencies",
                "tap townhall(Clone)", "wait 1", "tree townhallbuildingmenu(Clone)/Achievements/Grid");

            // One storage upgrade out of one required completes the first tier.
            Assert.Contains("MeterLabel [TextMeshPro] \"1 of 1\"", output.After("tree townhallbuildingmenu(Clone)/Achievements"));
            Dictionary<string, object> account = output.State<Dictionary<string, object>>("account");
            Assert.Equal(2L, Data.Opt<long>(account, "level", 0L));
            // The 25 XP reward alone reaches level 2.
            Assert.Equal(25L, Data.Opt<long>(account, "xp", 0L));
            // Level 2 raises the coin cap, as the popup's label announces.
            Assert.Equal(1500L, Data.Opt<long>(account, "attributes.coincapacity", 0L));
            // 500 - 100 for the upgrade + 50 from level 2 = 450.
            Assert.Equal(450L, output.State<long>("currencies.soft.balance"));
            // 25 + 5 from level 2 = 30.
            Assert.Equal(30L, output.State<long>("currencies.premium.balance"));

            string popup = output.After("tree LevelUpPopup(Clone)");
            Assert.Contains("LevelLabel [TextMeshPro] \"2\"", popup);
            // The sprite name's quotes are escaped once for C# and once more inside the printed
            // label.
            Assert.Contains("AmountLabel [TextMeshPro] \"50 <sprite name=\\\"icon-soft\\\">\"", popup);
            Assert.Contains("AmountLabel [TextMeshPro] \"5 <sprite name=\\\"icon-premium\\\">\"", popup);
            Assert.Contains("NameLabel [TextMeshPro] \"Apple Jam\"", popup);
            Assert.Contains("CoinCapIncreasedLabel [TextMeshPro, Localize] \"Your coin limit went up!\"", popup);

            Assert.Contains("levelLabel [TextMeshPro] \"2\"", output.After("tree levelProgressWidget"));
            Dictionary<string, object> currencies = output.State<Dictionary<string, object>>("currencies");
            // The balances after the popup match those at the claim, so closing the popup grants
            // nothing more.
            Assert.Equal(450L, Data.Opt<long>(currencies, "soft.balance", 0L));
            Assert.Equal(30L, Data.Opt<long>(currencies, "premium.balance", 0L));

            // The next tier of the achievement asks for two upgrades, one of which is done.
            Assert.Contains("MeterLabel [TextMeshPro] \"1 of 2\"", output.After("tree townhallbuildingmenu(Clone)/Achievements/Grid"));
        }

        // J32: the premium shop lists its packs (the popular tab first, then all); buying one goes to the platform store,
        // which takes no payment: the code's failure dialog shows, no gems or items are granted, and closing it closes
        // the shop. The wallet's premium currency buys what an upgrade lacks: with the bolt spent on the goods storage,
        // the building materials storage's upgrade offers the missing bolt for its premium price (5 gems) in the
        // missing-resources popup.
        [Fact]
        public void J32_PremiumShop_ListsPacks_AnUnpaidPurchaseFails_AndGemsBuyWhatIsMissing()
        {
            PlayerOutput output = Play(
                "click AddGemsButton", "wait 1",
                "tree IAPShopMenu(Clone)",
                "click IAPShopMenu(Clone)/AllTab",
                "tree IAPShopMenu(Clone)/All",
                "click IAPShopMenu(Clone)/All/Grid/EntryTemplate(Clone)/BuyButton", "wait 1",
                "tree IAPShopConfirmationMenu(Clone)",
                "state currencies.premium.balance", "state inventory.bum-bolt.count",
                "click IAPShopConfirmationMenu(Clone)/OkButton", "wait 1",
                "tree UI Root/WorldUI(Clone)",
                "tap goodswarehouse(Clone)", "wait 1",
                "click StorageBuildingUI(Clone)/IncreaseStorageButton", "wait 1",
                "click IncreaseStorageUI(Clone)/PurchaseButton", "wait 1",
                "click StorageBuildingUI(Clone)/CloseButton", "wait 1",
                "tap buildmatswarehouse(Clone)", "wait 1",
                "click StorageBuildingUI(Clone)/IncreaseStorageButton", "wait 1",
                "tree IncreaseStorageUI(Clone)/Resources",
                "click IncreaseStorageUI(Clone)/PurchaseButton", "wait 1",
                "tree SpendToContinuePopup(Clone)",
                "click SpendToContinuePopup(Clone)/SpendButton", "wait 1",
                "state account", "state currencies", "state inventory.bum-bolt");

            string shop = output.After("tree IAPShopMenu(Clone)");
            Assert.Contains("Popular [UIStateElement]", shop);
            // Only the Popular tab exists until AllTab is clicked, so no "All" node is present
            // yet.
            Assert.DoesNotContain("All [", shop);
            Assert.Contains("BannerLabel [TextMeshPro] \"Best value!\"", shop);
            string all = output.After("tree IAPShopMenu(Clone)/All");
            Assert.Contains("NameLabel [TextMeshPro] \"Pouch of Gems\"", all);
            Assert.Contains("CountLabel [TextMeshPro] \"x50\"", all);
            Assert.Contains("NameLabel [TextMeshPro] \"Chest of Gems\"", all);
            Assert.Contains("CountLabel [TextMeshPro] \"x150\"", all);
            // The platform store logs the declined purchase of the small gem pack.
            Assert.Contains("UnityIAP: purchase of com.kitty.gems.small declined", output.Text);

            string failure = output.After("tree IAPShopConfirmationMenu(Clone)");
            Assert.Contains("LargeLabel [TextMeshPro] \"Purchase failed\"", failure);
            // The declined purchase leaves the 25 gems unchanged.
            Assert.Equal(25L, output.State<long>("currencies.premium.balance"));
            // The bolt is still held, because the goods storage upgrade comes later.
            Assert.Equal(1L, output.State<long>("inventory.bum-bolt.count"));
            string hud = output.After("tree UI Root/WorldUI(Clone)");
            // Closing the failure dialog removes both the dialog and the shop.
            Assert.DoesNotContain("IAPShopMenu", hud);
            Assert.DoesNotContain("IAPShopConfirmationMenu", hud);

            // "0/1": the single bolt went to the goods storage upgrade.
            Assert.Contains("AmountLabel [TextMeshPro] \"0/1\"", output.After("tree IncreaseStorageUI(Clone)/Resources"));
            string missing = output.After("tree SpendToContinuePopup(Clone)");
            Assert.Contains("Header [TextMeshPro] \"Missing resources\"", missing);
            Assert.Contains("AmountLabel [TextMeshPro] \"0/1\"", missing);
            // The missing bolt is offered for 5 premium currency.
            Assert.Contains("Label [TextMeshPro] \"Buy 5 <sprite name=\\\"hard-currency-icon\\\">\"", missing);
            Dictionary<string, object> account = output.State<Dictionary<string, object>>("account");
            Assert.Equal(2L, Data.Opt<long>(account, "storagetiers.build-mat", 0L));
            Assert.Equal(50L, Data.Opt<long>(account, "attributes.buildingmaterialsstoragecapacity", 0L));
            Dictionary<string, object> currencies = output.State<Dictionary<string, object>>("currencies");
            // 25 - 5 paid for the bolt = 20.
            Assert.Equal(20L, Data.Opt<long>(currencies, "premium.balance", 0L));
            // 500 - 100 for each of the two storage upgrades = 300.
            Assert.Equal(300L, Data.Opt<long>(currencies, "soft.balance", 0L));
            // The bought bolt is spent on the upgrade at once, so no entry remains.
            Assert.Equal("null", output.After("state inventory.bum-bolt"));
        }
    }
}
