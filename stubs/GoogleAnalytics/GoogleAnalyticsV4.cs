// Stand-in for the Google Analytics plugin (GoogleAnalyticsV4 and its hit builders), not the
// service: the component keeps every hit it was sent, in order, in Sent, and logs one line per hit.
using System.Collections.Generic;
using Stubs;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public readonly List<string> Sent = new List<string>();

    public void StartSession()
    {
        this.send("StartSession");
    }

    public void StopSession()
    {
        this.send("StopSession");
    }

    public void LogEvent(EventHitBuilder builder)
    {
        this.send("Event" + builder);
    }

    public void LogScreen(AppViewHitBuilder builder)
    {
        this.send("Screen" + builder);
    }

    public void LogTiming(TimingHitBuilder builder)
    {
        this.send("Timing" + builder);
    }

    public void LogException(string exceptionDescription, bool isFatal)
    {
        this.send("Exception " + exceptionDescription + " fatal=" + isFatal);
    }

    public void LogItem(ItemHitBuilder builder)
    {
        this.send("Item" + builder);
    }

    public void LogTransaction(TransactionHitBuilder builder)
    {
        this.send("Transaction" + builder);
    }

    private void send(string hit)
    {
        Hits.Record(this.Sent, "Google Analytics", hit);
    }
}

/// <summary>
/// A hit's fields, custom dimensions and metrics included; set fields stay until set again.
/// </summary>
public abstract class HitBuilder<T> where T : HitBuilder<T>
{
    private readonly Dictionary<string, object> fields = new Dictionary<string, object>();

    public T SetCustomDimension(int dimensionNumber, string value)
    {
        return this.Set("dimension" + dimensionNumber, value);
    }

    public T SetCustomMetric(int metricNumber, string value)
    {
        return this.Set("metric" + metricNumber, value);
    }

    protected T Set(string field, object value)
    {
        this.fields[field] = value;
        return (T)this;
    }

    public override string ToString()
    {
        return Hits.Format(this.fields);
    }
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    public EventHitBuilder SetEventCategory(string eventCategory) { return this.Set("category", eventCategory); }

    public EventHitBuilder SetEventAction(string eventAction) { return this.Set("action", eventAction); }

    public EventHitBuilder SetEventLabel(string eventLabel) { return this.Set("label", eventLabel); }

    public EventHitBuilder SetEventValue(long eventValue) { return this.Set("value", eventValue); }
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
    public AppViewHitBuilder SetScreenName(string screenName) { return this.Set("screen", screenName); }
}

public class TimingHitBuilder : HitBuilder<TimingHitBuilder>
{
    public TimingHitBuilder SetTimingCategory(string timingCategory) { return this.Set("category", timingCategory); }

    public TimingHitBuilder SetTimingInterval(long timingInterval) { return this.Set("interval", timingInterval); }

    public TimingHitBuilder SetTimingName(string timingName) { return this.Set("name", timingName); }

    public TimingHitBuilder SetTimingLabel(string timingLabel) { return this.Set("label", timingLabel); }
}

public class ItemHitBuilder : HitBuilder<ItemHitBuilder>
{
    public ItemHitBuilder SetTransactionID(string transactionID) { return this.Set("transaction", transactionID); }

    public ItemHitBuilder SetName(string name) { return this.Set("name", name); }

    public ItemHitBuilder SetSKU(string sku) { return this.Set("sku", sku); }

    public ItemHitBuilder SetPrice(double price) { return this.Set("price", price); }

    public ItemHitBuilder SetCategory(string category) { return this.Set("category", category); }

    public ItemHitBuilder SetQuantity(long quantity) { return this.Set("quantity", quantity); }
}

public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
    public TransactionHitBuilder SetTransactionID(string transactionID) { return this.Set("transaction", transactionID); }

    public TransactionHitBuilder SetAffiliation(string affiliation) { return this.Set("affiliation", affiliation); }

    public TransactionHitBuilder SetRevenue(double revenue) { return this.Set("revenue", revenue); }

    public TransactionHitBuilder SetTax(double tax) { return this.Set("tax", tax); }

    public TransactionHitBuilder SetShipping(double shipping) { return this.Set("shipping", shipping); }

    public TransactionHitBuilder SetCurrencyCode(string currencyCode) { return this.Set("currency", currencyCode); }
}
