// Stand-in for the Facebook SDK's app events (Facebook.Unity), not the service: Init succeeds at
// once; every event is kept, in order, in Sent, and logged in one line.
namespace Facebook.Unity
{
    using System.Collections.Generic;
    using Stubs;

    public delegate void InitDelegate();

    public static class FB
    {
        public static readonly List<string> Sent = new List<string>();

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Hits.Record(Sent, "Facebook", "ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Hits.Record(Sent, "Facebook", "LogAppEvent " + logEvent + Hits.Format(parameters));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Hits.Record(Sent, "Facebook", "LogPurchase " + Hits.Convert(logPurchase) + " " + currency + Hits.Format(parameters));
        }
    }
}
