// Stand-in for Firebase Analytics (Firebase.Analytics), not the service: it keeps every call it
// was sent, in order, in Sent, and logs one line per call.
namespace Firebase.Analytics
{
    using System.Collections.Generic;
    using System.Linq;
    using Stubs;

    public class Parameter
    {
        private readonly string text;

        public Parameter(string parameterName, string parameterValue)
        {
            this.text = parameterName + ":string=" + parameterValue;
        }

        public Parameter(string parameterName, long parameterValue)
        {
            this.text = parameterName + ":long=" + parameterValue;
        }

        public Parameter(string parameterName, double parameterValue)
        {
            this.text = parameterName + ":double=" + Hits.Convert(parameterValue);
        }

        public override string ToString()
        {
            return this.text;
        }
    }

    public static class FirebaseAnalytics
    {
        public const string EventAppOpen = "app_open";
        public const string EventCheckoutProgress = "checkout_progress";
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventPresentOffer = "present_offer";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string EventTutorialBegin = "tutorial_begin";
        public const string EventTutorialComplete = "tutorial_complete";
        public const string EventViewItemList = "view_item_list";
        public const string ParameterCheckoutOption = "checkout_option";
        public const string ParameterCheckoutStep = "checkout_step";
        public const string ParameterCurrency = "currency";
        public const string ParameterItemCategory = "item_category";
        public const string ParameterItemId = "item_id";
        public const string ParameterItemName = "item_name";
        public const string ParameterQuantity = "quantity";
        public const string ParameterTransactionId = "transaction_id";
        public const string ParameterValue = "value";
        public const string ParameterVirtualCurrencyName = "virtual_currency_name";

        public static readonly List<string> Sent = new List<string>();

        public static void SetUserId(string userId)
        {
            Hits.Record(Sent, "Firebase", "SetUserId " + userId);
        }

        public static void SetUserProperty(string name, string property)
        {
            Hits.Record(Sent, "Firebase", "SetUserProperty " + name + "=" + property);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, long parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        /// <summary>
        /// Any event name is recorded here, unlike Firebase Analytics, which checks names and does
        /// not log events with invalid ones.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Hits.Record(Sent, "Firebase", "LogEvent " + name + string.Concat(parameters.Select(p => " " + p)));
        }
    }
}
