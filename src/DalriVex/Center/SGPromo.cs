/*
 * Runs a cross-promotion banner as a single scene-persistent component. On Start it posts the user
 * and app key to the server, keeps the returned offers that match the build type, downloads their
 * banner images in a background loop and re-checks the server once a minute. ShowPromo picks a
 * random ready offer and fades in a full-screen overlay built in code. Update follows orientation
 * changes and routes touch releases to Click, which either closes the banner or opens the offer's
 * link. Each outcome is reported to the server, and reward lists from start or check responses are
 * raised through OnRewardReceived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using DalriVex.Center.Client.Response;
using System.Xml.Linq;

namespace DalriVex.Center {
    public class SGPromo : MonoBehaviour {

        #region MAIN

        /// <summary>
        /// Status passed to the ShowPromo callback: Clicked when the banner was tapped outside its
        /// close button, Showed when the close button was tapped, Skipped when no offer was ready.
        /// </summary>
        public enum PromoStatusEnum : int {
            Clicked = 0,
            Showed,
            Skipped
        }

        public delegate void DPromoResult(PromoStatusEnum status);

        public delegate void DRewardReceived(IEnumerable<Reward> rewards);

        /// <summary>
        /// Raised from the start and check responses whenever they carry at least one reward;
        /// static so listeners can subscribe before the component exists.
        /// </summary>
        public static event DRewardReceived OnRewardReceived;

        public const string DOMAIN_URL = "https://center.promo.example";

        /// <summary>
        /// True only after Awake has run and at least one offer reports IsReady; ShowPromo skips
        /// when this is false.
        /// </summary>
        public static bool IsPromoReady {
            get {
                if (instance == null) {
                    return false;
                }
                return instance.offers.Where(o => o.IsReady).Count() > 0;
            }
        }

        /// <summary>
        /// True from ShowPromo until HideBanner clears showingPromo; the fade-out animation runs
        /// after this already reads false.
        /// </summary>
        public static bool IsShowingBanner {
            get {
                if (instance == null) {
                    return false;
                }
                return instance.showingPromo != null;
            }
        }

        /// <summary>
        /// Set in Awake, so the most recently awakened component is the one every static member
        /// works on.
        /// </summary>
        private static SGPromo instance;

        /// <summary>
        /// Callback of the current ShowPromo call, invoked once from HideBanner.
        /// </summary>
        private SGPromo.DPromoResult callback;
        /// <summary>
        /// Offers of the current build type, kept in step with the start and check responses;
        /// HideBanner removes the one that was shown.
        /// </summary>
        private List<Offer> offers;
        private Offer showingPromo;
        /// <summary>
        /// Game time of the last check; since it starts at 0, the first check waits until Time.time
        /// reaches 60 seconds.
        /// </summary>
        private float lastCheckTime;

        /// <summary>
        /// Debug builds only keep offers flagged test, release builds only the others.
        /// </summary>
        private bool IsTest {
            get {
                return Debug.isDebugBuild;
            }
        }

        /// <summary>
        /// Sent as the platform element of every request; constant 0.
        /// </summary>
        private int Platform {
            get {
                return 0;
            }
        }

        #endregion

        #region BUILD_URL

        private string BuildUrl(string url) {
            return (System.Environment.GetEnvironmentVariable("FLATARMY_SERVER") ?? DOMAIN_URL).TrimEnd('/') + "/api" + url;
        }

        #endregion

        #region WaitFor

        /// <summary>
        /// Polls once per fixed step until the request finishes or waitTime seconds pass; it does
        /// not cancel the request, so callers read isDone afterwards to tell a timeout from
        /// completion.
        /// </summary>
        static IEnumerator WaitFor(WWW www, float waitTime) {
            float startTime = Time.time;
            while (!www.isDone && (Time.time - startTime < waitTime)) {
                yield return new WaitForFixedUpdate();
            }
        }

        #endregion

        #region REQUEST

        /// <summary>
        /// Sends a GET, or a POST when data is given, and resends on timeout with no retry limit.
        /// </summary>
        IEnumerator Request(string url, byte[] data, Action<bool, WWW> callback) {
            WWW www = null;

            // A reported error ends at once with callback(false, null) and no retry; a timeout
            // with no error drops the request and sends a new one after 5 seconds. A finished
            // request still waits out the 5-second pause before callback(true, www) fires, so
            // every successful response is handed over at least 5 seconds after it arrived.
            while (www == null || !www.isDone) {
                if (data != null) {
                    www = new WWW(url, data);
                } else {
                    www = new WWW(url);
                }
                // Yielding the nested enumerator makes Unity run WaitFor as a sub-coroutine and
                // resume here when it ends.
                yield return WaitFor(www, 10f);
                if (!String.IsNullOrEmpty(www.error)) {
                    callback(false, null);
                    yield break;
                }
                if (!www.isDone) {
                    www = null;
                }
                yield return new WaitForSeconds(5f);
            }
            callback(true, www);
        }

        // Request to check campaigns for sgCenterUser
        bool startDone;
        /// <summary>
        /// Set once the reward icon has loaded, failed, or is not needed; FixedUpdate holds back
        /// checks until then when a reward amount is set.
        /// </summary>
        bool rewardIconDone;
        /// <summary>
        /// Reward amount from the start response; a value above 0 together with a loaded icon shows
        /// the reward row under the banner.
        /// </summary>
        int myRewardAmount;
        Sprite myRewardIcon;

        /// <summary>
        /// Posts uuid, application key and platform to /start. On failure only a warning is logged
        /// and startDone stays false, so FixedUpdate never runs a check and no offers arrive for
        /// this session.
        /// </summary>
        void RequestStart() {
            XDocument document = new XDocument(
                new XElement("root",
                new XElement("uuid", SGCenter.instance.UserId),
                new XElement("application", SGCenter.instance.sgCenterSettings.appSgCenterKey),
                new XElement("platform", Platform)));

            // Сериализуем объект в строку xml
            string data = document.ToString();

            // Отправляем запрос и обрабатываем ответ
            StartCoroutine(Request(BuildUrl("/start"), System.Text.Encoding.UTF8.GetBytes(data), (success, www) => {
                if (!success) {
                    Debug.LogWarning("Initialization of SGPromo failed due to internet error");
                    return;
                }
                var response = new StartResponse(XDocument.Parse(www.text));

                // Replaces the list with the response offers of the matching build type; their
                // images are filled in later by UpdateOffersCoroutine.
                offers = new List<Offer>(response.Offers.Where(o => o.test == IsTest));
                Debug.LogFormat("{2}SGPromo successfully initialized with {0} offers and uuid: {1}", offers.Count, SGCenter.instance.UserId, !IsTest ? string.Empty : "[TEST] ");
                if (response.Rewards.Count() > 0) {
                    Debug.Log(string.Format("User got {0} rewards", response.Rewards.Count()));
                    if (OnRewardReceived != null) {
                        OnRewardReceived(response.Rewards);
                    }
                }
                myRewardAmount = response.MyRewardAmount;
                if (!String.IsNullOrEmpty(response.MyRewardIconUrl)) {
                    // The icon path is appended to DOMAIN_URL directly rather than passed through
                    // BuildUrl, so the FLATARMY_SERVER override and the "/api" prefix do not apply
                    // to it.
                    RequestIcon(DOMAIN_URL + response.MyRewardIconUrl);
                } else {
                    rewardIconDone = true;
                }
                // Set last, after the icon request has started, so FixedUpdate sees myRewardAmount
                // already in place when startDone turns true.
                startDone = true;
            }));
        }

        void RequestIcon(string url) {
            StartCoroutine(Request(url, null, (success, www) => {
                if (!success) {
                    Debug.LogWarning("Could not load reward icon");
                    // The promo goes on without the icon: FixedUpdate's checks no longer wait for it.
                    rewardIconDone = true;
                    return;
                }
                // LoadImageIntoTexture resizes the 1x1 texture to the downloaded image, so the
                // sprite covers the whole image with a centred pivot.
                Texture2D tex = new Texture2D(1, 1);
                www.LoadImageIntoTexture(tex);
                myRewardIcon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                rewardIconDone = true;
            }));
        }

        /// <summary>
        /// Posts the same body as RequestStart to /check; failures are dropped silently and the
        /// next attempt comes 60 seconds later from FixedUpdate.
        /// </summary>
        void RequestCheck() {
            XDocument document = new XDocument(
                new XElement("root",
                new XElement("uuid", SGCenter.instance.UserId),
                new XElement("application", SGCenter.instance.sgCenterSettings.appSgCenterKey),
                new XElement("platform", Platform)));

            // Сериализуем объект в строку xml
            string data = document.ToString();

            // Отправляем запрос и обрабатываем ответ
            StartCoroutine(Request(BuildUrl("/check"), System.Text.Encoding.UTF8.GetBytes(data), (success, www) => {
                if (!success) {
                    return;
                }
                var response = new CheckResponse(XDocument.Parse(www.text));
                // Проверяем все кампании заново и выявяем кампании, которые были отменены
                if (response.Rewards.Count() > 0) {
                    Debug.Log(string.Format("User got {0} rewards", response.Rewards.Count()));
                    if (OnRewardReceived != null) {
                        OnRewardReceived(response.Rewards);
                    }
                }
                // Only ids not yet in the list are added, so existing entries keep their loaded
                // images. An offer removed by HideBanner and still returned by the server comes
                // back here as a new entry with no images and is downloaded again.
                foreach (var offer in response.Offers.Where(o => o.test == IsTest)) {
                    if (offers.Any(o => o.id == offer.id)) continue;
                    offers.Add(offer);
                }
                // Iterates a copy so entries can be removed; removal compares against all response
                // offers, with no test-flag filter.
                foreach (var offer in new List<Offer>(offers)) {
                    if (!response.Offers.Any(o => o.id == offer.id)) {
                        offers.Remove(offer);
                    }
                }
                Debug.LogFormat("Check done, offers: {0}", offers.Count);
            }));
        }

        // Request to share the fact of show / reward for campaign
        void RequestOffer(long id, bool accepted, string webhookId) {
            // Reports one banner outcome to /offer: result 1 when the banner was tapped, 0 when it
            // was closed; HideBanner passes an empty webhook_id, and the response is ignored.
            XDocument document = new XDocument(
                new XElement("root",
                new XElement("uuid", SGCenter.instance.UserId),
                new XElement("webhook_id", webhookId),
                new XElement("application", SGCenter.instance.sgCenterSettings.appSgCenterKey),
                new XElement("platform", Platform),
                new XElement("campaign", id),
                new XElement("result", accepted ? 1 : 0)));
            // Сериализуем объект в строку xml
            string data = document.ToString();

            // Отправляем запрос и обрабатываем ответ
            StartCoroutine(Request(BuildUrl("/offer"), System.Text.Encoding.UTF8.GetBytes(data), (success, www) => {
                if (!success) {
                    return;
                }
                return;
            }));
        }

        #endregion

        #region ShowPromo

        public static void ShowPromo(DPromoResult callback = null) {
            // With no ready offer the callback gets Skipped right away and nothing is shown.
            if (!SGPromo.IsPromoReady) {
                if (callback != null) {
                    callback(PromoStatusEnum.Skipped);
                }
                return;
            }
            instance.callback = callback;
            // Ordering by a random key picks one ready offer at random; with three ready offers
            // each has about a one in three chance.
            instance.showingPromo = instance.offers.Where(o => o.IsReady).OrderBy(o => UnityEngine.Random.value).FirstOrDefault();
            instance.canvasGo.SetActive(true);
            // StartCoroutine runs ShowBanner up to its first yield before the following lines.
            instance.StartCoroutine(instance.ShowBanner());
            instance.bannerImage.transform.localScale = Vector3.zero;
            // Here the screen counts as landscape only when strictly wider than tall.
            if (Screen.width > Screen.height) {
                instance.bannerImage.sprite = instance.showingPromo.landscapeImage;
                instance.isLandscapeNow = true;
            } else {
                instance.bannerImage.sprite = instance.showingPromo.portraitImage;
                instance.isLandscapeNow = false;
            }
            // The reward row shows only when a positive amount and a loaded icon both exist;
            // otherwise it is hidden so the row does not stay on from an earlier promo.
            if (instance.myRewardAmount > 0 && instance.myRewardIcon != null) {
                instance.rewardContainer.SetActive(true);
                // English is the default; a system language matching one of the checks below
                // replaces it, and {0} becomes the reward amount.
                string text = "INSTALL AND GET {0}";
                if (Application.systemLanguage == SystemLanguage.Russian) {
                    text = "УСТАНОВИ И ПОЛУЧИ {0}";
                }
                if (Application.systemLanguage == SystemLanguage.French) {
                    text = "INSTALLEZ ET RECEVEZ {0}";
                }
                if (Application.systemLanguage == SystemLanguage.German) {
                    text = "INSTALLIEREN UND ERHALTEN {0}";
                }
                if (Application.systemLanguage == SystemLanguage.Spanish) {
                    text = "INSTALAR Y OBTENGA {0}";
                }
                if (Application.systemLanguage == SystemLanguage.Italian) {
                    text = "INSTALLIERE LA E OTTENERE {0}";
                }
                if (Application.systemLanguage == SystemLanguage.Korean) {
                    text = "설치 및 얻 {0}";
                }
                if (Application.systemLanguage == SystemLanguage.Chinese) {
                    text = "安装并获得 {0}";
                }
                instance.rewardText.text = String.Format(text, instance.myRewardAmount);
                instance.rewardImage.sprite = instance.myRewardIcon;
            } else {
                instance.rewardContainer.SetActive(false);
            }
        }

        #endregion

        #region CANVAS

        private float startTime;
        private GameObject canvasGo;
        private CanvasScaler scaler;
        private CanvasGroup group;
        private GameObject rewardContainer;
        private Image bannerImage;
        private Text rewardText;
        private Image rewardImage;

        /// <summary>
        /// Builds the overlay once: a screen-space canvas at sorting order 999 holds a black
        /// full-screen background whose vertical layout stacks the banner, which takes the
        /// remaining height, above a 60-unit reward row with text and a 55-wide icon.
        /// </summary>
        private void InitCanvas() {
            canvasGo = new GameObject("SGPromoCanvas");
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 999;
            group = canvasGo.AddComponent<CanvasGroup>();
            scaler = canvasGo.AddComponent<CanvasScaler>();
            canvasGo.AddComponent<GraphicRaycaster>();
            GameObject bgContainer = new GameObject("bg");
            var bgVLG = bgContainer.AddComponent<VerticalLayoutGroup>();
            bgVLG.childForceExpandWidth = true;
            bgVLG.childForceExpandHeight = false;
            RectTransform bgRT = bgContainer.GetComponent<RectTransform>();
            var bg = bgContainer.AddComponent<Image>();
            bg.color = Color.black;
            bgContainer.transform.SetParent(canvasGo.transform);
            bgRT.anchorMin = new Vector2(0f, 0f);
            bgRT.anchorMax = new Vector2(1f, 1f);
            bgRT.sizeDelta = new Vector2(1f, 1f);
            bgRT.anchoredPosition = new Vector2(0f, 0f);
            GameObject banner = new GameObject("banner");
            banner.transform.SetParent(bgContainer.transform);
            bannerImage = banner.AddComponent<Image>();
            bannerImage.preserveAspect = true;
            RectTransform bannerRT = banner.GetComponent<RectTransform>();
            bannerRT.anchorMin = new Vector2(0f, 0.1f);
            bannerRT.anchorMax = new Vector2(1f, 1f);
            bannerRT.sizeDelta = new Vector2(1f, 1f);
            bannerRT.anchoredPosition = new Vector2(0f, 0f);
            var bannerLE = banner.AddComponent<LayoutElement>();
            bannerLE.flexibleHeight = 1f;
            rewardContainer = new GameObject("reward_container");
            rewardContainer.transform.SetParent(bgContainer.transform);
            var rewardRT = rewardContainer.AddComponent<RectTransform>();
            rewardRT.anchorMin = new Vector2(0f, 0f);
            rewardRT.anchorMax = new Vector2(1f, 0.1f);
            rewardRT.sizeDelta = new Vector2(1f, 1f);
            rewardRT.anchoredPosition = new Vector2(0f, 0f);
            var rewardLE = rewardContainer.AddComponent<LayoutElement>();
            rewardLE.preferredHeight = 60f;
            var rewardHLG = rewardContainer.AddComponent<HorizontalLayoutGroup>();
            rewardHLG.childAlignment = TextAnchor.MiddleCenter;
            rewardHLG.childForceExpandHeight = true;
            rewardHLG.childForceExpandWidth = false;
            GameObject rewardText = new GameObject("reward_text");
            rewardText.transform.SetParent(rewardContainer.transform);
            this.rewardText = rewardText.AddComponent<Text>();
            this.rewardText.color = Color.white;
            this.rewardText.fontSize = 30;
            this.rewardText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            this.rewardText.alignment = TextAnchor.MiddleLeft;
            this.rewardText.text = "NO TEXT";
            var rewardTextOutline = rewardText.AddComponent<Outline>();
            rewardTextOutline.effectColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            rewardTextOutline.effectDistance = new Vector2(-2f, 2f);
            GameObject rewardImage = new GameObject("reward_icon");
            rewardImage.transform.SetParent(rewardContainer.transform);
            rewardImage.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            this.rewardImage = rewardImage.AddComponent<Image>();
            this.rewardImage.preserveAspect = true;
            var rewardImageLE = rewardImage.AddComponent<LayoutElement>();
            rewardImageLE.preferredWidth = 55f;
            // Keeps the canvas across scene loads; it stays inactive until ShowPromo enables it.
            DontDestroyOnLoad(canvasGo);
            canvasGo.SetActive(false);
        }

        #endregion

        #region MAIN PART ( Awake, Start, Update )

        /// <summary>
        /// Creates the canvas and empty list before any Start runs, so the static getters and
        /// ShowPromo work from the first frame.
        /// </summary>
        private void Awake() {
            instance = this;
            offers = new List<Offer>();
            InitCanvas();
        }

        private void Start() {
            StartCoroutine(UpdateOffersCoroutine());
            RequestStart();
        }

        /// <summary>
        /// Every 5 seconds walks a copy of the list, since start and check responses can replace or
        /// edit it while downloads are pending; each missing image gets up to 30 seconds.
        /// </summary>
        IEnumerator UpdateOffersCoroutine() {
            while (true) {
                foreach (var poffer in new List<Offer>(offers)) {
                    if (poffer.landscapeImage != null && poffer.portraitImage != null) {
                        continue;
                    }
                    if (poffer.landscapeImage == null) {
                        WWW www = new WWW(poffer.landscapeImageUrl);
                        yield return WaitFor(www, 30f);
                        if (!www.isDone || !String.IsNullOrEmpty(www.error)) {
                            Debug.LogWarning(string.Format("Fail to load landscape image for campaign {0} on url: {1}", poffer.id, poffer.landscapeImageUrl));
                            // Skips to the next offer; the missing (or not yet downloaded) image
                            // is retried on the next pass.
                            continue;
                        }
                        Texture2D tempTexture = new Texture2D(1, 1);
                        www.LoadImageIntoTexture(tempTexture);
                        poffer.landscapeImage = Sprite.Create(tempTexture, new Rect(0f, 0f, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
                    }
                    if (poffer.portraitImage == null) {
                        WWW www = new WWW(poffer.portraitImageUrl);
                        yield return WaitFor(www, 30f);
                        if (!www.isDone || !String.IsNullOrEmpty(www.error)) {
                            Debug.LogWarning(string.Format("Fail to load portrait image for campaign {0} on url: {1}", poffer.id, poffer.portraitImageUrl));
                            continue;
                        }
                        Texture2D tempTexture = new Texture2D(1, 1);
                        www.LoadImageIntoTexture(tempTexture);
                        poffer.portraitImage = Sprite.Create(tempTexture, new Rect(0f, 0f, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
                    }
                    // Reached when an offer lacked an image and every load it needed on this pass
                    // succeeded.
                    Debug.LogFormat("Offer {0} loaded", poffer.id);
                }
                yield return new WaitForSeconds(5f);
            }
        }

        bool needUpdateOffers;
        bool needUpdateRewards;

        /// <summary>
        /// Back ease-out from b to b + c over duration d: t = 0 gives b, t = d gives b + c, and in
        /// between it overshoots, so t/d = 0.8 gives about b + 1.046c.
        /// </summary>
        public static double BackEaseOut(double t, double b, double c, double d) {
            t = t / d - 1;
            return c * (t * t * (2.70158 * t + 1.70158) + 1) + b;
        }

        ScreenOrientation GetDeviceOrientation() {

            var orientation = ScreenOrientation.LandscapeLeft;
            if (Screen.width < Screen.height) {
                orientation = ScreenOrientation.Portrait;
            }
            return orientation;
        }

        /// <summary>
        /// Removes the shown offer, starts the fade-out and reports the outcome before the callback
        /// runs; a true result then opens the offer's application link.
        /// </summary>
        void HideBanner(bool result) {
            if (!IsShowingBanner) {
                return;
            }
            // Kept because showingPromo is cleared before the link is opened.
            var shownPromo = showingPromo;
            offers.Remove(showingPromo);
            StartCoroutine(HideBanner());
            RequestOffer(showingPromo.id, result, String.Empty);
            // Cleared before the callback, which may show another promo.
            showingPromo = null;
            if (callback != null) {
                callback(result ? PromoStatusEnum.Clicked : PromoStatusEnum.Showed);
            }
            if (result) {
                Application.OpenURL(shownPromo.applicationLink);
            }
        }

        /// <summary>
        /// Maps a touch onto the banner as drawn with preserved aspect and tests it against the
        /// close-button rectangle, which is given in texture pixels.
        /// </summary>
        void Click(Vector2 position) {
            if (!IsShowingBanner) {
                return;
            }
            // Touches during the fade-in are ignored until alpha reaches 1.
            if (group.alpha < 1f) {
                return;
            }
            Rect closeButton;
            Vector2 bannerTextureSize;
            if (isLandscapeNow) {
                closeButton = showingPromo.landscapeCloseButtonCoordsRect;
                bannerTextureSize = new Vector2(showingPromo.landscapeImage.rect.width, showingPromo.landscapeImage.rect.height);
            } else {
                closeButton = showingPromo.portraitCloseButtonCoordsRect;
                bannerTextureSize = new Vector2(showingPromo.portraitImage.rect.width, showingPromo.portraitImage.rect.height);
            }
            var bannerRectSize = bannerImage.GetComponent<RectTransform>().rect;
            var bannerRect = new Vector2(bannerRectSize.width * scaler.scaleFactor, bannerRectSize.height * scaler.scaleFactor);
            var bannerTextureRatio = bannerTextureSize.x / bannerTextureSize.y;
            var bannerRectRatio = bannerRect.x / bannerRect.y;
            var bannerRatio = bannerTextureRatio / bannerRectRatio;
            // Screen y grows upward, so it is flipped to measure from the top of the screen.
            var absolutePosition = new Vector2(position.x, Screen.height - position.y);
            // Fits the texture inside the banner rect: a 1000x500 texture in an 800x800 rect at
            // scale factor 1 gives bannerRatio 2, so the drawn size is 800x400.
            var bannerAbsoluteSize = new Vector2(bannerRatio > 1f ? bannerRect.x : bannerRect.x * bannerRatio, bannerRatio > 1f ? bannerRect.y / bannerRatio : bannerRect.y);
            // Scales the close button from texture pixels to the drawn size: in the example a
            // close rect of (900, 0, 100, 100) becomes (720, 0, 80, 80).
            var closeButtonAbsoluteRect = new Rect(closeButton.x / bannerTextureSize.x * bannerAbsoluteSize.x, closeButton.y / bannerTextureSize.y * bannerAbsoluteSize.y, closeButton.width / bannerTextureSize.x * bannerAbsoluteSize.x, closeButton.height / bannerTextureSize.y * bannerAbsoluteSize.y);
            var bannerOffsetPosition = new Vector2(bannerRectSize.width - bannerAbsoluteSize.x, bannerRectSize.height - bannerAbsoluteSize.y);
            // Half the spare space is subtracted to account for centring: in the example the
            // offset is (0, 400), so a touch at (760, 240) is tested as (760, 40), hits the close
            // button and gives Showed; any other touch gives Clicked.
            if (closeButtonAbsoluteRect.Contains(absolutePosition - (bannerOffsetPosition * .5f))) {
                HideBanner(false);
            } else {
                HideBanner(true);
            }
        }

        bool isLandscapeNow;
        /// <summary>
        /// Scale follows BackEaseOut over 0.3 s but is clamped at 1, which it reaches after about
        /// 0.11 s; alpha rises five units per second and reaches 1 at 0.2 s, which ends the loop.
        /// </summary>
        IEnumerator ShowBanner() {
            startTime = Time.time;
            float sizeK = 0f;
            while (sizeK < 1f || group.alpha < 1f) {
                sizeK = Mathf.Clamp01((float)BackEaseOut(Mathf.Clamp(Time.time - startTime, 0f, .3f), 0d, 1d, .3f));
                bannerImage.transform.localScale = new Vector3(sizeK, sizeK, sizeK);
                group.alpha = Mathf.Clamp01(Mathf.Lerp(0f, 1f, Mathf.Clamp01(Time.time - startTime) * 5f));
                yield return new WaitForEndOfFrame();
            }
        }
        /// <summary>
        /// Shares startTime with ShowBanner; alpha reaches 0 after about 0.33 s, then the canvas is
        /// deactivated.
        /// </summary>
        IEnumerator HideBanner() {
            startTime = Time.time;
            while (group.alpha > 0f) {
                group.alpha = Mathf.Lerp(1f, 0f, Mathf.Clamp01(Time.time - startTime) * 3f);
                yield return new WaitForEndOfFrame();
            }
            canvasGo.SetActive(false);
        }

        /// <summary>
        /// Checks run only after the start request succeeded and, when a reward amount was set,
        /// after the icon request settled, and at most once every 60 seconds of game time.
        /// </summary>
        private void FixedUpdate() {
            if (!startDone) {
                return;
            }
            if (myRewardAmount > 0 && !rewardIconDone) {
                return;
            }
            if (Time.time - lastCheckTime < 60f) {
                return;
            }
            lastCheckTime = Time.time;
            RequestCheck();
        }

        /// <summary>
        /// Only touch releases reach Click; mouse input is not read.
        /// </summary>
        private void Update() {
            if (!IsShowingBanner) {
                return;
            }
            // A square screen counts as landscape here.
            if (Screen.width >= Screen.height && !isLandscapeNow) {
                bannerImage.sprite = showingPromo.landscapeImage;
                isLandscapeNow = true;
            }
            if (Screen.width < Screen.height && isLandscapeNow) {
                bannerImage.sprite = showingPromo.portraitImage;
                isLandscapeNow = false;
            }
            foreach (var t in Input.touches) {
                if (t.phase == TouchPhase.Ended) {
                    Click(t.position);
                }
            }
        }

        #endregion
    }
}
