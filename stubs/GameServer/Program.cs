// Entry of the game's web server stand-in: GameServer <port or prefix> [accounts folder] [data folder]; prints a ready line and serves until stopped.
using System;
using System.Threading;

namespace FlatArmy.GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "5123";
            if (!prefix.StartsWith("http"))
                prefix = "http://127.0.0.1:" + prefix + "/";
            using (var server = Server.Start(prefix, args.Length > 1 ? args[1] : "server-data", args.Length > 2 ? args[2] : null))
            {
                Console.WriteLine("GameServer ready on " + server.Prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
