using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DalriVex.FlatArmy;
using FlatArmy.GameServer;
using UnityEngine;

namespace FlatArmy.Tests
{
    // Starts the game as the host does: the game server stand-in on a free loopback port, a data folder,
    // the Main object, frames; and clicks buttons the way ButtonControl does (Main.Send).
    public sealed class Game : IDisposable
    {
        public Server Server { get; private set; }
        public MailSink Mail { get; private set; }
        public ExitGames.Client.Photon.LoadBalancing.PhotonCloud Cloud { get; private set; }
        public string Folder { get; private set; }

        public Game(string folder = null, bool start = true, string serverData = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "flatarmy-test-" + Guid.NewGuid().ToString("N"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string prefix = "http://127.0.0.1:" + port + "/";
            Server = Server.Start(prefix, Path.Combine(Folder, "server"), serverData);
            Environment.SetEnvironmentVariable("FLATARMY_SERVER", prefix);
            Mail = MailSink.Start(0, Path.Combine(Folder, "server", "mail"));
            Environment.SetEnvironmentVariable("FLATARMY_SMTP", Mail.Url);
            Cloud = ExitGames.Client.Photon.LoadBalancing.PhotonCloud.Start(0);
            Environment.SetEnvironmentVariable("FLATARMY_PHOTON", Cloud.Address);
            Environment.SetEnvironmentVariable("FLATARMY_PLAYGAMES_CLOUD", Path.Combine(Folder, "playgames"));
            if (start)
                Start();
        }

        // A fresh game process on the same data folder and server (another device: another client folder).
        public void Start(string device = "client")
        {
            Reset();
            Application.persistentDataPath = Path.Combine(Folder, device);
            FlatArmy.Host.Program.Start();
        }

        // Registers a player as RegisterWindow does: credentials saved, the save uploaded.
        public static Game Register(string nick, int gold = -1)
        {
            var game = new Game();
            Xunit.Assert.True(Pump(() => StuffManager.Instance != null && StuffManager.Instance.IsReady));
            int status = -2;
            System.Xml.XmlNode answer = null;
            DalriVex.FlatArmy.WebClient.Register(nick, (s, node) => { status = s; answer = node; });
            Xunit.Assert.True(Pump(() => status != -2));
            Options.Credentials = new CredentialsInfo(answer["id"].InnerText, answer["password"].InnerText);
            Options.Credentials.Save();
            CharacterData.MakeTutorialData();
            CharacterData.Instance.SetRegistrationsData(nick, answer["id"].InnerText);
            if (gold >= 0)
                SetCurrency(CurrencyEnum.Gold, gold);
            CharacterData.Manager.NeedSave(true);
            Frames(200);
            return game;
        }

        // A registered player starting again: LoginState loads the save into the hangar.
        public static Game Registered(string nick)
        {
            var game = Register(nick);
            game.Start();
            Xunit.Assert.True(WaitState("HangarState"));
            Frames(5); // the hangar scene loads: the panels a test makes belong to it
            // A slow login lets the promo's offers get ready before the hangar opens: its banner then covers the hangar
            // until a tap on its close corner, as a player's once it has faded in.
            if (DalriVex.Center.SGPromo.IsShowingBanner)
            {
                Frames(15);
                FlatArmy.Host.Program.Line("touch 1140 650", new[] { "touch", "1140", "650" });
                Xunit.Assert.True(Pump(() => !DalriVex.Center.SGPromo.IsShowingBanner));
            }
            return game;
        }

        // Main without the server: the stuff data from the server stand-in's data file and a fresh profile.
        public static CharacterData NewCharacter(CombatModeEnum mode)
        {
            if (Main.Instance == null)
                new GameObject("Main").AddComponent<Main>();
            var doc = new System.Xml.XmlDocument();
            doc.Load(Path.Combine(AppContext.BaseDirectory, "Data", "stuff.xml"));
            StuffManager.Init(doc.DocumentElement);
            CharacterData.MakeTutorialData();
            CharacterData.Instance.TutorialNeedRegistration = false;
            Main.Instance.Data.Set("selected_online_status", mode);
            return CharacterData.Instance;
        }

        public static void SetCurrency(CurrencyEnum type, int value)
        {
            CharacterData.Instance.ChangeCurrency(type, value - CharacterData.Instance.GetCurrency(type));
        }

        public static string State
        {
            get { return Main.Instance.StateMachine.StateName; }
        }

        public static bool Pump(Func<bool> done, float seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                EngineLoop.RunFrame(0.02f);
                Thread.Sleep(1);
            }
            return done();
        }

        public static bool WaitState(string state, float seconds = 20)
        {
            return Pump(() => State == state, seconds);
        }

        public static void Frames(int count, float delta = 0.02f)
        {
            for (int i = 0; i < count; i++)
                EngineLoop.RunFrame(delta);
        }

        public static void Click(string name, params object[] args)
        {
            Main.Send(name, null, args);
        }

        static void Reset()
        {
            EngineLoop.Reset();
            typeof(Main).GetProperty("Instance").SetValue(null, null);
            CharacterData.Instance = null;
            typeof(StuffManager).GetProperty("Instance").SetValue(null, null);
            // A new process starts without InGameLog's "already created" flag (else the second Main is destroyed).
            typeof(InGameLog).GetField("created", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // Nor does it hold a stick an earlier game's input left pushed (the player would walk and shoot on his own).
            typeof(InGameInputControl).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new InGameInputControl());
            // A fresh process has no handlers left on static events (a HangarState of an earlier game would stay subscribed).
            foreach (var type in typeof(Main).Assembly.GetTypes().Concat(typeof(DalriVex.Center.SGStoreGameServices).Assembly.GetTypes().Where(t => t.Namespace == "DalriVex.Center")))
                foreach (var ev in type.GetEvents(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    type.GetField(ev.Name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
        }

        public void Dispose()
        {
            Reset();
            Server.Dispose();
            Environment.SetEnvironmentVariable("FLATARMY_SERVER", null);
            Mail.Dispose();
            Environment.SetEnvironmentVariable("FLATARMY_SMTP", null);
            Cloud.Dispose();
            Environment.SetEnvironmentVariable("FLATARMY_PHOTON", null);
            // The next test's device is signed in to nothing (Facebook, play games) until its own call.
            Facebook.Unity.FB.User = null;
            Facebook.Unity.FB.LogOut();
            DalriVex.Center.SGStoreGameServices.Account = null;
            Environment.SetEnvironmentVariable("FLATARMY_PLAYGAMES_CLOUD", null);
        }
    }
}
