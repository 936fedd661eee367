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
            string store = args.Length > 1 ? args[1] : "server-data";
            // FLATARMY_SMTP (smtp://127.0.0.1:port) also starts the mail sink there; mails are kept in <accounts folder>/mail.
            string smtp = Environment.GetEnvironmentVariable("FLATARMY_SMTP");
            if (!string.IsNullOrEmpty(smtp))
                Console.WriteLine("MailSink ready on " + MailSink.Start(new Uri(smtp).Port, System.IO.Path.Combine(store, "mail")).Url);
            // FLATARMY_PHOTON (127.0.0.1:port) also starts the Photon cloud and chat server stand-in there, for every game on the machine.
            string photon = Environment.GetEnvironmentVariable("FLATARMY_PHOTON");
            if (!string.IsNullOrEmpty(photon))
                Console.WriteLine("PhotonCloud ready on " + ExitGames.Client.Photon.LoadBalancing.PhotonCloud.Start(int.Parse(photon.Split(':')[1])).Address);
            using (var server = Server.Start(prefix, store, args.Length > 2 ? args[2] : null))
            {
                Console.WriteLine("GameServer ready on " + server.Prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
