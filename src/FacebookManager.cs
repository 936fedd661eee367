/*
 * Wraps the Facebook SDK login flow in static calls. Init and Login both end in LoginCallback,
 * which on success asks the Graph API for name, friends and email, then raises OnLoginResult. The
 * reply is parsed into friend entries and the email is stored. If the Facebook id differs from the
 * stored one, the account is first attached on the web server. Otherwise the friends are resolved
 * straight away. Either way the resolved accounts go to chat.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using System;

namespace DalriVex.FlatArmy
{
    public class FbFriend
    {
        public string Name { get; set; }

        public string Id { get; set; }
    }

    public class FacebookManager
    {
        /// <summary>
        /// Raised with true once logged in, with the data request started but not finished, and
        /// with false when not logged in.
        /// </summary>
        public static event System.Action<bool> OnLoginResult;

        public static bool IsLoggedIn
        {
            get { return FB.IsLoggedIn; }
        }

        public static void Logout()
        {
            FB.LogOut();
        }

        public static void Login()
        {
            // When already logged in, the same callback path runs, so listeners still get a result
            // and the data is refreshed.
            if (FB.IsLoggedIn)
            {
                LoginCallback();
                return;
            }
            List<string> permissions = new List<string>() { "public_profile", "user_friends", "email" };
            FB.LogInWithReadPermissions(permissions, (ILoginResult r) =>
            {
                // The login result is not read; LoginCallback checks FB.IsLoggedIn instead, so a
                // cancel and an error both report false.
                LoginCallback();
            });
        }
        public static void Init()
        {
            if (!FB.IsInitialized)
                FB.Init(InitCallback, OnHideUnity);
            else
                InitCallback();
        }

        private static void InitCallback()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();

                LoginCallback();
            }
            else
            {
                Debug.LogWarning("Failed to Initialize the Facebook SDK");
            }
        }

        private static void LoginCallback()
        {
            if (FB.IsLoggedIn)
            {
                Center.SGAnalytics.LogEvent("Social", "FBConnect");
                UpdateData();
                if (OnLoginResult != null)
                    OnLoginResult(true);
            }
            else
            {
                Debug.LogWarning("User cancelled login");
                // Clearing the stored id makes the next successful login count as a changed id, so
                // the account is attached again.
                CharacterData.Instance.FacebookId = null;
                if (OnLoginResult != null)
                    OnLoginResult(false);
            }
        }

        public static void UpdateData()
        {
            FB.API("/me?fields=name,friends,email", HttpMethod.GET, SaveCallback);
        }

        static void SaveCallback(IGraphResult result)
        {
            try
            {
                // Exceptions from parsing, such as failed casts on an unexpected reply shape, are
                // logged and not passed into the SDK callback.
                FacebookCallback(result);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void FacebookCallback(IGraphResult result)
        {
            if (result.Error != null)
            {
                Debug.LogWarning("[FacebookManager] Couldn't request facebook data: " + result.Error);
                return;
            }

            IDictionary<string, object> data = result.ResultDictionary;
            Debug.LogFormat("FacebookCallback result start");
            foreach (var pair in data)
            {
                Debug.LogFormat("`{0}`:`{1}`", pair.Key, pair.Value);
            }
            Debug.LogFormat("FacebookCallback result end");

            List<FbFriend> friendsInfo = new List<FbFriend>();

            if (data.ContainsKey("friends"))
            {
                // The casts expect the SDK's parsed JSON to use Dictionary<string, object> for
                // objects and List<object> for arrays.
                var friendsDict = (Dictionary<string, object>)data["friends"];
                if (friendsDict.ContainsKey("data"))
                {
                    foreach (var friend in (friendsDict["data"] as List<object>))
                    {
                        var friendObj = (Dictionary<string, object>)friend;
                        // Friend entries without both an id and a name are skipped.
                        if (friendObj.ContainsKey("id") && friendObj.ContainsKey("name"))
                        {
                            FbFriend f = new FbFriend();
                            f.Id = (string)friendObj["id"];
                            f.Name = (string)friendObj["name"];
                            friendsInfo.Add(f);
                        }
                    }
                }

                // The friend count is logged only when the reply has a friends key, even if that
                // count is zero.
                Center.SGAnalytics.LogEvent("Social", "FBFriends", "Count", friendsInfo.Count);
            }

            if (data.ContainsKey("id"))
            {
                string email = null;
                var fbId = data["id"].ToString();
                if (data.ContainsKey("email"))
                {
                    email = data["email"].ToString();
                    CharacterData.Instance.Email = email;
                }

                // The attach step runs only when the id changed, for example on first login or
                // after logout cleared it. Friends are then fetched only if the attach reply has
                // status 0.
                if (CharacterData.Instance.FacebookId != fbId)
                {
                    Debug.LogFormat("AttachFacebook: {0}, `{1}`", fbId, email);
                    WebClient.AttachFacebook(fbId, email, (code, xml) =>
                    {
                        OnAttachFb(code, friendsInfo);
                    });
                }
                else
                {
                    WebRequestFriends(friendsInfo);
                }

                // The id is stored before the attach reply arrives, so another data update in the
                // meantime takes the direct friends path.
                CharacterData.Instance.FacebookId = fbId;
            }
        }

        static void OnAttachFb(int status, List<FbFriend> friendsInfo)
        {
            if (status == 0)
            {
                WebRequestFriends(friendsInfo);
            }
        }

        static void WebRequestFriends(List<FbFriend> friendsInfo)
        {
            // With no friends, chat receives null and no server request is made.
            if (friendsInfo.Count > 0)
            {
                WebClient.GetFriends(friendsInfo, OnGetFriendsCallback);
            }
            else
            {
                Main.Instance.Chat.UpdateFacebookFriends(null);
            }
        }

        static void OnGetFriendsCallback(List<PhotonAccountInfo> frindsAccounts)
        {
            Main.Instance.Chat.UpdateFacebookFriends(frindsAccounts);
        }

        /// <summary>
        /// Passed to FB.Init; it does nothing when the app is shown or hidden.
        /// </summary>
        static void OnHideUnity(bool isGameShown)
        {
        }

        public static void InviteFriends()
        {
            Debug.Log("[FacebookManager] InviteFriends()");
            // Opens the mobile app invite dialog with a fixed app link and preview image; the
            // result is only logged.
            FB.Mobile.AppInvite(new Uri("https://fb.me/YOUR_APP_LINK_ID"),
                new Uri("http://files.example/fa.jpg"),
                AppInviteCallback);
        }

        private static void AppInviteCallback(IAppRequestResult result)
        {
            Debug.Log("AppInviteCallback " + result);
        }

        private static void AppInviteCallback(IAppInviteResult result)
        {
            Debug.Log("AppInviteCallback " + result);
        }
    }
}
