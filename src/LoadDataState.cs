/*
 * Drives the startup load. On entry it resets three completion flags, shows scene 1 and starts
 * three web requests: server settings, stuff data and locales. Each reply goes through CachedData,
 * which stores a fresh reply encrypted on disk or, when the reply is null, falls back to the last
 * stored copy. That lets a device that has loaded once start without a connection. Handlers set
 * their flag on success, and the WaitLoadingProgress timer polls the flags, moving to LoginState
 * once all three are set or to LoadFailedState when settings report a server version above 1.
 */
namespace DalriVex.FlatArmy
{
    using FSM;
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    internal class LoadDataState : State
    {
        /// <summary>
        /// localeLoaded, settingsLoaded and stuffLoaded are set only by the load handlers and read
        /// by WaitLoadingProgress; Enter clears them so re-entering this state reloads everything.
        /// </summary>
        protected bool localeLoaded;
        /// <summary>
        /// Shared by every caller of UpdateServerSettings for its ten-second throttle; as a static
        /// DateTime it starts at DateTime.MinValue, so the first unforced call always goes through.
        /// </summary>
        protected static DateTime lastSettingsUpdate;
        protected bool settingsLoaded;
        protected bool stuffLoaded;
        private static readonly string PasswordHash = "PLACEHOLDER_PASSWORD";
        private static readonly string SaltKey = "PLACEHOLDER_SALT";
        /// <summary>
        /// Its UTF-8 bytes are the cipher IV in both Encrypt and Decrypt, so it must hold the same
        /// value when a cache file is read as when it was written.
        /// </summary>
        public static string VIKey = string.Empty;

        /// <summary>
        /// Write-through cache keyed by file name. A non-null node is encrypted, saved to
        /// persistentDataPath/key.xml and returned unchanged. A null node means the request gave
        /// nothing, so the stored file is decrypted and its root element named "result" is
        /// returned; a root with any other name yields null. Any file or crypto error is only
        /// logged and the input is returned, so the write path still hands back the live node and
        /// the read path returns null.
        /// </summary>
        private static XmlNode CachedData(string key, XmlNode node)
        {
            XmlNode result = node;
            try
            {
                string path = string.Format("{0}/{1}.xml", Application.persistentDataPath, key);
                if (node != null)
                {
                    string contents = Encrypt(node.OuterXml);
                    File.WriteAllText(path, contents);
                    Debug.Log("Cache saved to: " + path);
                }
                else if (File.Exists(path))
                {
                    string encryptedText = File.ReadAllText(path);
                    string xml = Decrypt(encryptedText);
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(xml);
                    result = document["result"];
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                Debug.LogWarning(exception.Message);
            }
            catch (IOException exception)
            {
                Debug.LogWarning(exception.Message);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
            return result;
        }

        public override string Enter(string prevState, params object[] args)
        {
            Debug.Log("--------- LoadDataState ---------");
            // Cleared before StartWebSync so flags from an earlier pass cannot let
            // WaitLoadingProgress advance before the new replies arrive.
            this.stuffLoaded = false;
            this.localeLoaded = false;
            this.settingsLoaded = false;
            base.Data = Main.Instance.Data;
            SceneManager.LoadScene(1);
            // Arguments are placed as version, server, build type; a debug build against the test
            // server reads "v<Bundle.version> STAGE DEBUG", a release build against the live
            // server ends in "PUBLIC RELEASE".
            base.Data.Set("version", string.Format("v{1} {2} {0}", Debug.isDebugBuild ? "DEBUG" : "RELEASE", Bundle.version, Options.IsServerTest ? "STAGE" : "PUBLIC"));
            this.StartWebSync();
            return string.Empty;
        }

        /// <summary>
        /// Derives a 32-byte key from the password and salt with Rfc2898DeriveBytes, encrypts with
        /// Rijndael in CBC mode using zero padding, and returns Base64. With the default 16-byte
        /// block, a 20-byte input is padded with 12 zero bytes to 32 bytes of ciphertext; Decrypt
        /// strips those zeros again.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(plainText);
            byte[] keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.UTF8.GetBytes(SaltKey)).GetBytes(0x20);
            var rijndael = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            ICryptoTransform transform = rijndael.CreateEncryptor(keyBytes, Encoding.UTF8.GetBytes(VIKey));
            using (MemoryStream stream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // FlushFinalBlock writes the padded last block; ToArray is taken after it so
                    // the output holds every block.
                    cryptoStream.FlushFinalBlock();
                    bytes = stream.ToArray();
                    cryptoStream.Close();
                }
                stream.Close();
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Uses the same derived key and IV as Encrypt but removes no padding, so the zero bytes
        /// Encrypt added come back as trailing NUL characters and are trimmed from the returned
        /// string.
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
            byte[] keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.UTF8.GetBytes(SaltKey)).GetBytes(0x20);
            var rijndael = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.None };
            ICryptoTransform transform = rijndael.CreateDecryptor(keyBytes, Encoding.UTF8.GetBytes(VIKey));
            MemoryStream stream = new MemoryStream(encryptedBytes);
            CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Read);
            // Plaintext is never longer than the ciphertext, so a buffer of the ciphertext length
            // fits it; count is how many bytes were read and bounds the decoded text.
            byte[] plainBytes = new byte[encryptedBytes.Length];
            int count = cryptoStream.Read(plainBytes, 0, plainBytes.Length);
            stream.Close();
            cryptoStream.Close();
            return Encoding.UTF8.GetString(plainBytes, 0, count).TrimEnd("\0".ToCharArray());
        }

        /// <summary>
        /// Only notifies the player; no flag is set, so WaitLoadingProgress keeps waiting instead
        /// of moving on with partial data.
        /// </summary>
        private void OnLoadMainDataError()
        {
            Main.SendNotifyMessage(L._("connection_problem"));
        }

        /// <summary>
        /// Loads strings for the current Options.Language from the fresh or cached node. Scene 1 is
        /// loaded again only after L.Load succeeds; a missing node or a load error leaves
        /// localeLoaded false and notifies the player.
        /// </summary>
        private void OnLocalesCallback(XmlNode node)
        {
            XmlNode loadedNode = CachedData("locales", node);
            if (loadedNode != null)
            {
                try
                {
                    L.Load(Options.Language.ToString(), loadedNode);
                    this.localeLoaded = true;
                    SceneManager.LoadScene(1);
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(exception);
                    this.OnLoadMainDataError();
                }
            }
            else
            {
                this.OnLoadMainDataError();
            }
        }

        /// <summary>
        /// Static so every UpdateServerSettings caller shares it. The callback, when given, gets
        /// true only after ServerSettings.Load succeeds, and false when there is neither a reply
        /// nor a cache or when loading throws.
        /// </summary>
        private static void OnServerSettingsLoaded(XmlNode node, Action<bool> callback)
        {
            XmlNode loadedNode = CachedData("settings", node);
            if (loadedNode != null)
            {
                try
                {
                    ServerSettings.Load(loadedNode);
                    if (callback != null)
                    {
                        callback(true);
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(exception);
                    if (callback != null)
                    {
                        callback(false);
                    }
                }
            }
            else if (callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        /// stuffLoaded is set only when StuffManager.Init succeeds; the early returns keep the
        /// failure notice at the end from firing after a success or a second time after a caught
        /// error.
        /// </summary>
        private void OnStuffCallback(XmlNode node)
        {
            XmlNode loadedNode = CachedData("stuff", node);
            if (loadedNode != null)
            {
                try
                {
                    StuffManager.Init(loadedNode);
                    this.stuffLoaded = true;
                    return;
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(exception);
                    this.OnLoadMainDataError();
                    return;
                }
            }
            this.OnLoadMainDataError();
        }

        /// <summary>
        /// Allows one unforced refresh per ten seconds: a call 4 seconds after the last returns
        /// with no request and no callback, one after 12 seconds proceeds. The timestamp is taken
        /// when the request starts, so calls made while a request is in flight are held back too.
        /// </summary>
        public static void UpdateServerSettings(bool force, Action<bool> callback = null)
        {
            if (!force && ((DateTime.UtcNow - lastSettingsUpdate).TotalSeconds < 10.0))
            {
                return;
            }
            lastSettingsUpdate = DateTime.UtcNow;
            WebClient.GetServerSettings(delegate (XmlNode node)
            {
                OnServerSettingsLoaded(node, callback);
            });
        }

        /// <summary>
        /// Polled on a 0.5-second timer. The version check comes first, so a server version above 1
        /// sends the player to LoadFailedState even when all three flags are already set.
        /// </summary>
        [TimersManager.Timer(0.5f, false)]
        private void WaitLoadingProgress()
        {
            if (settingsLoaded && ServerSettings.serverVersion > 1)
            {
                Parent.ChangeState("LoadFailedState");
            }
            else if (stuffLoaded && localeLoaded && settingsLoaded)
            {                
                Debug.Log("[LoadDataState] all data loaded. ChangeState to LoginState");
                Parent.ChangeState("LoginState");
            }
        }

        /// <summary>
        /// Starts all three requests at once without waiting, so replies may come in any order;
        /// completion is tracked by the flags. The settings request is forced to bypass the
        /// throttle.
        /// </summary>
        private void StartWebSync()
        {
            UpdateServerSettings(true, delegate (bool success)
            {
                if (success)
                {
                    settingsLoaded = true;
                }
                else
                {
                    OnLoadMainDataError();
                }
            });
            WebClient.RequestStuff(OnStuffCallback);
            WebClient.GetLocalizations(OnLocalesCallback);
        }
    }
}
