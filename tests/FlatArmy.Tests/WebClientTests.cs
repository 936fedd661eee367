using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using DalriVex.FlatArmy;
using WebClient = DalriVex.FlatArmy.WebClient;
using FlatArmy.GameServer;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class WebClientTests
    {
        static bool Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < 20)
            {
                EngineLoop.RunFrame(0.02f);
                Thread.Sleep(5);
            }
            return done();
        }

        [Fact]
        public void RegisteredNicknameComesBackWithItsSave()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string dir = Path.Combine(Path.GetTempPath(), "flatarmy-web-" + Guid.NewGuid().ToString("N"));
            string prefix = "http://127.0.0.1:" + port + "/";
            EngineLoop.Reset();
            Application.persistentDataPath = Path.Combine(dir, "client");
            Environment.SetEnvironmentVariable("FLATARMY_SERVER", prefix);
            using (Server.Start(prefix, Path.Combine(dir, "server")))
            {
                try
                {
                    // Main's LoadDataState loads settings, stuff and locales through WebClient.
                    new GameObject("Main").AddComponent<Main>();
                    Assert.True(Pump(() => StuffManager.Instance != null && StuffManager.Instance.IsReady));

                    string nick = "Tester1";
                    int status = -2;
                    XmlNode answer = null;
                    WebClient.Register(nick, (s, node) => { status = s; answer = node; });
                    Assert.True(Pump(() => status != -2));
                    Assert.Equal(0, status);
                    string id = answer["id"].InnerText;

                    // What RegisterWindow does with the new credentials: save them and upload the save.
                    Options.Credentials = new CredentialsInfo(id, answer["password"].InnerText);
                    CharacterData.MakeTutorialData();
                    CharacterData.Instance.SetRegistrationsData(nick, id);
                    CharacterData.Manager.NeedSave(true);

                    // Asked again until the upload has landed.
                    XmlNode saved = null;
                    bool asking = false;
                    Assert.True(Pump(() =>
                    {
                        if (saved == null && !asking)
                        {
                            asking = true;
                            WebClient.LoadSavedData(Options.Credentials, node => { saved = node; asking = false; });
                        }
                        return saved != null;
                    }));
                    CharacterData loaded = CharacterData.Load(saved["data"].InnerText);
                    loaded.ReadParams(saved);
                    Assert.Equal(nick, loaded.Nickname);
                    Assert.Equal(id, loaded.SupportId);
                    Assert.Equal(id, loaded.LinkedCredentials.Uid);
                    Assert.False(loaded.TutorialNeedRegistration);
                }
                finally
                {
                    EngineLoop.Reset();
                    Environment.SetEnvironmentVariable("FLATARMY_SERVER", null);
                }
            }
        }
    }
}
