/*
 * Each public static method packs name, value pairs and passes them to Request, which runs Send as
 * a coroutine on the one instance Awake stored, so a WebClient must be awake before the first
 * request. Send posts to Server plus the method name, parses the XML answer, refreshes
 * ServerDeltaTime from its time stamp, and calls back with the status and the result node. Node
 * adapts callbacks that want only a node, and methods given a null callback send without reading
 * the answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// The game's requests to its web server: form posts to "server/method", each answered by a
    /// "result" node whose status 0 means success. Node callbacks get null on any failure.
    /// </summary>
    public class WebClient : MonoBehaviour
    {
        public static WebClient Instance { get; private set; }

        /// <summary>
        /// Server clock minus the local clock, taken from the time stamp of the last answer.
        /// </summary>
        public TimeSpan ServerDeltaTime { get; private set; }

        /// <summary>
        /// FLATARMY_SERVER when set, else the stage or the public server.
        /// </summary>
        public static string Server
        {
            get
            {
                // Read on every request, so a change to the variable or to IsServerTest applies
                // from the next call on.
                string env = Environment.GetEnvironmentVariable("FLATARMY_SERVER");
                if (!string.IsNullOrEmpty(env))
                    return env.TrimEnd('/');
                return Options.IsServerTest ? Constants.WebServerStage : Constants.WebServerPublic;
            }
        }

        private void Awake()
        {
            // Set on every Awake, so with several instances the last one to wake serves all
            // requests.
            Instance = this;
        }

        public static void GetServerSettings(Action<XmlNode> callback)
        {
            Request("settings", Node(callback));
        }

        public static void RequestStuff(Action<XmlNode> callback)
        {
            Request("stuff", Node(callback));
        }

        public static void GetLocalizations(Action<XmlNode> callback)
        {
            Request("locales", Node(callback));
        }

        public static void LoadSavedData(CredentialsInfo credentials, Action<XmlNode> callback)
        {
            Request("load_saved", Node(callback), "uid", credentials.Uid, "pwd", credentials.Pwd);
        }

        public static void LoadDeviceData(Action<XmlNode> callback)
        {
            Request("load_device", Node(callback), "device_id", SystemInfo.deviceUniqueIdentifier);
        }

        public static void RequestLegacyData(Action<XmlNode> callback)
        {
            Request("legacy", Node(callback), "uid", Options.Credentials.Uid, "pwd", Options.Credentials.Pwd);
        }

        public static void Register(string nickname, Action<int, XmlNode> callback)
        {
            // Register and AttachFacebook hand back the raw status, so their callers can tell
            // server codes apart from -1.
            Request("register", callback, "nickname", nickname, "device_id", SystemInfo.deviceUniqueIdentifier, "device_name", SystemInfo.deviceModel);
        }

        public static void SendSavedData(string data, CharacterData character, bool force)
        {
            // No callback, so a failed save is only logged; force is sent as "True" or "False"
            // through Request's invariant conversion.
            Request("save", null, "uid", Options.Credentials.Uid, "pwd", Options.Credentials.Pwd, "data", data, "force", force,
                "device_id", SystemInfo.deviceUniqueIdentifier, "device_name", SystemInfo.deviceModel, "level", character.Level, "elo", (float)character.Rating.Elo);
        }

        public static void AttachFacebook(string facebookId, string email, Action<int, XmlNode> callback)
        {
            Request("attach_facebook", callback, "uid", Options.Credentials.Uid, "pwd", Options.Credentials.Pwd, "facebook_id", facebookId, "email", email);
        }

        public static void AttachPushId(string pushId, string pushToken)
        {
            Request("attach_push", null, "uid", Options.Credentials.Uid, "pwd", Options.Credentials.Pwd, "push_id", pushId, "push_token", pushToken);
        }

        /// <summary>
        /// The accounts attached to these Facebook friends, named after them; null on failure.
        /// </summary>
        public static void GetFriends(List<FbFriend> friends, Action<List<PhotonAccountInfo>> callback)
        {
            Request("friends", (status, node) =>
            {
                // Status is checked first because node is null when the request failed; each
                // returned account must match one of the given friends by FacebookId, or First
                // throws.
                callback(status != 0 ? null : node.ChildNodes.Cast<XmlNode>().Select(o =>
                {
                    var account = ReadAccount(new PhotonAccountInfo(), o);
                    account.FacebookName = friends.First(f => f.Id == account.FacebookId).Name;
                    return account;
                }).ToList());
            }, "uid", Options.Credentials.Uid, "pwd", Options.Credentials.Pwd, "facebook_ids", string.Join(",", friends.Select(o => o.Id).ToArray()));
        }

        /// <summary>
        /// Puts the global and the league top players in Main's data as lists of AccountInfo.
        /// </summary>
        public static void RequestLadder()
        {
            Request("ladder", (status, node) =>
            {
                // On failure nothing is set, so the lists stored earlier stay; on success both the
                // global and the league children must be present.
                if (status != 0)
                    return;
                Main.Instance.Data.Set(HangarState.Fields.TopPlayersGlobal, node["global"].ChildNodes.Cast<XmlNode>().Select(o => ReadAccount(new AccountInfo(), o)).ToList());
                Main.Instance.Data.Set(HangarState.Fields.TopPlayersLeague, node["league"].ChildNodes.Cast<XmlNode>().Select(o => ReadAccount(new AccountInfo(), o)).ToList());
            }, "uid", Options.Credentials.Uid);
        }

        public static void ReportCombat(EndGameStat stat, List<IRewardItem> rewards)
        {
            if (stat == null)
                return;
            // Each reward becomes "TypeName:Rarity", joined by ";", and null rewards send an empty
            // string; place falls back to 0 without a local player.
            string items = rewards == null ? string.Empty : string.Join(";", rewards.Select(o => o.GetType().Name + ":" + o.Rarity).ToArray());
            Request("report_combat", null, "uid", Options.Credentials.Uid, "pwd", Options.Credentials.Pwd, "room", stat.roomName, "game_type", (int)stat.gameType,
                "place", stat.localPlayer == null ? 0 : stat.localPlayer.place, "kills", stat.kills, "deaths", stat.deaths, "level", stat.newLevel, "elo", stat.newElo, "rewards", items);
        }

        public static void Abuse(string nickname, string room)
        {
            Request("abuse", null, "uid", Options.Credentials.Uid, "pwd", Options.Credentials.Pwd, "nickname", nickname, "room", room);
        }

        /// <summary>
        /// Returns the same object it was given, so GetFriends keeps its PhotonAccountInfo type
        /// while sharing this reader.
        /// </summary>
        private static T ReadAccount<T>(T account, XmlNode node) where T : AccountInfo
        {
            account.Id = node.GetAttrInt("id");
            account.Place = node.GetAttrInt("place");
            account.Nickname = node.GetAttrStr("nickname");
            account.Level = node.GetAttrInt("level");
            account.FacebookId = node.GetAttrStr("facebook_id");
            // Unlike the attributes above, which fall back to 0 or null, elo has no default and
            // must be present in invariant format.
            account.Rating = new RatingInfo(float.Parse(node.GetAttrStr("elo"), CultureInfo.InvariantCulture));
            return account;
        }

        private static Action<int, XmlNode> Node(Action<XmlNode> callback)
        {
            // Any non-zero status, including -1 for a failed request, reaches the callback as
            // null.
            return (status, node) => callback(status == 0 ? node : null);
        }

        /// <summary>
        /// fields are name, value pairs. The callback gets -1 and null when the request or its
        /// answer fails.
        /// </summary>
        private static void Request(string method, Action<int, XmlNode> callback, params object[] fields)
        {
            var form = new WWWForm();
            // fields must hold an even count with names at even indices; values are written in the
            // invariant culture, so an Elo of 1512.5 is sent as "1512.5" on any device.
            for (int i = 0; i < fields.Length; i += 2)
                form.AddField((string)fields[i], Convert.ToString(fields[i + 1], CultureInfo.InvariantCulture));
            // Static callers need the instance because only a MonoBehaviour can run coroutines.
            Instance.StartCoroutine(Instance.Send(method, form, callback));
        }

        private IEnumerator Send(string method, WWWForm form, Action<int, XmlNode> callback)
        {
            var www = new WWW(Server + "/" + method, form);
            yield return www;
            // Starts at -1 so that any path which does not reach a parsed status reports failure.
            int status = -1;
            XmlNode result = null;
            if (string.IsNullOrEmpty(www.error))
            {
                try
                {
                    var document = new XmlDocument();
                    document.LoadXml(www.text);
                    result = document["result"];
                    status = int.Parse(result.Attributes["status"].Value);
                    // The time attribute is read as DateTime ticks; an answer without it throws
                    // here and counts as a failure even after its status was read, as the catch
                    // resets status to -1.
                    ServerDeltaTime = new DateTime(long.Parse(result.Attributes["time"].Value)) - DateTime.UtcNow;
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(exception);
                    status = -1;
                    result = null;
                }
            }
            else
            {
                Debug.LogWarningFormat("[WebClient] {0} failed: {1}", method, www.error);
            }
            // Positive codes are refusals from the server, logged here; -1 failures were already
            // logged above.
            if (status > 0)
                Debug.LogWarningFormat("[WebClient] {0} answered status {1}", method, status);
            // The callback runs on every outcome, with -1 and null for transport or parse
            // failures.
            if (callback != null)
                callback(status, result);
        }
    }
}
