// Stand-in for the store and ad platform, not the platform: billing and ads are not rebuilt. No ad
// is available, no store price is known and every purchase answers unpaid, unless a test's own
// call says otherwise.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlatformManager
{
    private readonly Dictionary<string, KeyValuePair<long, string>> storePrices = new Dictionary<string, KeyValuePair<long, string>>();

    private readonly HashSet<string> adPlacements = new HashSet<string>();

    private long lastOrderId;

    /// <summary>
    /// Whether the store answers purchases as paid; only a test sets it.
    /// </summary>
    public bool PurchasesPaid;

    /// <summary>
    /// Gives the store's price of a product, in millionths of the currency unit; only a test calls it.
    /// </summary>
    public void SetStorePrice(string productId, long price, string currency)
    {
        this.storePrices[productId] = new KeyValuePair<long, string>(price, currency);
    }

    /// <summary>
    /// Makes an ad available for the placement; only a test calls it.
    /// </summary>
    public void SetAdAvailable(string placement)
    {
        this.adPlacements.Add(placement);
    }

    public bool IsAdAvailableForPlacement(string placement)
    {
        return this.adPlacements.Contains(placement);
    }

    public string GetCurrency(string productId)
    {
        KeyValuePair<long, string> price;
        return this.storePrices.TryGetValue(productId, out price) ? price.Value : null;
    }

    public long GetPrice(string productId)
    {
        KeyValuePair<long, string> price;
        return this.storePrices.TryGetValue(productId, out price) ? price.Key : 0;
    }

    /// <summary>
    /// Buys the product: a paid answer calls onPaid with the order's id, an unpaid one nothing.
    /// </summary>
    public void Purchase(string productId, Action<long> onPaid)
    {
        if (!this.PurchasesPaid)
        {
            Debug.Log("Store: purchase of " + productId + " not paid");
            return;
        }
        onPaid(++this.lastOrderId);
    }
}
