// Stands in for Prime31's billing (IAP, GoogleIAB, GoogleIABManager, IAPProduct): the store is reachable and lists
// the asked-for products of its catalogue (store.txt: id, price, currency, shown price); every purchase answers unpaid unless a
// test sets PurchaseReceipt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Prime31
{
    public class IAPProduct
    {
        public string productId;
        public string price;
        public string currencyCode;
        public string displayPrice;

        public override string ToString()
        {
            return string.Format("<IAPProduct> productId: {0}, price: {1} {2}, displayPrice: {3}", productId, price, currencyCode, displayPrice);
        }
    }

    public static class IAP
    {
        // Test hook: the receipt and signature a purchase answers with (null: not paid).
        public static string PurchaseReceipt;
        public static string PurchaseSignature;

        static readonly List<IAPProduct> catalogue = Catalogue();

        static List<IAPProduct> Catalogue()
        {
            using (var reader = new StreamReader(typeof(IAP).Assembly.GetManifestResourceStream("store.txt")))
                return reader.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => !l.StartsWith("#")).Select(l => l.Split(' ')).Where(p => p.Length == 4).Select(p => new IAPProduct
                {
                    productId = p[0],
                    price = p[1],
                    currencyCode = p[2],
                    displayPrice = p[3]
                }).ToList();
        }

        /// <summary>
        /// androidPublicKey is ignored, and billingSupportedEvent fires at once inside this call.
        /// The real plugin reports later through its events.
        /// </summary>
        public static void init(string androidPublicKey)
        {
            GoogleIABManager.RaiseBillingSupported();
        }

        /// <summary>
        /// Only androidSkus is matched; iosProductIdentifiers is ignored. The handler runs inside
        /// this call.
        /// </summary>
        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            completionHandler(catalogue.Where(p => androidSkus.Contains(p.productId)).ToList());
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string, string> completionHandler)
        {
            Purchase(productId, completionHandler);
        }

        public static void purchaseNonconsumableProduct(string productId, Action<bool, string, string> completionHandler)
        {
            Purchase(productId, completionHandler);
        }

        static void Purchase(string productId, Action<bool, string, string> completionHandler)
        {
            Debug.Log("[IAP] purchase " + productId + (PurchaseReceipt == null ? ": not paid" : ": paid"));
            if (PurchaseReceipt == null)
                completionHandler(false, "Purchase not paid", null);
            else
                completionHandler(true, PurchaseReceipt, PurchaseSignature);
        }
    }

    public static class GoogleIAB
    {
        /// <summary>
        /// Only logs. No consume success or failure event is ever raised.
        /// </summary>
        public static void consumeProduct(string sku)
        {
            Debug.Log("[GoogleIAB] consume " + sku);
        }
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;

        internal static void RaiseBillingSupported()
        {
            if (billingSupportedEvent != null)
                billingSupportedEvent();
        }

        internal static void RaiseBillingNotSupported(string error)
        {
            if (billingNotSupportedEvent != null)
                billingNotSupportedEvent(error);
        }
    }
}
