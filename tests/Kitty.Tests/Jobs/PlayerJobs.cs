using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // The base of the job tests, which play each job as a person plays it: the player program (stubs/Player, built next
    // to the tests) starts the game from the project's Resources (or the test's copy) on a new data folder (a new player),
    // takes the commands one line at a time and quits; the results are read from what it printed.
    public abstract class PlayerJobs : IDisposable
    {
        /// <summary>
        /// Every folder NewFolder hands out, whether or not it was created; Dispose deletes only
        /// those that exist.
        /// </summary>
        private readonly List<string> folders = new List<string>();

        protected string resources;
        protected readonly string data;

        protected PlayerJobs()
        {
            // Starts as the repository's own Resources; Change swaps it for a copy, so the
            // repository's files are never written.
            resources = Path.Combine(FindRepository(), "src", "Resources");
            data = NewFolder();
        }

        public virtual void Dispose()
        {
            foreach (string folder in folders.Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }
        }

        // A new folder in the system's temporary folder, removed with the test.
        protected string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "kitty-jobs-" + Guid.NewGuid().ToString("N"));
            folders.Add(folder);
            return folder;
        }

        // Changes a data file (state0.json, the new player's state; config0.json) of the test's copy of the Resources,
        // made at the first change.
        protected void Change(string file, Action<IDictionary<string, object>> change)
        {
            string source = Path.Combine(FindRepository(), "src", "Resources");
            // Only the first change copies; later changes edit the same copy. Both paths are built
            // the same way, so an ordinal string comparison is enough.
            if (resources == source)
            {
                resources = NewFolder();
                // Relative paths are kept so the player finds the same layout under the copy. The
                // target folder is new, so File.Copy never meets an existing file.
                foreach (string original in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(resources, Path.GetRelativePath(source, original));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(original, target);
                }
            }
            string path = Path.Combine(resources, "Data", file);
            // The file must hold a JSON object at the top level; any other shape fails this cast.
            IDictionary<string, object> map = (IDictionary<string, object>)JSON.Parse(File.ReadAllText(path));
            change(map);
            File.WriteAllText(path, JSON.Stringify(map));
        }

        // The player's first command, once the world is loaded: a wait while the world's opening plays.
        protected virtual string FirstWait { get { return "wait 1"; } }

        // Whether a command may end in an error (a click on a popup that shows only sometimes).
        protected virtual bool CommandsMayFail { get { return false; } }

        // Whether the game's exceptions are allowed (logged by the engine, the frames going on), as when a test crashes it.
        protected bool GameMayThrow { get; set; }

        protected PlayerOutput Play(params string[] commands)
        {
            return Play(new string[0], commands);
        }

        // Starts the player with the options (its --data is the test's folder unless they name another; --server ...),
        // gives it its first wait in the world, then the commands ("sleep N": the test waits N seconds once the player
        // has done the lines before), and "quit". The world must load; the game must not throw and no command may end in
        // an error, unless the test allows it.
        protected PlayerOutput Play(string[] options, params string[] commands)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // Only an exact "--data" element counts. When the test gives one, the test's own
            // folder is not passed at all.
            IEnumerable<string> dataOption = options.Contains("--data") ? new string[0] : new[] { "--data", data };
            foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--resources", resources }.Concat(dataOption).Concat(options))
            {
                start.ArgumentList.Add(argument);
            }

            List<string> lines = new List<string>();
            using (Process process = Process.Start(start))
            {
                // Both handlers run on other threads and share one list, hence the lock. A null
                // Data only marks the end of a stream.
                process.OutputDataReceived += (sender, e) => { if (e.Data != null) { lock (lines) { lines.Add(e.Data); } } };
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) { lock (lines) { lines.Add(e.Data); } } };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                int waits = 0;
                foreach (string command in new[] { FirstWait }.Concat(commands).Concat(new[] { "quit" }))
                {
                    // A sleep is never sent to the player. It first waits for every "wait" sent so
                    // far to print its "waited" line, so the sleep counts from there. Progress is
                    // measured by those lines alone.
                    if (command.StartsWith("sleep ", StringComparison.Ordinal))
                    {
                        WaitFor(lines, process, waits);
                        // The six characters of "sleep " are dropped, and the number is read in
                        // the invariant culture: "sleep 1.5" is 1500 ms on any machine.
                        Thread.Sleep((int)(double.Parse(command.Substring(6), CultureInfo.InvariantCulture) * 1000));
                        continue;
                    }
                    if (command.StartsWith("wait ", StringComparison.Ordinal))
                    {
                        // The first wait counts too, matching the "waited" lines that WaitFor
                        // counts from the start of the output.
                        waits++;
                    }
                    process.StandardInput.WriteLine(command);
                    process.StandardInput.Flush();
                }
                // Five minutes. The call without a timeout then also waits for the asynchronous
                // reads of both streams to finish, so no last lines are lost.
                Assert.True(process.WaitForExit(300000), "the player did not end");
                process.WaitForExit();
            }

            PlayerOutput output;
            lock (lines)
            {
                output = new PlayerOutput(lines.ToArray());
            }
            Assert.Contains("World loaded", output.Text);
            if (!GameMayThrow)
            {
                Assert.DoesNotContain("[Exception]", output.Text);
            }
            // Sleeps are left out because they are never echoed, and After would fail on them.
            // Only the first run of a repeated command is checked.
            foreach (string command in commands.Where(c => !CommandsMayFail && !c.StartsWith("sleep ", StringComparison.Ordinal)))
            {
                Assert.False(output.After(command).StartsWith("error", StringComparison.Ordinal), command + ": " + output.After(command));
            }
            return output;
        }

        protected static int FreePort()
        {
            // Port 0 lets the system choose. The listener is stopped before returning, so the
            // caller can bind the port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Waits until the player has done that many "wait" commands (it prints "waited" after each).
        private static void WaitFor(List<string> lines, Process process, int waits)
        {
            // On a timeout, or once the player exits, this returns without failing; the checks
            // after the run decide.
            DateTime limit = DateTime.UtcNow.AddMinutes(3);
            while (DateTime.UtcNow < limit && !process.HasExited)
            {
                lock (lines)
                {
                    if (lines.Count(line => line.StartsWith("waited ", StringComparison.Ordinal)) >= waits)
                    {
                        return;
                    }
                }
                Thread.Sleep(50);
            }
        }

        private static string FindRepository()
        {
            // The test's bin folder is tried first, then the working directory, each walked up to
            // the root.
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

    // What the player printed: each command is echoed as "> command", then its output and the game's log lines
    // ("[Log] ...", "[Warning] ...", "[Exception] ..." and stack lines), which a command's output leaves out.
    public sealed class PlayerOutput
    {
        /// <summary>
        /// Level tags, stack frames ("   at ..."), and lines starting with "---", as in exception
        /// traces.
        /// </summary>
        private static readonly Regex LogLine = new Regex(@"^\[(Log|Warning|Error|Exception|Assert)\]|^   at |^---");
        private readonly string[] lines;

        public PlayerOutput(string[] lines)
        {
            this.lines = lines;
            // Text keeps the log lines, which the checks for "World loaded" and "[Exception]"
            // need.
            Text = string.Join("\n", lines);
        }

        public string Text { get; private set; }

        // The outputs of every run of the command, in order.
        public List<string> All(string command)
        {
            // A run is the lines after an exact echo, up to the next echo. For example, "> state
            // x", "[Log] a", "5", "> quit" gives ["5"]. A run that printed nothing gives "".
            return Enumerable.Range(0, lines.Length).Where(i => lines[i] == "> " + command)
                .Select(i => string.Join("\n", lines.Skip(i + 1)
                    .TakeWhile(line => !line.StartsWith("> ", StringComparison.Ordinal))
                    .Where(line => !LogLine.IsMatch(line))))
                .ToList();
        }

        // The output of a run of the command (its first, or its last).
        public string After(string command, bool last = false)
        {
            List<string> all = All(command);
            Assert.True(all.Count > 0, "no output for " + command + "\n" + Text);
            return last ? all[all.Count - 1] : all[0];
        }

        // The value that "state PATH" printed (its last run, or its first), read as T.
        public T State<T>(string path, bool first = false)
        {
            // State reads the last run by default, whereas After reads the first.
            return JSON.Parse<T>(After("state " + path, !first));
        }

        // The values that every run of "state PATH" printed, in order.
        public List<T> States<T>(string path)
        {
            return All("state " + path).Select(json => JSON.Parse<T>(json)).ToList();
        }
    }

    // The player program on its input, for jobs that read each command's output before giving the next: its output
    // (without the game's log lines) is read as it comes.
    public sealed class PlayerProcess : IDisposable
    {
        /// <summary>
        /// No object has this name, so "tree end-of-command" always prints an error naming it. That
        /// line marks the end of the command sent before it.
        /// </summary>
        private const string End = "end-of-command";

        // A line of the game's log ("[Warning] ..."), not of a command's output (a JSON array starts with "[" too).
        private static readonly Regex LogLine = new Regex(@"^\[[A-Za-z]+\] ");

        private readonly Process process;
        private readonly StringBuilder all = new StringBuilder();

        public PlayerProcess(string resources, string data)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            start.ArgumentList.Add("--resources");
            start.ArgumentList.Add(resources);
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(data);
            process = Process.Start(start);
            // Only standard error is read asynchronously; standard output is read line by line in
            // Run, which appends it here too.
            process.ErrorDataReceived += (sender, e) => { lock (all) { all.AppendLine(e.Data); } };
            process.BeginErrorReadLine();
            Run("wait 1");
            Assert.Contains("World loaded", Log());
        }

        // Runs the command; its output follows its echo up to the marker command's error line. Unless it may fail
        // (a tap of what may be off the screen), it must not end in an error.
        public string Run(string command, bool mayFail = false)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.WriteLine("tree " + End);
            process.StandardInput.Flush();
            List<string> lines = new List<string>();
            bool echoed = false;
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                lock (all)
                {
                    all.AppendLine(line);
                }
                // The marker's line is left out of the output. The loop also ends if standard
                // output closes.
                if (line.Contains("no object \"" + End + "\""))
                {
                    break;
                }
                // Lines before the echo are left over from earlier commands and are skipped.
                if (line == "> " + command)
                {
                    echoed = true;
                }
                else if (echoed && !line.StartsWith("> ", StringComparison.Ordinal) && !LogLine.IsMatch(line)
                    && !line.StartsWith("   at ", StringComparison.Ordinal))
                {
                    lines.Add(line);
                }
            }
            string output = string.Join("\n", lines).Trim();
            // Commands starting with "tree" are never checked for an error.
            if (!mayFail && !command.StartsWith("tree", StringComparison.Ordinal))
            {
                Assert.False(output.StartsWith("error", StringComparison.Ordinal), command + ": " + output);
            }
            return output;
        }

        // The value at that path of the player's state, as "state PATH" prints it.
        public T State<T>(string path)
        {
            string json = Run("state " + path);
            // "null" means the path is not in the state; without this check it would parse to a
            // default value instead of failing.
            Assert.True(json != "null", "no " + path + " in the player's state");
            return JSON.Parse<T>(json);
        }

        public void AssertNoExceptions()
        {
            Assert.DoesNotContain("[Exception]", Log());
        }

        private string Log()
        {
            lock (all)
            {
                return all.ToString();
            }
        }

        public void Dispose()
        {
            try
            {
                process.StandardInput.WriteLine("quit");
                // Closing the input gives the player end of input if "quit" was not read. After 60
                // s it is killed.
                process.StandardInput.Close();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                }
            }
            finally
            {
                process.Dispose();
            }
        }
    }
}
