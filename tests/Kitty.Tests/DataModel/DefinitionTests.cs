/*
 * Checks how definitions and managers read the config section of an offline game. A GoodsDef or
 * BuildingDef takes its entry from the section of its kind, turns duration strings into seconds
 * and keeps class defaults for keys left out. ItemManager indexes the loaded items by id and item
 * type, and GlobalsManager reads each global's "value" field. Every test starts an OfflineGame
 * from the same Config dictionary and reads back what was set there.
 */
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using Xunit;

namespace Kitty.Tests.DataModel
{
    /// <summary>
    /// In the Engine collection, so xUnit does not run these tests in parallel with the other
    /// classes that share the static game state OfflineGame resets.
    /// </summary>
    [Collection("Engine")]
    public class DefinitionTests
    {
        /// <summary>
        /// Config0 for every test: one entry per section with some keys absent so defaults show,
        /// and premium's item type written as "Currency" where soft has "currency".
        /// </summary>
        private static Dictionary<string, object> Config()
        {
            return Data.Obj(
                "items", Data.Obj(
                    "soft", Data.Obj("itemtype", "currency", "iconassetid", "icon-coin"),
                    "premium", Data.Obj("itemtype", "Currency"),
                    "xp", Data.Obj("itemtype", "xp")),
                "goods", Data.Obj(
                    "wheat", Data.Obj(
                        "requiredaccountlevel", 2L,
                        "basetimetobuild", "2m",
                        "recipeitem1", "seeds", "recipeitemamount1", 3L,
                        "recipeitem2", "water", "recipeitemamount2", 1L,
                        "storagetype", "goods",
                        "sellprice", 5L,
                        "displaynameid", "goods-wheat")),
                "buildings", Data.Obj(
                    "farm1", Data.Obj(
                        "groupid", "farm",
                        "buildingtype", "farm",
                        "buildtimerequirement", "1h30m",
                        "requiredlevel", 3L,
                        "requiredunlockedquests", Data.Arr("q1", "q2"),
                        "requiredqueststates", Data.Arr(4L, 2L),
                        "constructionxpgranted", 20L),
                    "shed", Data.Obj(
                        "groupid", "storage",
                        "buildingtype", "storage",
                        "buildtimerequirement", 45L,
                        "movable", false,
                        "canberemoved", true,
                        "storageitemtype", "goods")),
                "globals", Data.Obj(
                    "cell-default-flags", Data.Obj("value", 6L),
                    "crm-min-level", Data.Obj("value", "7")));
        }

        [Fact]
        public void ADefinition_ReadsItsEntryOfTheConfigSection_AndLeavesWhatIsMissingAtDefault()
        {
            // Disposing the OfflineGame resets the library and deletes its temporary folder, so
            // each test sees only its own config.
            using (new OfflineGame(Config()))
            {
                GoodsDef wheat = new GoodsDef("wheat");

                Assert.Equal("wheat", wheat.Id);
                Assert.Equal("goods.wheat", wheat.FullConfigPath);
                Assert.Equal(2, wheat.RequiredAccountLevel);
                // basetimetobuild "2m" is read as a duration: 2 minutes gives 120 seconds.
                Assert.Equal(120, wheat.BaseTimeToBuild);
                // The numbered recipeitemN and recipeitemamountN keys are paired into one
                // dictionary: seeds 3 and water 1.
                Assert.Equal(new Dictionary<string, long> { { "seeds", 3L }, { "water", 1L } }, wheat.IngredientsRequirement);
                Assert.Equal("goods", wheat.StorageType);
                Assert.Equal(5, wheat.SellPrice);
                Assert.Equal("goods-wheat", wheat.DisplayNameId);
                // The wheat entry has no keys for produced items or an icon asset, so both
                // properties stay at their class defaults.
                Assert.Equal(GoodsDef.DEFAULT_PRODUCED_ITEMS_GRANTED, wheat.ProducedItemsGranted);
                Assert.Equal(GoodsDef.DEFAULT_ICON_ASSET_ID, wheat.IconAssetId);

                string missing;
                // A key missing from the entry makes TryGetConfigProperty return false with a null
                // out value rather than throw.
                Assert.False(wheat.TryGetConfigProperty("nosuchkey", out missing, true));
                Assert.Null(missing);
            }
        }

        [Fact]
        public void ABuildingDefinition_ReadsItsBuildRules_WithDefaultsForWhatIsNotSet()
        {
            using (new OfflineGame(Config()))
            {
                BuildingDef farm = new BuildingDef("farm1");
                BuildingDef shed = new BuildingDef("shed");

                // farm1's buildingtype is "farm", yet its Type is Building.
                Assert.Equal(ItemDef.ItemType.Building, farm.Type);
                Assert.Equal("farm", farm.GroupId);
                // Duration units are added up: 1h30m is 3600 + 1800 = 5400 seconds, while the
                // shed's plain number 45 is taken as it is.
                Assert.Equal(5400L, farm.BuildTimeRequirement);
                Assert.Equal(45L, shed.BuildTimeRequirement);
                Assert.Equal(3, farm.RequiredLevel);
                Assert.Equal(new[] { "q1", "q2" }, farm.RequiredUnlockedQuests);
                Assert.Equal(new[] { 4, 2 }, farm.RequiredQuestStates);
                Assert.Equal(20u, farm.ConstructionXpGranted);
                // Unset properties fall back to defaults: no required characters, movable and not
                // removable, which the shed's own values reverse.
                Assert.Empty(farm.RequiredCharacters);
                Assert.True(farm.Movable);
                Assert.False(farm.CanBeRemoved);
                Assert.False(shed.Movable);
                Assert.True(shed.CanBeRemoved);
                Assert.Equal("goods", shed.StorageItemType);
            }
        }

        [Fact]
        public void TheItemManager_FindsItemsByIdAndKind()
        {
            using (new OfflineGame(Config()))
            {
                // LoadDefs fills ItemManager from the items section; farm1 is registered
                // separately with AddItemDef.
                ItemManager.LoadDefs();
                ItemManager.AddItemDef(new BuildingDef("farm1"));

                Assert.Equal(ItemDef.ItemType.Currency, ItemManager.GetItemDef("soft").Type);
                Assert.Equal(ItemDef.ItemType.XP, ItemManager.GetItemType("xp"));
                // "Currency" and "currency" land in the same kind, so item types match without
                // regard to case; the ids are sorted so the lookup's order doesn't matter.
                Assert.Equal(new[] { "premium", "soft" }, ItemManager.GetItemDefs(ItemDef.ItemType.Currency).Select(d => d.Id).OrderBy(id => id));
                Assert.Equal("icon-coin", ItemManager.GetIconAssetKey("soft"));
                Assert.Equal("farm", ItemManager.GetItemDef<BuildingDef>("farm1").GroupId);
                // The generic lookup returns null, not an exception, when the id exists but its
                // definition is of another class.
                Assert.Null(ItemManager.GetItemDef<BuildingDef>("soft"));
                Assert.Contains("farm1", ItemManager.GetItemDefs<BuildingDef>().Select(d => d.Id));
                // Unknown ids give null from both GetItemDef and GetIconAssetKey.
                Assert.Null(ItemManager.GetItemDef("nosuchitem"));
                Assert.Null(ItemManager.GetIconAssetKey("nosuchitem"));
                // ItemVO pairs an id with an amount and resolves its definition through
                // ItemManager.
                Assert.Equal("soft", new ItemManager.ItemVO("soft", 3).ItemDef.Id);
            }
        }

        [Fact]
        public void Globals_AreReadFromTheirValue_WithOptGivingTheDefaultAndGetRequiringThem()
        {
            using (new OfflineGame(Config()))
            {
                int flags;

                // Each global is an object whose "value" field is converted: 6L becomes int 6, and
                // the string "7" is parsed to 7.
                Assert.Equal(6, GlobalsManager.Get<int>("cell-default-flags"));
                Assert.Equal(7, GlobalsManager.Opt<int>("crm-min-level", 1));
                // Opt returns its default for an absent global, TryGet reports the absence with
                // false, and Get throws DataError.
                Assert.Equal(1, GlobalsManager.Opt<int>("no-such-global", 1));
                Assert.True(GlobalsManager.TryGet("cell-default-flags", out flags));
                Assert.Equal(6, flags);
                Assert.False(GlobalsManager.TryGet("no-such-global", out flags));
                Assert.Throws<DataError>(() => GlobalsManager.Get<string>("no-such-global"));
            }
        }
    }
}
