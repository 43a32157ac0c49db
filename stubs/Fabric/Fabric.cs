// Stand-in for Fabric's Answers and Crashlytics (Fabric.Answers, Fabric.Crashlytics), not the
// services: every call is kept, in order, in Sent, and logged in one line.
namespace Fabric.Answers
{
    using System.Collections.Generic;
    using Stubs;

    public static class Answers
    {
        public static readonly List<string> Sent = new List<string>();

        public static void LogPurchase(decimal? itemPrice = null, string currency = null, bool? success = null, string itemName = null, string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
        {
            Hits.Record(Sent, "Answers", "LogPurchase " + Hits.Convert(itemPrice) + " " + currency + " success=" + success + " " + itemName + " " + itemType + " " + itemId + Hits.Format(customAttributes));
        }

        public static void LogStartCheckout(decimal? totalPrice = null, string currency = null, int? itemCount = null, Dictionary<string, object> customAttributes = null)
        {
            Hits.Record(Sent, "Answers", "LogStartCheckout " + Hits.Convert(totalPrice) + " " + currency + " items=" + itemCount + Hits.Format(customAttributes));
        }

        public static void LogAddToCart(decimal? itemPrice = null, string currency = null, string itemName = null, string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
        {
            // Only the item name, type and custom attributes are recorded; Answers itself also
            // takes the price, currency and item id.
            Hits.Record(Sent, "Answers", "LogAddToCart " + itemName + " " + itemType + Hits.Format(customAttributes));
        }

        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            Hits.Record(Sent, "Answers", "LogCustom " + eventName + Hits.Format(customAttributes));
        }
    }
}

namespace Fabric.Crashlytics
{
    using System.Collections.Generic;
    using Stubs;

    public static class Crashlytics
    {
        public static readonly List<string> Sent = new List<string>();

        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            // The stack trace is dropped here, unlike Crashlytics, which records it.
            Hits.Record(Sent, "Crashlytics", "RecordCustomException " + name + " " + reason);
        }
    }
}
