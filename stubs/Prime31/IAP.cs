// Stands in for Prime31's billing (IAP, GoogleIAB, GoogleIABManager, IAPProduct): no store is reachable,
// so product requests answer null and every purchase fails, unless a test sets StoreProducts / PurchaseReceipt.
using System;
using System.Collections.Generic;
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
        // Test hooks: the store's catalogue (null: store unreachable), and the receipt and signature a
        // purchase answers with (null: the purchase fails).
        public static List<IAPProduct> StoreProducts;
        public static string PurchaseReceipt;
        public static string PurchaseSignature;

        public static void init(string androidPublicKey)
        {
            if (StoreProducts != null)
                GoogleIABManager.RaiseBillingSupported();
            else
                GoogleIABManager.RaiseBillingNotSupported("Billing service unavailable");
        }

        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            if (StoreProducts == null)
                completionHandler(null);
            else
                completionHandler(StoreProducts.Where(p => androidSkus.Contains(p.productId)).ToList());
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
                completionHandler(false, "Purchase failed: billing unavailable", null);
            else
                completionHandler(true, PurchaseReceipt, PurchaseSignature);
        }
    }

    public static class GoogleIAB
    {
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
