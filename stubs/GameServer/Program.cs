// Stand-in for the game's server: the program. Usage: GameServer PORT [DATA-FILE]
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || args.Length > 2 || !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("Usage: GameServer PORT [DATA-FILE]");
                Console.Error.WriteLine("Serves the game on http://127.0.0.1:PORT/ (server-url http://127.0.0.1:PORT/gs/, dlc-cdn-root http://127.0.0.1:PORT/);");
                Console.Error.WriteLine("keeps its players, clans and the rest in DATA-FILE (JSON) when given, else in memory. Stops on Ctrl+C.");
                return 2;
            }
            using (Server server = new Server(port, args.Length > 1 ? args[1] : null))
            {
                server.Log = Console.Out.WriteLine;
                server.Start();
                Console.Out.WriteLine("GameServer listening on " + server.Url);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
