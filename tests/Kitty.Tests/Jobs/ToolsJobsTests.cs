using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Tools jobs played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and runs clicks and waits; the results are read
    // from its "state" and "tree" output and the log. Each job runs in its own player process, as one start of the game.
    [Collection("Engine")]
    public class ToolsJobsTests : PlayerJobs
    {
        // J36: the HUD's settings button opens the settings menu; its toggles turn sound and music off (the player's audio
        // settings), the language button opens the selector whose French button makes French the language (the settings
        // menu shows it, and so do the next start's screens), and the additional settings turn the premium spend
        // confirmation off (offline, with no club, the club competition opt-out is not shown).
        [Fact]
        public void J36_Settings_SoundMusicLanguageAndPremiumConfirmation()
        {
            PlayerOutput output = Play(
                "click SettingsRegion", "wait 1",
                "click SoundToggle", "click MusicToggle", "state audiosettings",
                "click LanguageButton", "wait 1", "tree LanguageSelectorUI(Clone)/LanguageGrid",
                "click LanguageGrid/French", "wait 1", "tree SettingsUI(Clone)/LanguageButton",
                "click AdditionalSettingsButton", "wait 1", "tree SettingsUI_Additional(Clone)",
                "click ConfirmPremiumSpendToggle", "click SettingsUI_Additional(Clone)/CloseButton",
                "click SettingsUI(Clone)/CloseButton", "wait 1",
                "state account.confirmgemspend", "tree UI Root/WorldUI(Clone)");

            Dictionary<string, object> audio = output.State<Dictionary<string, object>>("audiosettings");
            Assert.False(Data.Opt<bool>(audio, "soundon", true));
            Assert.False(Data.Opt<bool>(audio, "musicon", true));
            Assert.Contains("German [UIButton", output.After("tree LanguageSelectorUI(Clone)/LanguageGrid"));
            Assert.Contains("Label [TextMeshPro] \"French\"", output.After("tree SettingsUI(Clone)/LanguageButton"));
            Assert.Contains("ConfirmPremiumSpendToggle", output.After("tree SettingsUI_Additional(Clone)"));
            Assert.DoesNotContain("OptOutOfClubCompetitionsToggle", output.After("tree SettingsUI_Additional(Clone)"));
            Assert.False(output.State<bool>("account.confirmgemspend"));
            Assert.DoesNotContain("SettingsUI", output.After("tree UI Root/WorldUI(Clone)"));

            // At the next start French is still the language, and the game's screens show their French texts.
            PlayerOutput next = Play("click SettingsRegion", "wait 1", "tree SettingsUI(Clone)/LanguageButton",
                "click SettingsUI(Clone)/CloseButton", "wait 1", "tap goodswarehouse(Clone)", "wait 1", "tree StorageBuildingUI(Clone)");
            Assert.Contains("Label [TextMeshPro] \"French\"", next.After("tree SettingsUI(Clone)/LanguageButton"));
            Assert.Contains("TitleLabel [TextMeshPro] \"Entrepôt de marchandises\"", next.After("tree StorageBuildingUI(Clone)"));
        }

        // J36 online: a player in a club (founded from the debug console's Clan tab) sees the club competition opt-out in
        // the additional settings; turning it on and closing the menu sends the clan update, and the server keeps the
        // player opted out in its clan.
        [Fact]
        public void J36_ClubCompetitionOptOut_ReachesTheClanOnTheServer()
        {
            using (GameServer.Server server = new GameServer.Server(FreePort(), null))
            {
                server.Start();
                PlayerOutput output = Play(new[] { "--server", server.Url },
                    "click DebugMenu", "click Tab-Clan", "type \"Item-Clan value/InputField\" Whiskers", "click Item-Create clan",
                    "wait 2", "click DebugConsole(Clone)/CloseButton", "wait 1",
                    "click SettingsRegion", "wait 1", "click AdditionalSettingsButton", "wait 1",
                    "tree SettingsUI_Additional(Clone)", "click OptOutOfClubCompetitionsToggle",
                    "click SettingsUI_Additional(Clone)/CloseButton", "wait 2");

                Assert.Contains("OptOutOfClubCompetitionsToggle [", output.After("tree SettingsUI_Additional(Clone)"));
                Dictionary<string, object> clan = server.Data.Clans.Values.Cast<Dictionary<string, object>>().Single();
                Assert.Equal("Whiskers", clan["displayName"]);
                Dictionary<string, object> player = (Dictionary<string, object>)((Dictionary<string, object>)clan["players"]).Values.Single();
                Assert.True((bool)player["optedOut"]);
            }
        }

        // J41: the debug menu in the world opens the console with the tabs of Data/DebugConsole; its items run their
        // commands (the sound off, a kitten added, goods for the inventory, French as the language), a bool item on the
        // Camera tab is kept in DebugConsole/ConsoleProperties.json, the Currency tab shows the balances and sets one to the
        // value typed in, the Services tab's sign-in ends once the platform has answered, the close button brings the
        // world's UI back, and the Quests tab completes the quests (then the game saves and restarts).
        [Fact]
        public void J41_DebugConsole_RunsCommandsOfSeveralAreasAndKeepsProperties()
        {
            PlayerOutput output = Play(
                "click DebugMenu", "tree DebugConsole(Clone)/Tabs",
                "click Item-Toggle sound", "click Item-Add kitten",
                "click Tab-Inventory", "click Item-Add one of each good", "click Tab-Language", "click Item-Language French",
                "click Tab-Camera", "click Item-Orthographic camera",
                "click Tab-Currency", "tree DebugConsole(Clone)/Items", "type \"Item-Gems/InputField\" 40", "tree Item-Gems/InputField",
                "state currencies.premium.balance", "click Tab-Services", "click Item-Sign in", "wait 1",
                "click DebugConsole(Clone)/CloseButton", "wait 1",
                "state inventory.goods-cookie.count", "state audiosettings.soundon", "state world.kittens.kitten-ginger.level",
                "click SettingsRegion", "wait 1", "tree SettingsUI(Clone)/LanguageButton", "click SettingsUI(Clone)/CloseButton",
                "wait 1", "click DebugMenu", "click Tab-Quests", "click Item-Auto-complete quests", "wait 3",
                "state quests.q-bake-bread.state");

            string tabs = output.After("tree DebugConsole(Clone)/Tabs");
            foreach (string tab in new[] { "Game", "Inventory", "Quests", "Language", "Social", "Identity", "Inbox", "Clan", "Ads", "Debug", "Camera", "Currency" })
            {
                Assert.Contains("Tab-" + tab + " [", tabs);
            }
            Assert.Equal(1L, output.State<long>("inventory.goods-cookie.count"));
            Assert.False(output.State<bool>("audiosettings.soundon"));
            Assert.Equal(1L, output.State<long>("world.kittens.kitten-ginger.level"));
            Assert.Equal(5L, output.State<long>("quests.q-bake-bread.state"));
            Assert.Contains("Label [TextMeshPro] \"French\"", output.After("tree SettingsUI(Clone)/LanguageButton"));
            Assert.Contains("Placeholder [Text] \"500\"", output.After("tree DebugConsole(Clone)/Items"));
            Assert.Contains("Text [Text] \"40\"", output.After("tree Item-Gems/InputField"));
            Assert.Equal(40L, output.State<long>("currencies.premium.balance"));
            // The sign-in task ends when the platform has answered (signed out here), not before it is asked.
            int signInFailed = output.Text.IndexOf("Failed to authenticate game services");
            Assert.True(signInFailed >= 0 && signInFailed < output.Text.IndexOf("Authentication successful"));
            Dictionary<string, object> properties = JSON.Parse<Dictionary<string, object>>(
                File.ReadAllText(Path.Combine(data, "DebugConsole", "ConsoleProperties.json")));
            Assert.True(Data.Opt<bool>(properties, "cameraUseOrtho", false));
            Assert.False(Data.Opt<bool>(properties, "cameraUseOverrides", true));
        }

        // J42: the debug console's Debug tab turns the profiler display on (its OnGUI draws the stats box with the frame
        // rate) and switches to the free debug camera (the world camera off, the debug camera's UI shown with its field of
        // view); its world camera button shows the town hall where the world camera shows it, a press on the middle of its
        // field of view slider widens the view to 90 degrees; its exit button brings the world camera back.
        // The crash methods throw in the crasher's next frame (the engine logs the exception and the game goes on), and
        // DALVEROConsole's button shows the console commands logged to it, and hides them again.
        [Fact]
        public void J42_DebugCameraProfilerCrashesAndLogConsole()
        {
            GameMayThrow = true;
            PlayerOutput output = Play(
                "scroll townhall(Clone) 0",
                "click DebugMenu", "click Tab-Debug", "click Item-Profiler", "click Item-Debug camera", "wait 1",
                "tree DebugCamera", "tree WorldCamera", "tree UI Root/DebugMenu/DebugCameraUI",
                "click WorldCameraButton", "wait 1", "tap townhall(Clone)", "tap FOVSlider", "tree FOVSlider",
                "click RotateToggle", "click ResetButton", "click ExitButton", "wait 1",
                "tree WorldCamera/Camera", "tree UI Root/DebugMenu", "tree UI Root/WorldUI(Clone)/HUD/SettingsRegion",
                "click DebugMenu", "click Tab-Debug", "click Item-Crash NullPointer", "wait 1",
                "click Item-Crash IndexOutOfRange", "wait 1", "click DebugConsole(Clone)/CloseButton", "wait 1",
                "state account.level",
                "click DALVEROConsole/ToggleButton", "tree UI Root/DebugMenu/DALVEROConsole",
                "click UI Root/DebugMenu/DALVEROConsole/ToggleButton", "tree DALVEROConsole");

            Assert.DoesNotContain("(inactive)", output.After("tree DebugCamera"));
            Assert.Contains("WorldCamera [WorldCamera] (inactive)", output.After("tree WorldCamera"));
            Assert.Contains("ValueLabel [UILabel] \"30\"", output.After("tree UI Root/DebugMenu/DebugCameraUI"));
            Regex point = new Regex(@"\(\d+, \d+\)");
            Assert.Equal(point.Match(output.After("scroll townhall(Clone) 0")).Value, point.Match(output.After("tap townhall(Clone)")).Value);
            Assert.Contains("ValueLabel [UILabel] \"90\"", output.After("tree FOVSlider"));
            Assert.StartsWith("Camera [Camera", output.After("tree WorldCamera/Camera"));
            Assert.DoesNotContain("(inactive)", output.After("tree WorldCamera/Camera"));
            Assert.DoesNotContain("DebugCameraUI", output.After("tree UI Root/DebugMenu"));
            Assert.Contains("ProfilerDisplay] \"Profiler Stats\" \"(30 fps) 33.3 ms/frame\"", output.After("tree UI Root/DebugMenu"));
            Assert.Contains("SettingsRegion [", output.After("tree UI Root/WorldUI(Clone)/HUD/SettingsRegion"));
            Assert.Contains("System.NullReferenceException", output.Text);
            Assert.Contains("System.IndexOutOfRangeException", output.Text);
            Assert.Equal(1L, output.State<long>("account.level"));
            string log = output.After("tree UI Root/DebugMenu/DALVEROConsole");
            Assert.Contains("[Text] \"Running test-crash-logging NullPointer\"", log);
            Assert.Contains("[Text] \"Running use-debug-camera\"", log);
            Assert.DoesNotContain("Content", output.After("tree DALVEROConsole"));
        }
    }
}
