// Stand-in for the Unity player: the program that starts the game, runs its frames and takes a person's commands.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    public static class Program
    {
        private const string Options =
@"Usage: Player [options] [COMMAND-FILE]
Boots the game (its log goes to the console), runs frames until it reaches its world, then reads commands from
COMMAND-FILE or else from standard input.
Options:
  --resources DIR     the Resources folder (default: src/Resources of the repository that holds this program,
                      found by walking up to the folder with Kitty.slnx)
  --data DIR          Application.persistentDataPath: player prefs and saved state (default: save/ in the
                      repository, else a per-user folder); kept between runs, delete it to start afresh
  --boot-time SECONDS game time allowed for reaching the world (default 120)
  --server URL        play online against the game server at URL (stubs/GameServer, e.g. http://127.0.0.1:8642/):
                      sets server-url to URL/gs/ and dlc-cdn-root to URL over Data/Environment
  --quiet-log         print only the game's warnings and errors, not its other log lines
  --help              this text
Exit code: 0 after quit or the end of the input, 1 if the world was not reached, 2 for bad arguments.
";

        public static int Main(string[] args)
        {
            string resources = null;
            string data = null;
            string commandFile = null;
            float bootTime = 120f;
            bool quietLog = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "--help" || arg == "-h")
                {
                    Console.Out.Write(Options);
                    Console.Out.WriteLine();
                    Console.Out.WriteLine(Session.Usage);
                    return 0;
                }
                if (arg == "--quiet-log")
                {
                    quietLog = true;
                }
                else if (arg == "--server" && i + 1 < args.Length)
                {
                    string url = args[++i];
                    BootScene.ServerUrl = url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/";
                }
                else if ((arg == "--resources" || arg == "--data" || arg == "--boot-time") && i + 1 < args.Length)
                {
                    string value = args[++i];
                    if (arg == "--resources")
                    {
                        resources = value;
                    }
                    else if (arg == "--data")
                    {
                        data = value;
                    }
                    else if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out bootTime) || bootTime <= 0f)
                    {
                        return BadArguments("--boot-time needs a positive number of seconds");
                    }
                }
                else if (arg.StartsWith("-", StringComparison.Ordinal) || commandFile != null)
                {
                    return BadArguments("unexpected argument " + arg);
                }
                else
                {
                    commandFile = arg;
                }
            }

            string repository = FindRepository(AppContext.BaseDirectory) ?? FindRepository(Directory.GetCurrentDirectory());
            if (resources == null)
            {
                if (repository == null)
                {
                    return BadArguments("no repository (Kitty.slnx) above " + AppContext.BaseDirectory + "; give --resources DIR");
                }
                resources = Path.Combine(repository, "src", "Resources");
            }
            if (!Directory.Exists(resources))
            {
                return BadArguments("no Resources folder " + resources);
            }
            // Unlike Unity, whose persistentDataPath is a per-user folder set by the platform,
            // this defaults to save/ in the repository, so runs from one checkout share their
            // saved state.
            if (data == null)
            {
                data = repository != null
                    ? Path.Combine(repository, "save")
                    : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Kitty");
            }
            if (commandFile != null && !File.Exists(commandFile))
            {
                return BadArguments("no command file " + commandFile);
            }

            if (quietLog)
            {
                Host.EchoLogToConsole = false;
                Host.LogWritten += (type, text) =>
                {
                    if (type != LogType.Log)
                    {
                        Console.Out.WriteLine("[" + type + "] " + text);
                    }
                };
            }

            using (Session session = new Session())
            {
                session.Echo = Console.Out;
                session.BootTimeLimit = bootTime;
                bool worldReached = session.Boot(resources, data);

                bool interactive = commandFile == null && !Console.IsInputRedirected;
                TextReader input = commandFile != null ? new StreamReader(commandFile) : Console.In;
                using (input)
                {
                    while (!session.Ended)
                    {
                        if (interactive)
                        {
                            Console.Out.Write("> ");
                            Console.Out.Flush();
                        }
                        string line = input.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        line = line.Trim();
                        if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                        {
                            continue;
                        }
                        if (!interactive)
                        {
                            Console.Out.WriteLine("> " + line);
                        }
                        session.Run(line);
                    }
                }
                Console.Out.Flush();
                return worldReached ? 0 : 1;
            }
        }

        // The folder at or above start that holds Kitty.slnx, or null.
        private static string FindRepository(string start)
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Kitty.slnx")))
                {
                    return dir.FullName;
                }
            }
            return null;
        }

        private static int BadArguments(string message)
        {
            Console.Error.WriteLine("Player: " + message);
            Console.Error.WriteLine("Player --help lists the options.");
            return 2;
        }
    }
}
