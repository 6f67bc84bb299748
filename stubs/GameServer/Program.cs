// Stands in for the game's server when run on its own: dotnet run --project stubs/GameServer [port]
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            StandInServer server = StandInServer.Start(port);
            Console.WriteLine("Game server stand-in: " + server.BaseUrl + "  chat: " + server.ChatUrl);
            Console.WriteLine("Press Ctrl+C to stop.");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
        }
    }
}
