/*
 * Opens share pages of three public services in the browser, building each query string from
 * URL-escaped message, link and image arguments; the empty Start and Update give the component no
 * behaviour of its own.
 */
using UnityEngine;

namespace DalriVex.Center {
    public class SGSocial : MonoBehaviour {
        public static void SimpleShareTwitter(string messageText, string link) {
            string url = "https://twitter.com/intent/tweet?text=";
            url += WWW.EscapeURL(messageText);
            url += "&url=" + WWW.EscapeURL(link);

            Application.OpenURL(url);
        }


        public static void SimpleShareFacebook(string appId, string messageText, string img, string link) {
            // The escaped link fills both {0} slots, link and redirect_uri, while appId is
            // concatenated without escaping.
            string url = string.Format("https://m.facebook.com/dialog/feed?app_id=" + appId + "&link={0}&redirect_uri={0}&description={1}&picture={2}",
                WWW.EscapeURL(link), WWW.EscapeURL(messageText), WWW.EscapeURL(img));

            Application.OpenURL(url);
        }

        public static void SimpleShareVkontakte(string messageText, string img, string link) {
            string url = "http://vk.com/share.php?url=";
            url += WWW.EscapeURL(link);

            url += "&image=" + WWW.EscapeURL(img);
            url += "&description=" + WWW.EscapeURL(messageText);

            Application.OpenURL(url);
        }


        void Start() {
        }

        void Update() {
        }
    }
}
