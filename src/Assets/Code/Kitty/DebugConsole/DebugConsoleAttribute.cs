/*
 * Designer-facing debug commands. The attribute tags a static method with the command string the
 * designer types, and the static class collects those methods. Each command calls straight into
 * game managers to change saved state, inventory, localization, audio, regions or daily quest
 * timing. Commands take either no arguments or one string argument. Several commands that wipe
 * persisted data end by quitting or killing the app. Two of them first commit data to disk and
 * then wait 300 frames before killing it.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Misc;
using Kitty.Utils;

namespace Kitty.DebugConsole
{
    //the console action attribute
    //we pass a console method, and we apply the attribute to 
    //a static method.
    public class DebugConsoleMethodAttribute : System.Attribute
    {
        /// <summary>
        /// The command string given to the constructor, kept in a public field so it can be read
        /// back from the attribute instance.
        /// </summary>
        public string DebugConsoleMethod;
        public DebugConsoleMethodAttribute(string debugConsoleMethod) { DebugConsoleMethod = debugConsoleMethod; }
    }

    //Each debug console method that the designer can use in the debug console
    //MUST BE DECORATED PROPERLY
    public static class DebugConsoleMethods
    {
        /// <summary>
        /// ResetProperties rewrites the property file and calls Init, which rebuilds the console.
        /// HideConsole then restores the game UI and input after a short delay.
        /// </summary>
        [DebugConsoleMethodAttribute("reset-debug-properties")]
        public static void ResetDebugProperties()
        {
            DebugConsole.Instance.ResetProperties();
            DebugConsole.Instance.HideConsole();
        }

        [DebugConsoleMethodAttribute("test-commands1")]
        public static void RunCommandTest1()
        {
            TestCommands("testspeechbubble");
        }

        [DebugConsoleMethodAttribute("test-commands2")]
        public static void RunCommandTest2()
        {
            TestCommands("test2");
        }

        public static void RunCommandTest3()
        {
            TestCommands("testworlspacecharacterdialog");
        }

        private static void TestCommands(string id)
        {
        }

        /// <summary>
        /// Creates the character with a fixed id and a null second argument, then pins its model to
        /// a fixed marker id.
        /// </summary>
        [DebugConsoleMethodAttribute("add-character")]
        public static void AddCharacter()
        {
            Character character = CharacterManager.CreateCharacter("franny", null);
            character.CharacterModel.MarkerId = "frannysfarm:franny_anchor";
        }

        /// <summary>
        /// Help requests live in three separate places: untimed orders (static), timed orders
        /// (singleton) and social help user requests. Each is cleared in turn.
        /// </summary>
        [DebugConsoleMethodAttribute("delete-user-help-requests")]
        public static void DeleteAllUserHelpRequests()
        {
            UntimedOrdersManager.ClearAllHelpRequests();
            TimedOrdersManager.Instance.ClearAllHelpRequests();
            SocialHelpManager.DeleteAllUserRequests();
        }

        /// <summary>
        /// Clears SkipQuests, kills the GS cache and quits. The skip-ftue variant below sets the
        /// flag to true instead and leaves the app running.
        /// </summary>
        [DebugConsoleMethodAttribute("reset-gs-cache")]
        public static void ResetAndRestart()
        {
            PlayerModel.SkipQuests = false;
            GameUtils.KillGSCache();
            Application.Quit();
        }

        /// <summary>
        /// Same as reset-gs-cache except that SkipQuests is set to true and Application.Quit is not
        /// called.
        /// </summary>
        [DebugConsoleMethodAttribute("reset-gs-cache-skip-ftue")]
        public static void ResetAndRestartSkipFtue()
        {
            PlayerModel.SkipQuests = true;
            GameUtils.KillGSCache();
        }

        /// <summary>
        /// Strips only the default configuration entry from the local GS save files and deletes its
        /// separate .dat file. Other save data is left in place.
        /// </summary>
        [DebugConsoleMethodAttribute("reset-gs-config-cache")]
        public static void ResetConfigAndRestart()
        {
            //local save path
            List<string> localSavePaths =
                new List<string>()
                    {
                        Application.persistentDataPath + "/gsFileStore.bck",
                        Application.persistentDataPath + "/gsFileStore.json",
                        Application.persistentDataPath + "/gsFileStore.new"
                    };

            // Each of the three candidate files is handled on its own, and a file that does not
            // exist is skipped.
            foreach (string savePath in localSavePaths)
            {
                if (System.IO.File.Exists(savePath))
                {
                    string saveData = System.IO.File.ReadAllText(savePath);
                    // The file is parsed as a top-level dictionary, so only a top-level key is
                    // removed, never a nested one.
                    if (saveData != null)
                    {
                        //parse it and nuke it
                        Dictionary<string, object> obj = gs.data.JSON.Parse<Dictionary<string, object>>(saveData);
                        // The file is written back whether or not the key was present, so a file
                        // without the key is still re-serialized.
                        if (obj.ContainsKey("gs.configuration.DefaultConfiguration"))
                        {
                            obj.Remove("gs.configuration.DefaultConfiguration");
                        }
                        //reserialize
                        System.IO.File.WriteAllText(savePath, gs.data.JSON.Stringify(obj));
                    }
                }
            }

            //remove the local dat as well
            const string CONFIG_PATH = "/gs.configuration.DefaultConfiguration.dat";
            string configPath = Application.persistentDataPath + CONFIG_PATH;
            if (System.IO.File.Exists(configPath))
            {
                System.IO.File.Delete(configPath);
            }

            // Application.Quit has no effect in the editor, so there the method simply returns
            // with the files already changed.
            if (!Application.isEditor)
            {
                Application.Quit();
            }
        }

        [DebugConsoleMethodAttribute("reset-active-shindigs")]
        public static void ResetActiveShindigsAndRestart()
        {
            // Outside play mode the data manager state this touches is not live, so nothing is
            // changed.
            if (!Application.isPlaying)
            {
                return;
            }

            //set up the state
            gs.data.Data.Del(KittyDataManager.State, "world.shindigs");
            // The commit must come before the kill is scheduled, so that the removed
            // world.shindigs path has been written before the app is killed.
            KittyDataManager.ForceDiskCommit();
            //we want to kill the app after 300 frames
            DelayedCallController.WaitForEndOfNFrames(300, () =>
            {
                GameUtils.KillApp();
            });
        }

        [DebugConsoleMethodAttribute("skip-all-quests")]
        public static void SkipAllQuests()
        {
            // Everything after quest completion runs inside the completion callback, in this
            // order: storage buildings are forced under capacity, the GS API is updated, data is
            // committed to disk, and the app is killed 300 frames later.
            KittyQuestManager.ForceCompleteAllQuests(() =>
            {
                StorageBuildingUpgradeManager.TryForceAllStorageBuildingsUnderCapacity();
                gs.GS.Api.Update();
                KittyDataManager.ForceDiskCommit();
                DelayedCallController.WaitForEndOfNFrames(300, () =>
                {
                    GameUtils.KillApp();
                });
            });
        }

        [DebugConsoleMethodAttribute("clear-all-debris")]
        public static void ClearAllDebris()
        {
            //loop through all the debris instances, removing them
            List<BaseBuilding> debrisBuildings = BuildingManager.GetBuildingsOfType(typeof(DebrisBuilding));
            // Each entry is cast with as to DebrisBuilding, since GetBuildingsOfType returns base
            // buildings.
            foreach (BaseBuilding building in debrisBuildings)
            {
                DebrisBuilding debrisBuilding = building as DebrisBuilding;
                // A clearer item is charged only when the debris definition names one and the
                // player holds at least one. With none in inventory, the debris is still cleared
                // at no cost.
                if (!string.IsNullOrEmpty(debrisBuilding.Model.BuildingDef.DebrisClearerId))
                {
                    if (InventoryManager.InventoryItemCount(debrisBuilding.Model.BuildingDef.DebrisClearerId) > 0)
                    {
                        //remove it
                        InventoryManager.RemoveDebrisClearerItem(debrisBuilding.Model.BuildingDef.DebrisClearerId,
                                                                 1, debrisBuilding.Model.BuildingDef);
                    }
                }

                //DO NOT SEND LOGS HERE
                string lootType = debrisBuilding.DebrisClearLootId;
                // Loot is rolled with count 1 (RoundToInt(1) is 1) and multiplier 1f. Each rolled
                // item goes through the debug-console inventory path, and its delta is applied
                // only when one is returned.
                if (!string.IsNullOrEmpty(lootType))
                {
                    LootContainerModel loot = LootManager.GetLoot(lootType, Mathf.RoundToInt(1), 1f);
                    //add the loot to the inventory
                    foreach (LootModel lootModel in loot)
                    {
                        IDeltaContext deltaContext = InventoryManager.AddDebugConsoleInventoryItem(lootModel.ItemId, lootModel.Count);
                        if (deltaContext != null)
                        {
                            deltaContext.Apply();
                        }
                    }
                }

                // Reached for every debris building, whether or not a clearer was charged or loot
                // was granted.
                PlaceableManager.DestroyPlaceable(debrisBuilding.Placeable.Id);
            }
        }

        [DebugConsoleMethodAttribute("clear-ota-cache")]
        public static void ClearOTACache()
        {
            // Caching.CleanCache empties Unity's asset bundle cache. The manifests directory is
            // then deleted recursively, including all its contents.
            Caching.CleanCache();

            string manifestDir = System.IO.Path.Combine(Application.persistentDataPath, "manifests/");
            if (System.IO.Directory.Exists(manifestDir))
            {
                System.IO.Directory.Delete(manifestDir, true);
            }
        }

        [DebugConsoleMethodAttribute("auto-complete-quests")]
        public static void AutoCompleteQuests(string param)
        {
            // The raw parameter string is passed unchanged to the quest selector.
            DebugQuestSelector.Instance.Show(param);
        }

        [DebugConsoleMethodAttribute("add-kitten")]
        public static void AddKitten(string param)
        {
            // The parameter is used as the kitten id, and the second argument is null.
            KittenManager.CreateKitten(param, null);
        }

        //test crash logging
        [DebugConsoleMethodAttribute("test-crash-logging")]
        public static void TestCrashLogging(string crashMethodStr)
        {
            // The string is parsed into a CrasherMethod, with IndexOutOfRange passed as the
            // fallback value.
            CrasherGameObject.CrasherMethod crashMethod = Core.EnumUtils.StringToEnum<CrasherGameObject.CrasherMethod>(crashMethodStr, CrasherGameObject.CrasherMethod.IndexOutOfRange);
            CrasherGameObject.TriggerCrashBy(crashMethod);
        }

        [DebugConsoleMethodAttribute("add-one-of-each-good-to-inventory")]
        public static void AddOneOfEachGoodToInventory()
        {
            // Each definition gets one unit, and its delta is applied right away rather than
            // batched. The add-one-of-each commands below follow the same pattern; only the
            // definition source differs.
            foreach(GoodsDef goodsDef in GoodsManager.GetGoodsDefs())
            {
                InventoryManager.AddInventoryItem(goodsDef.Id, 1, null).Apply();
            }
        }

        [DebugConsoleMethodAttribute("add-one-of-each-debris-clearer-to-inventory")]
        public static void AddOneOfEachDebrisClearerToInventory()
        {
            foreach (DebrisClearerDef debrisClearerDef in BuildingManager.GetDebrisClearers())
            {
                InventoryManager.AddInventoryItem(debrisClearerDef.Id, 1, null).Apply();
            }
        }


        [DebugConsoleMethodAttribute("add-one-of-each-building-material-to-inventory")]
        public static void AddOneOfEachBuildingMaterialToInventory()
        {
            // For the ItemManager-based commands, the generic type argument alone decides which
            // item category is added.
            foreach (BuildingMaterialDef buildingMaterialDef in ItemManager.GetItemDefs<BuildingMaterialDef>())
            {
                InventoryManager.AddInventoryItem(buildingMaterialDef.Id, 1, null).Apply();
            }
        }

        [DebugConsoleMethodAttribute("add-one-of-each-building-upgrade-material-to-inventory")]
        public static void AddOneOfEachBuildingUpgradeMaterialToInventory()
        {
            foreach (BuildingUpgradeMaterialDef buildingUpgradeMaterialDef in ItemManager.GetItemDefs <BuildingUpgradeMaterialDef>())
            {
                InventoryManager.AddInventoryItem(buildingUpgradeMaterialDef.Id, 1, null).Apply();
            }
        }

        [DebugConsoleMethodAttribute("add-one-of-each-land-grant-to-inventory")]
        public static void AddOneOfEachLandGrantToInventory()
        {
            foreach (LandGrantDef landGrantDef in ItemManager.GetItemDefs<LandGrantDef>())
            {
                InventoryManager.AddInventoryItem(landGrantDef.Id, 1, null).Apply();
            }
        }

        [DebugConsoleMethodAttribute("add-one-of-each-quest-item-to-inventory")]
        public static void AddOneOfEachQuestItemToInventory()
        {
            foreach (QuestItemDef questItemDef in ItemManager.GetItemDefs<QuestItemDef>())
            {
                InventoryManager.AddInventoryItem(questItemDef.Id, 1, null).Apply();
            }
        }

        [DebugConsoleMethodAttribute("add-one-of-each-fill-token-to-inventory")]
        public static void AddOneOfEachFillTokenToInventory()
        {
            foreach (ConsumableTokenDef consumableTokenDef in ItemManager.GetItemDefs<ConsumableTokenDef>())
            {
                InventoryManager.AddInventoryItem(consumableTokenDef.Id, 1, null).Apply();
            }
        }

        [DebugConsoleMethodAttribute("add-one-of-each-misc-item-to-inventory")]
        public static void AddOneOfEachMiscItemToInventory()
        {
            foreach (MiscItem miscItem in ItemManager.GetItemDefs<MiscItem>())
            {
                InventoryManager.AddInventoryItem(miscItem.Id, 1, null).Apply();
            }
        }

        [DebugConsoleMethodAttribute("add-one-of-each-fishing-tool-to-inventory")]
        public static void AddOneOfEachFishingToolToInventory()
        {
            // Fishing tools are the MiscItem definitions whose id contains "fishing".
            // String.Contains is ordinal and case-sensitive, so "Fishing" would not match.
            foreach (MiscItem miscItem in ItemManager.GetItemDefs<MiscItem>())
            {
                if (miscItem.Id.Contains("fishing"))
                { 
                    InventoryManager.AddInventoryItem(miscItem.Id, 1, null).Apply();
                }
            }
        }
       
	    [DebugConsoleMethodAttribute("add-one-of-each-fish-to-inventory")]
        public static void AddOneOfEachFishToInventory()
        {
            foreach (DataModel.Fishing.FishItemDef fishItem in ItemManager.GetItemDefs<DataModel.Fishing.FishItemDef>())
            {
                InventoryManager.AddInventoryItem(fishItem.Id, 1, null).Apply();
            }
        }

        [DebugConsoleMethodAttribute("show-localized-labels")]
        public static void ShowLocalizedLabels()
        {
            // Sets a flag on the I2 localization manager. The reset-show-localized-labels command
            // sets it back to false.
            I2.Loc.LocalizationManager.MangleLocalizedLabels = true;
        }

        [DebugConsoleMethodAttribute("reset-show-localized-labels")]
        public static void ResetLocalizedLabels()
        {
            I2.Loc.LocalizationManager.MangleLocalizedLabels = false;
        }

        [DebugConsoleMethodAttribute("set-lang-english")]
        public static void SetLanguageToEnglish()
        {
            // The language is selected by its plain name string; the other set-lang commands work
            // the same way.
            I2.Loc.LocalizationManager.CurrentLanguage = "English";
        }

        [DebugConsoleMethodAttribute("set-lang-spanish")]
        public static void SetLanguageToSpanish()
        {
            I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
        }

        [DebugConsoleMethodAttribute("set-lang-french")]
        public static void SetLanguageToFrench()
        {
            I2.Loc.LocalizationManager.CurrentLanguage = "French";
        }

        [DebugConsoleMethodAttribute("set-lang-german")]
        public static void SetLanguageToGerman()
        {
            I2.Loc.LocalizationManager.CurrentLanguage = "German";
        }

        [DebugConsoleMethodAttribute("clear-player-prefs")]
        public static void ClearPlayerPrefs()
        {
            // Removes every PlayerPrefs key, not just debug-console keys.
            PlayerPrefs.DeleteAll();
        }

        [DebugConsoleMethodAttribute("make-unique-building-materials")]
        public static void MakeUniqueBuildingMaterials()
        {
            // Finds placeables under WorldContainer and uses the first one's renderer material and
            // main texture as a template. Every renderer on every other placeable then gets its
            // own copy of both. A missing container, no placeables or no renderer logs an error
            // and stops.
            GameObject worldContainer = GameObject.Find("WorldContainer");
            if(worldContainer == null)
            {
                UnityEngine.Debug.LogError("Unable to locate world container");
                return;
            }

            Placeable[] placeables = worldContainer.GetComponentsInChildren<Placeable>();
            if(placeables.Length == 0)
            {
                UnityEngine.Debug.LogError("No placeables located");
                return;
            }

            //grab the main renderer
            MeshRenderer rootRenderer = placeables[0].GetComponentInChildren<MeshRenderer>();
            if(rootRenderer == null)
            {
                UnityEngine.Debug.LogError("Unable to locate a root mesh renderer for placeables");
                return;
            }

            //grab the root texture
            Texture2D rootTexture = rootRenderer.material.GetTexture("_MainTex") as Texture2D;

            //iterate through each placeable, and append new textures+materials to the mesh renderers
            for(int i = 1; i < placeables.Length; ++i)
            {
                MeshRenderer[] meshRenderers = placeables[i].GetComponentsInChildren<MeshRenderer>();
                if(meshRenderers.Length == 0)
                {
                    continue;
                }

                foreach(MeshRenderer meshRenderer in meshRenderers)
                {
                    //grab a copy of the texture and target renderer's material, creating a unique material for each
                    //renderer
                    Texture2D newTexture = GameObject.Instantiate<Texture2D>(rootTexture);
                    Material newMaterial = GameObject.Instantiate<Material>(rootRenderer.material);
                    newMaterial.SetTexture("_MainTex", newTexture);
                    meshRenderer.material = newMaterial;
                }
            }
        }

        [DebugConsoleMethodAttribute("toggle-sound")]
        public static void ToggleSound()
        {
            // Flips the current setting; two calls restore the original value. toggle-music works
            // the same way.
            AudioManager.SoundOn = !AudioManager.SoundOn;
        }

        [DebugConsoleMethodAttribute("toggle-music")]
        public static void ToggleMusic()
        {
            AudioManager.MusicOn = !AudioManager.MusicOn;
        }

        [DebugConsoleMethodAttribute("unlock-all-regions")]
        public static void UnlockAllRegions()
        {
            // Only locked regions are unlocked, and state changes are flushed once after the loop
            // rather than per region.
            foreach (RegionDef regionDef in RegionManager.GetAllRegions())
            {
                if (!RegionManager.IsRegionUnlocked(regionDef.RegionId))
                {
                    RegionManager.UnlockRegion(regionDef.RegionId);
                }
            }

            RegionManager.FlushRegionStateChanges();
        }

        [DebugConsoleMethodAttribute("set-daily-quest-reset-30-seconds")]
        public static void SetDailyQuestResetTime30seconds()
        {
            // TimeSpan(hours, minutes, seconds): (0, 0, 30) is 30 seconds, while (0, 5, 0) below
            // is 5 minutes.
            DailyQuestManager.Debug_OverrideRolloverTimer(new System.TimeSpan(0, 0, 30));
        }

        [DebugConsoleMethodAttribute("set-daily-quest-reset-5-minutes")]
        public static void SetDailyQuestResetTime5Minutes()
        {
            DailyQuestManager.Debug_OverrideRolloverTimer(new System.TimeSpan(0, 5, 0));
        }

        [DebugConsoleMethodAttribute("daily-quest-get-new-offer")]
        public static void DailyQuestGetNewOffer()
        {
            // Asks the daily quest manager to replace the current offer.
            DailyQuestManager.Debug_RerollOffer();
        }
    }
}
