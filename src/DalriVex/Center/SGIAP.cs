/*
 * Wraps in-app purchasing for a Unity scene. Awake registers the component as the static instance,
 * makes the RSA receipt check the default payment check, attaches one-shot handlers to the
 * billing-supported and not-supported events, and initializes billing with the configured public
 * key. Once billing is supported, a coroutine keeps requesting product data until a list arrives;
 * the list is cached by product id and announced through OnProductsReceived. The static lookups
 * read that cache through the instance. A purchase runs from Buy by name, to Buy by product, to
 * ApplyItem, whose result handler passes successful receipts to checkPaymentFunction before the
 * caller is told.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters;
using System.Text;
using Prime31;

namespace DalriVex.Center
{
    public class SGIAP : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; every static member reads through it, so calling them before any SGIAP has
        /// awoken throws a null reference.
        /// </summary>
        private static SGIAP instance;

        public delegate void DProductsReceived(Dictionary<string, IAPProduct> products);
        public static event DProductsReceived OnProductsReceived;
        /// <summary>
        /// errorOrReceipt carries the store receipt on success and an error message on failure.
        /// </summary>
        public delegate void DBuyResult(bool result, IAPProduct product, string errorOrReceipt, string signature);
        /// <summary>
        /// ApplyItem reports a successful purchase only when this callback is invoked.
        /// </summary>
        public delegate void DExternalCheckPayment(IAPProduct product, string storeReceiptOrError, string storeSignature, Action<bool> callback);
		public delegate void DRestoreResult(IAPProduct product);

        /// <summary>
        /// Keyed by bundle identifier + "." + product name. Stays null until the first non-null
        /// product list arrives, and both the lookups and the retry loop test for that null.
        /// </summary>
        private Dictionary<string, IAPProduct> storeProducts;

        /// <summary>
        /// Awake assigns VerifyAndroid here, so a replacement check must be set after Awake.
        /// </summary>
        public static DExternalCheckPayment checkPaymentFunction;

        /// <summary>
        /// Stops the coroutine from starting a second request while one is pending; the request
        /// callback clears it whether or not a list came back.
        /// </summary>
        private bool requestingProductData = false;

        void Awake()
        {
            instance = this;
			checkPaymentFunction = VerifyAndroid;

            var settings = SGCenter.instance.iapSettings;

            System.Action successInit = null;
            // Declared null first so the lambda can refer to itself, unsubscribe and so run only
            // once.
            successInit = () =>
            {
                GoogleIABManager.billingSupportedEvent -= successInit;
                StartCoroutine(RequestProductDataCoroutine());
            };

            System.Action<string> errorInit = null;
            errorInit = (err) =>
            {
                GoogleIABManager.billingNotSupportedEvent -= errorInit;
                Debug.LogWarning("Biling is not supported on this device");
            };

            GoogleIABManager.billingSupportedEvent += successInit;
            GoogleIABManager.billingNotSupportedEvent += errorInit;

            // The handlers are attached before init, so a result raised during init still reaches
            // them.
            IAP.init(settings.androidPublicKey);
        }

        private IEnumerator RequestProductDataCoroutine()
        {
            // While a request is pending, the loop only waits and does not send another. The wait
            // is 30 s when offline and 10 s otherwise, so two failed online requests lead to a
            // third about 20 s after the first.
            while (storeProducts == null)
            {
                if (!requestingProductData)
                    RequestProductData();

                if(Application.internetReachability == NetworkReachability.NotReachable)
                    yield return new WaitForSeconds(30f);
                else
                    yield return new WaitForSeconds(10f);
            }
        }

        private void RequestProductData(Action<List<IAPProduct>> callback = null)
        {
            var settings = SGCenter.instance.iapSettings;
            // A name such as gems100 becomes the bundle identifier followed by ".gems100". The
            // same id list is sent for both stores.
            var android = settings.products.Select(p => Bundle.identifier + "." + p).ToArray();
            var ios = settings.products.Select(p => Bundle.identifier + "." + p).ToArray(); ;

            requestingProductData = true;

            Debug.Log("Requesting products...");

            // The lambda parameter shadows the field: this.storeProducts is the cache and
            // storeProducts is the fresh list.
            IAP.requestProductData(ios, android, (storeProducts) =>
            {
                if (storeProducts == null)
                    Debug.LogWarning("Couldn't retrieve IAP from store");
                else
                {
                    // Only the first successful response fills the cache and raises the event;
                    // later lists reach only the callback. A product id that appears twice makes
                    // Add throw.
                    if (this.storeProducts == null)
                    {
                        this.storeProducts = new Dictionary<string, IAPProduct>();

                        foreach (var product in storeProducts)
                        {
                            this.storeProducts.Add(product.productId, product);
                        }

                        Debug.Log("Products received: " + storeProducts.Count);

                        if (OnProductsReceived != null)
                            OnProductsReceived(this.storeProducts);
                    }
                }

                requestingProductData = false;

                // The callback gets the raw list, which is null when the request failed.
                if (callback != null)
                    callback(storeProducts);
            });
        }

		#region Public API
        /// <summary>
        /// Has to build ids in the same form RequestProductData uses as cache keys.
        /// </summary>
        private static string GetProductId(string name)
        {
            return Bundle.identifier + "." + name;
        }


        /// <summary>
        /// Returns null both before products are cached and for unknown names.
        /// </summary>
        public static IAPProduct GetProduct(string name)
        {
            if (instance.storeProducts == null)
                return null;

            if (!instance.storeProducts.ContainsKey(GetProductId(name)))
                return null;

            return instance.storeProducts[GetProductId(name)];
        }

        public static IEnumerable<IAPProduct> GetProducts()
        {
            if (instance.storeProducts == null)
                return null;

            return instance.storeProducts.Values;
        }

        /// <summary>
        /// Before products arrive, GetPrice("gems100", "$0.99") returns "$0.99".
        /// </summary>
        public static string GetPrice(string name, string fallbackPrice = "")
        {
            var product = GetProduct(name);
            if (product == null)
                return fallbackPrice;

            return product.displayPrice;
        }

        /// <summary>
        /// Retries through a fresh product request when the name isn't cached. A null list reports
        /// "No connection" to the callback, and a list that still lacks the name throws inside the
        /// request callback.
        /// </summary>
        public static void Buy(string productName, bool consumable, DBuyResult callback, string zone = "default")
        {
            var product = GetProduct(productName);
			if (product == null)
			{
				Debug.Log ("No product info found for " + productName + ". Requesting again...");
                instance.RequestProductData(storeProducts =>
                {
                    if (storeProducts == null)
                    {
                        Debug.LogError("Purchase fail. Still no connection for " + productName);
                        if (callback != null)
                            callback(false, null, "No connection", string.Empty);
                    }
                    else
                    {
                        product = GetProduct(productName);
                        if(product == null)
                            throw new Exception("Couldn't find product " + productName);

                        Buy(GetProduct(productName), consumable, callback, zone);
                    }
                });
            }
            else
            {
                Buy(product, consumable, callback, zone);
            }
        }

		/// <summary>
		/// Requests data for this single id first and starts the purchase in that callback,
		/// whatever the returned list holds.
		/// </summary>
		public static void Buy(IAPProduct product, bool consumable, DBuyResult callback, string zone = "default")
		{
            if(product == null)
                throw new NullReferenceException("product cannot be null");

            Debug.Log("Purchasing " + product.ToString());

            var dummyList = new string[]{ product.productId };
			IAP.requestProductData(dummyList, dummyList, (list) => 
			{
                ApplyItem(product, consumable, callback, zone);
			});
		}

        
        #endregion

        #region Private API

        /// <summary>
        /// zone is used only for analytics logging.
        /// </summary>
        private static void ApplyItem(IAPProduct product, bool consumable, DBuyResult callback, string zone = "")
		{
			Debug.Log("PRODUCT: " + product.productId);
            
            System.Action<bool, string, string> result = (bool r, string errorOrReceipt, string signature) =>
            {
                if (r)
                {
                    var orderId = string.Empty;

                    // The receipt is parsed as JSON only to read orderId. If the key is missing,
                    // orderId stays empty and analytics is skipped.
                    var jsonReceipt = MiniJson.JsonDecode(errorOrReceipt) as Hashtable;
                    if (jsonReceipt.ContainsKey("orderId"))
                    {
                        orderId = jsonReceipt["orderId"].ToString();
                    }

                    // The caller hears nothing until the check calls back.
                    checkPaymentFunction(product, errorOrReceipt, signature, (checkingResult) =>
                    {
                        Debug.LogFormat("[LogIAP] {0} : {1} {2}", product.productId, product.price, product.currencyCode);

                        if (checkingResult)
                        {
                            // Analytics is logged only in non-debug builds and only when an order
                            // id was found.
                            if (!Debug.isDebugBuild && orderId != string.Empty)
                            {
                                SGAnalytics.LogIAP(product, orderId, zone);
                            }

                            callback(true, product, errorOrReceipt, signature);
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("Cheating IAP attempt with {0}", product));
                            callback(false, product, "Spoofed transaction", null);
                        }
                    });
                }
                else
                {
                    // For a consumable that the store reports as already owned, the owned copy is
                    // consumed, but this attempt is still reported as a failure carrying the
                    // store's message.
                    if (consumable && errorOrReceipt.IndexOf("Item Already Owned") >= 0)
                    {
                        GoogleIAB.consumeProduct(product.productId);

                        callback(false, product, errorOrReceipt, string.Empty);
                    }
                    else
                    {
                        callback(false, product, errorOrReceipt, string.Empty);
                    }
                }
            };

            // The consumable flag picks which purchase call is made; the same result handler
            // serves both.
            if (consumable)
            {
                IAP.purchaseConsumableProduct(product.productId, result);
            }
            else
            {
                IAP.purchaseNonconsumableProduct(product.productId, result);
            }
            
        }

        public static void RestoreTransactions(DRestoreResult callback)
        {
            
        }

		#endregion

        /// <summary>
        /// Builds an RSA provider from the configured PEM public key and copies its public part
        /// through XML into a new provider. It then verifies the base64-decoded signature against
        /// an SHA-1 hash of the UTF-8 receipt bytes.
        /// </summary>
        private static void VerifyAndroid(IAPProduct product, string storeReceipt, string storeSignature, System.Action<bool> callback)
        {
            var rsaProvider = PEMKeyLoader.CryptoServiceProviderFromPublicKeyInfo(SGCenter.instance.iapSettings.androidPublicKey);

            string xmlKey = rsaProvider.ToXmlString(false);

            var verified = false;
            // Bad base64 or a key that cannot be loaded throws here; the exception is logged and
            // verified stays false.
            try
            { 
                var rsaDef = new RSACryptoServiceProvider();
                rsaDef.FromXmlString(xmlKey);
                
                byte[] Signature = Convert.FromBase64String(storeSignature);
                var sha1 = new SHA1Managed();
                byte[] data = Encoding.UTF8.GetBytes(storeReceipt);

                verified = rsaDef.VerifyData(data, sha1, Signature);
            }
            catch (Exception ex)
            {
                Debug.LogError("Error in SGIAP.VerifyGoogle(): " + ex.Message + " " + ex.StackTrace);
            }

            // Runs exactly once, with false for any failure, so ApplyItem always gets an answer.
            callback(verified);
        }
    }
}
