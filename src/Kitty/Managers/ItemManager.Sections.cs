/*
 * Registers each ItemDef subclass's config section with ItemManager's LoadSection, pairing it with
 * an item kind and a factory that builds that class from an item id. LoadDefs runs this after the
 * plain "items" section, so an id already defined there or on an earlier line here is logged and
 * skipped; the line order decides which section keeps a duplicate id.
 */
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.DataModel.Fishing;

namespace Kitty.Managers
{
    // The config sections of the ItemDef subclasses.
    public static partial class ItemManager
    {
        static partial void LoadClassSections()
        {
            LoadSection(GoodsDef.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new GoodsDef(id));
            LoadSection(FishItemDef.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new FishItemDef(id));
            LoadSection(BuildingMaterialDef.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new BuildingMaterialDef(id));
            LoadSection(BuildingUpgradeMaterialDef.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new BuildingUpgradeMaterialDef(id));
            LoadSection(QuestItemDef.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new QuestItemDef(id));
            LoadSection(MiscItem.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new MiscItem(id));
            LoadSection(ConsumableTokenDef.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new ConsumableTokenDef(id));
            LoadSection(LockboxDef.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new LockboxDef(id));
            LoadSection(LandGrantDef.CONFIG_PATH, ItemDef.ItemType.Inventory, id => new LandGrantDef(id));
            // The last three sections get their own kinds, so GetItemDefs(ItemType) lists them
            // apart from the Inventory items above.
            LoadSection(DebrisClearerDef.CONFIG_PATH, ItemDef.ItemType.DebrisClearer, id => new DebrisClearerDef(id));
            LoadSection(CharacterDef.CONFIG_PATH, ItemDef.ItemType.Character, id => new CharacterDef(id));
            LoadSection(BuildingDef.CONFIG_PATH, ItemDef.ItemType.Building, id => new BuildingDef(id));
        }
    }
}
