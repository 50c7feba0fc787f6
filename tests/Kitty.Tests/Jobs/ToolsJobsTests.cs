using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Tools jobs (issue 20) played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and runs clicks and waits; the results are read
    // from its "state" and "tree" output and the log. Each job runs in its own player process, as one start of the game.
    [Collection("Engine")]
    public class ToolsJobsTests : IDisposable
    {
        private readonly string resources;
        private readonly string data;

        public ToolsJobsTests()
        {
            resources = Path.Combine(FindRepository(), "src", "Resources");
            data = Path.Combine(Path.GetTempPath(), "kitty-jobs-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }

        // J36: the HUD's settings button opens the settings menu; its toggles turn sound and music off (the player's audio
        // settings), the language button opens the selector whose French button makes French the language (the settings
        // menu shows it), and the additional settings turn the premium spend confirmation off (offline, with no club, the
        // club competition opt-out is not shown).
        [Fact]
        public void J36_Settings_SoundMusicLanguageAndPremiumConfirmation()
        {
            Output output = Play(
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
        }

        // J41: the debug menu in the world opens the console with the tabs of Data/DebugConsole; its items run their
        // commands (goods for the inventory, the sound off, French as the language), a bool item on the Camera tab is
        // kept in DebugConsole/ConsoleProperties.json, the Currency tab shows the balances, and the close button brings
        // the world's UI back.
        [Fact]
        public void J41_DebugConsole_RunsCommandsOfSeveralAreasAndKeepsProperties()
        {
            Output output = Play(
                "click DebugMenu", "tree DebugConsole(Clone)/Tabs",
                "click Item-Add one of each good", "click Item-Toggle sound", "click Item-Language French",
                "click Tab-Camera", "click Item-Orthographic camera",
                "click Tab-Currency", "tree DebugConsole(Clone)/Items",
                "click DebugConsole(Clone)/CloseButton", "wait 1",
                "state inventory.goods-cookie.count", "state audiosettings.soundon",
                "click SettingsRegion", "wait 1", "tree SettingsUI(Clone)/LanguageButton");

            string tabs = output.After("tree DebugConsole(Clone)/Tabs");
            foreach (string tab in new[] { "Game", "Debug", "Camera", "Currency" })
            {
                Assert.Contains("Tab-" + tab + " [", tabs);
            }
            Assert.Equal(1L, output.State<long>("inventory.goods-cookie.count"));
            Assert.False(output.State<bool>("audiosettings.soundon"));
            Assert.Contains("Label [TextMeshPro] \"French\"", output.After("tree SettingsUI(Clone)/LanguageButton"));
            Assert.Contains("Placeholder [Text] \"500\"", output.After("tree DebugConsole(Clone)/Items"));
            Dictionary<string, object> properties = JSON.Parse<Dictionary<string, object>>(
                File.ReadAllText(Path.Combine(data, "DebugConsole", "ConsoleProperties.json")));
            Assert.True(Data.Opt<bool>(properties, "cameraUseOrtho", false));
            Assert.False(Data.Opt<bool>(properties, "cameraUseOverrides", true));
        }

        // J42: the debug console's Debug tab turns the profiler display on and switches to the free debug camera (the world
        // camera off, the debug camera's UI shown with its field of view); its exit button brings the world camera back.
        // The crash methods throw in the crasher's next frame (the engine logs the exception and the game goes on), and
        // DALVEROConsole's button shows the console commands logged to it, and hides them again.
        [Fact]
        public void J42_DebugCameraProfilerCrashesAndLogConsole()
        {
            Output output = Play(true,
                "click DebugMenu", "click Tab-Debug", "click Item-Profiler", "click Item-Debug camera", "wait 1",
                "tree DebugCamera", "tree WorldCamera", "tree UI Root/DebugMenu/DebugCameraUI",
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
            Assert.StartsWith("Camera [Camera", output.After("tree WorldCamera/Camera"));
            Assert.DoesNotContain("(inactive)", output.After("tree WorldCamera/Camera"));
            Assert.DoesNotContain("DebugCameraUI", output.After("tree UI Root/DebugMenu"));
            Assert.Contains("SettingsRegion [", output.After("tree UI Root/WorldUI(Clone)/HUD/SettingsRegion"));
            Assert.Contains("System.NullReferenceException", output.Text);
            Assert.Contains("System.IndexOutOfRangeException", output.Text);
            Assert.Equal(1L, output.State<long>("account.level"));
            string log = output.After("tree UI Root/DebugMenu/DALVEROConsole");
            Assert.Contains("[Text] \"Running test-crash-logging NullPointer\"", log);
            Assert.Contains("[Text] \"Running use-debug-camera\"", log);
            Assert.DoesNotContain("Content", output.After("tree DALVEROConsole"));
        }

        // Starts the player program on a new data folder, waits a second in the world, runs the commands and quits.
        private Output Play(params string[] commands)
        {
            return Play(false, commands);
        }

        // As Play; with crashes, the game's exceptions (logged by the engine, the frames going on) are allowed.
        private Output Play(bool crashes, params string[] commands)
        {
            string commandFile = Path.Combine(Path.GetTempPath(), "kitty-jobs-commands-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(commandFile, new[] { "wait 1" }.Concat(commands).Concat(new[] { "quit" }));
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
                start.ArgumentList.Add("--resources");
                start.ArgumentList.Add(resources);
                start.ArgumentList.Add("--data");
                start.ArgumentList.Add(data);
                start.ArgumentList.Add(commandFile);
                using (Process process = Process.Start(start))
                {
                    Task<string> error = process.StandardError.ReadToEndAsync();
                    string text = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(300000), "the player did not end");
                    Output output = new Output(text + error.Result);
                    Assert.Contains("World loaded", output.Text);
                    if (!crashes)
                    {
                        Assert.DoesNotContain("[Exception]", output.Text);
                    }
                    foreach (string command in commands)
                    {
                        Assert.False(output.After(command).StartsWith("error", StringComparison.Ordinal), command + ": " + output.After(command));
                    }
                    return output;
                }
            }
            finally
            {
                File.Delete(commandFile);
            }
        }

        // What the player printed: each command is echoed as "> command", then its output and the game's log lines.
        private sealed class Output
        {
            private readonly string[] lines;

            public Output(string text)
            {
                Text = text;
                lines = text.Replace("\r", "").Split('\n');
            }

            public string Text { get; private set; }

            // The output of the first run of the command: the lines after its echo up to the next echo, without log lines.
            public string After(string command)
            {
                int index = Array.IndexOf(lines, "> " + command);
                Assert.True(index >= 0, "no output for " + command + "\n" + Text);
                return string.Join("\n", lines.Skip(index + 1)
                    .TakeWhile(line => !line.StartsWith("> ", StringComparison.Ordinal))
                    .Where(line => !line.StartsWith("[", StringComparison.Ordinal) && !line.StartsWith("   at ", StringComparison.Ordinal)));
            }

            // The value that "state PATH" printed (its last run, or its first), read as T.
            public T State<T>(string path, bool first = false)
            {
                int index = first ? Array.IndexOf(lines, "> state " + path) : Array.LastIndexOf(lines, "> state " + path);
                Assert.True(index >= 0, "no output for state " + path + "\n" + Text);
                string json = string.Join("\n", lines.Skip(index + 1).TakeWhile(line => !line.StartsWith("> ", StringComparison.Ordinal)));
                return JSON.Parse<T>(json);
            }
        }

        private static string FindRepository()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Kitty.slnx")))
                    {
                        return dir.FullName;
                    }
                }
            }
            throw new InvalidOperationException("No Kitty.slnx above " + AppContext.BaseDirectory);
        }
    }
}
