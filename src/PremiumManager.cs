using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The premium catalog, the current offers and the player's gems. The catalog and the offers come
/// from the game's server, which is not part of this code: SetInventory, SetPromotion and
/// SetDailyReward hand its answers in. The remaining times count down with the game's time.
/// </summary>
public static class PremiumManager
{
    /// <summary>
    /// A product of the catalog. The price is in the product's own currency: Kreds for gem
    /// packages and deals, gems for items.
    /// </summary>
    public class Product
    {
        public string Name;
        public int Price;
        public int Reward;
        public List<string> Items = new List<string>();
        public int Multi = 1;
        public string DisplayName;
        public string Description;
        public string LocaKey;

        /// <summary>
        /// The badge text and the badge color as six hex digits, separated by '|'.
        /// </summary>
        public string BadgeAndColor;
    }

    private static Dictionary<string, Product> products = new Dictionary<string, Product>();

    private static Dictionary<string, BoosterPackTemplate> boosterPacks = new Dictionary<string, BoosterPackTemplate>();

    private static string promotionType;

    private static float promotionEndTime;

    private static float dailyRewardEndTime;

    public static int InventoryVersion { get; private set; }

    public static int CurrentPremiumCurrency { get; set; }

    public static long LastOrderId { get; set; }

    public static List<string> CurrentPromotedProducts { get; private set; } = new List<string>();

    public static string CurrentDailyReward { get; private set; }

    /// <summary>
    /// Gets the type of the current promotion, empty while no product is promoted or no list is set.
    /// </summary>
    public static string CurrentPromotionType
    {
        get
        {
            return CurrentPromotedProducts != null && CurrentPromotedProducts.Count > 0 ? promotionType : string.Empty;
        }
    }

    public static float CurrentRemainingPromotionTime
    {
        get
        {
            return Math.Max(0, promotionEndTime - Time.time);
        }
    }

    public static float CurrentRemainingDailyRewardTime
    {
        get
        {
            return Math.Max(0, dailyRewardEndTime - Time.time);
        }
    }

    /// <summary>
    /// Replaces the catalog and its booster packs, which raises the inventory version.
    /// </summary>
    public static void SetInventory(IEnumerable<Product> catalog, IEnumerable<BoosterPackTemplate> packs)
    {
        products = catalog.ToDictionary(product => product.Name);
        boosterPacks = packs.ToDictionary(pack => pack.Name);
        InventoryVersion++;
    }

    public static void SetPromotion(string type, List<string> promotedProducts, float duration)
    {
        promotionType = type;
        CurrentPromotedProducts = promotedProducts;
        promotionEndTime = Time.time + duration;
    }

    /// <summary>
    /// The daily reward's deal string: product name, fallback name, icon path and bonus key or
    /// amount, separated by '|'.
    /// </summary>
    public static void SetDailyReward(string dealString, float duration)
    {
        CurrentDailyReward = dealString;
        dailyRewardEndTime = Time.time + duration;
    }

    public static int GetProductPrice(string productName)
    {
        return getProduct(productName).Price;
    }

    public static int GetProductReward(string productName)
    {
        return getProduct(productName).Reward;
    }

    public static List<string> GetProductItems(string productName)
    {
        return getProduct(productName).Items;
    }

    public static int GetProductMulti(string productName)
    {
        return getProduct(productName).Multi;
    }

    public static string GetProductDisplayName(string productName)
    {
        return getProduct(productName).DisplayName;
    }

    public static string GetProductDescription(string productName)
    {
        return getProduct(productName).Description;
    }

    public static string GetProductLocaKey(string productName)
    {
        return getProduct(productName).LocaKey;
    }

    public static string GetProductBadgeAndColor(string productName)
    {
        return getProduct(productName).BadgeAndColor;
    }

    /// <summary>
    /// The product's items, counted by name.
    /// </summary>
    public static Dictionary<string, int> CountPremiumItemsInPackage(string productName)
    {
        return GetProductItems(productName).GroupBy(item => item).ToDictionary(item => item.Key, item => item.Count());
    }

    /// <summary>
    /// The sum of the gem prices of the product's items.
    /// </summary>
    public static int CalcPackageWorthInGems(string productName)
    {
        return GetProductItems(productName).Sum(item => GetProductPrice(item));
    }

    public static BoosterPackTemplate GetBoosterPackForItem(string itemName)
    {
        BoosterPackTemplate pack;
        return itemName != null && boosterPacks.TryGetValue(itemName, out pack) ? pack : null;
    }

    /// <summary>
    /// A product the catalog does not hold has no figures and no items.
    /// </summary>
    private static Product getProduct(string productName)
    {
        Product product;
        return productName != null && products.TryGetValue(productName, out product) ? product : new Product { Name = productName };
    }
}
