// Stands in for DalriVex.Center's SGAnalytics (analytics service): every call is written to the log.
using System.Linq;
using Prime31;
using UnityEngine;

namespace DalriVex.Center
{
    public static class SGAnalytics
    {
        public class CustomDimension
        {
            public CustomDimension(int index, string value)
            {
                Index = index;
                Value = value;
            }

            public int Index { get; private set; }
            public string Value { get; private set; }
        }

        // Sent with the next call only.
        public static CustomDimension[] NextCallCustomDimensions;

        public static void LogEvent(string category, string action, string label = null, long value = 0)
        {
            Write(string.Format("event {0}/{1}/{2}/{3}", category, action, label, value));
        }

        public static void LogEvent(string category, string action, long value)
        {
            LogEvent(category, action, null, value);
        }

        public static void LogScreen(string screen)
        {
            Write("screen " + screen);
        }

        public static void LogError(string description, bool isFatal = true)
        {
            Write((isFatal ? "fatal error " : "error ") + description);
        }

        public static void LogIAP(IAPProduct product, string orderId, string zone)
        {
            Write(string.Format("iap {0} {1} {2} order {3} zone {4}", product.productId, product.price, product.currencyCode, orderId, zone));
        }

        static void Write(string line)
        {
            if (NextCallCustomDimensions != null)
                line += " [" + string.Join(", ", NextCallCustomDimensions.Select(d => d.Index + "=" + d.Value)) + "]";
            NextCallCustomDimensions = null;
            Debug.Log("[SGAnalytics] " + line);
        }
    }
}
