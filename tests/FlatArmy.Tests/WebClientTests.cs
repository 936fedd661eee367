/*
 * Drives the WebClient end to end. It waits for Main to finish loading the stuff catalogue, then
 * registers a nickname and stores the returned id and password as credentials. It builds tutorial
 * save data under that name and flags it for saving, then polls the server until the upload can be
 * read back. The loaded copy must carry the nickname, use the id as both support id and linked
 * uid, and need no registration.
 */
using System.Xml;
using DalriVex.FlatArmy;
using WebClient = DalriVex.FlatArmy.WebClient;
using Xunit;

namespace FlatArmy.Tests
{
    public class WebClientTests
    {
        [Fact]
        public void RegisteredNicknameComesBackWithItsSave()
        {
            using (new Game())
            {
                // Main's LoadDataState loads settings, stuff and locales through WebClient.
                Assert.True(Game.Pump(() => StuffManager.Instance != null && StuffManager.Instance.IsReady));

                string nick = "Tester1";
                // -2 marks that no answer has arrived yet; 0 is success.
                int status = -2;
                XmlNode answer = null;
                WebClient.Register(nick, (s, node) => { status = s; answer = node; });
                Assert.True(Game.Pump(() => status != -2));
                Assert.Equal(0, status);
                string id = answer["id"].InnerText;

                // What RegisterWindow does with the new credentials: save them and upload the save.
                Options.Credentials = new CredentialsInfo(id, answer["password"].InnerText);
                CharacterData.MakeTutorialData();
                CharacterData.Instance.SetRegistrationsData(nick, id);
                CharacterData.Manager.NeedSave(true);

                // Asked again until the upload has landed.
                XmlNode saved = null;
                // Allows only one request at a time, and a new one is sent only after the last
                // answered with nothing.
                bool asking = false;
                Assert.True(Game.Pump(() =>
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
        }
    }
}
