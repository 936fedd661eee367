// Stands in for the Facebook SDK for Unity (Facebook.Unity): nobody is logged in and a login is cancelled,
// unless a test sets FB.User or the FLATARMY_FACEBOOK_USER setting names a user (then a login succeeds and
// "/me" answers from that user).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppInviteResult : IResult { }
    public interface IAppRequestResult : IResult { }

    class Result : ILoginResult, IGraphResult, IAppInviteResult, IAppRequestResult
    {
        public Result(string error, IDictionary<string, object> data)
        {
            Error = error;
            ResultDictionary = data ?? new Dictionary<string, object>();
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }

        public override string ToString()
        {
            return Error ?? string.Join(", ", ResultDictionary.Select(p => p.Key + ": " + p.Value));
        }
    }

    public static class FB
    {
        // Test hook: the account a login signs in to ("id", "name", "email", "friends"...); null: logins are cancelled.
        public static IDictionary<string, object> User;

        static IDictionary<string, object> signedIn;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        /// <summary>
        /// onInitComplete runs before Init returns and onHideUnity is never called, whereas the SDK
        /// calls it when its dialogs cover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        /// <summary>
        /// Does nothing, unlike the SDK, which logs an app activation.
        /// </summary>
        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Permissions are ignored and no access token comes back, unlike the SDK, which asks the
        /// user to grant them.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            signedIn = User ?? SettingUser();
            IsLoggedIn = signedIn != null;
            var data = new Dictionary<string, object>();
            if (!IsLoggedIn)
                data["cancelled"] = true;
            if (callback != null)
                callback(new Result(null, data));
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
        }

        /// <summary>
        /// Here the callback runs before API returns and only GET /me is answered; the SDK sends
        /// any Graph request and calls back when the answer arrives.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var parts = query.Split('?');
            Result result;
            if (!IsLoggedIn)
                result = new Result("Not logged in", null);
            else if (parts[0] != "/me" || method != HttpMethod.GET)
                result = new Result("Unsupported request " + method + " " + parts[0], null);
            else
            {
                // Graph answers the requested fields the user has, and always the id.
                var fields = new List<string> { "id" };
                foreach (var arg in parts.Skip(1).SelectMany(p => p.Split('&')).Where(a => a.StartsWith("fields=")))
                    fields.AddRange(arg.Substring(7).Split(','));
                result = new Result(null, signedIn.Where(p => fields.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value));
            }
            if (callback != null)
                callback(result);
        }

        // The setting FLATARMY_FACEBOOK_USER, "id,name,friend-id,..." (a friend is named by its id); unset: nobody.
        static IDictionary<string, object> SettingUser()
        {
            var parts = (Environment.GetEnvironmentVariable("FLATARMY_FACEBOOK_USER") ?? string.Empty).Split(',');
            if (parts.Length < 2)
                return null;
            var friends = parts.Skip(2).Select(id => (object)new Dictionary<string, object> { { "id", id }, { "name", id } }).ToList();
            return new Dictionary<string, object> { { "id", parts[0] }, { "name", parts[1] }, { "friends", new Dictionary<string, object> { { "data", friends } } } };
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
            {
                if (callback != null)
                    callback(new Result(IsLoggedIn ? "App invites are not available" : "Not logged in", null));
            }
        }
    }
}
