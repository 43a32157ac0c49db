/*
 * Fixed catalog data for the example. Program hands Products and BoosterPacks to
 * PremiumManager.SetInventory before the gem shop is created. When it switches promotions, it
 * looks up Promoted to find the product each promotion shows.
 */
using System.Collections.Generic;

/// <summary>
/// A small catalog of the example's own, as the game's server would send it: the five gem
/// packages, the deals, the daily rewards and the items with their booster packs.
/// </summary>
public static class Catalog
{
    /// <summary>
    /// Other code looks products up by Name. Items may repeat a name, and BundleContext counts
    /// Items, so StarterBundle's SpeedBooster plus two ClickToken entries make a bundle of 3.
    /// BadgeAndColor joins a label and a color code with a pipe. CommunityLink's Items hold three
    /// strings that are not product names.
    /// </summary>
    public static readonly List<PremiumManager.Product> Products = new List<PremiumManager.Product>
    {
        new PremiumManager.Product { Name = "GemPackageTier1", Price = 100, Reward = 50 },
        new PremiumManager.Product { Name = "GemPackageTier2", Price = 200, Reward = 110, BadgeAndColor = "Popular|FF8800" },
        new PremiumManager.Product { Name = "GemPackageTier3", Price = 500, Reward = 300 },
        new PremiumManager.Product { Name = "GemPackageTier4", Price = 1000, Reward = 650, BadgeAndColor = "Best value|22AA44" },
        new PremiumManager.Product { Name = "GemPackageTier5", Price = 2000, Reward = 1400 },
        new PremiumManager.Product { Name = "StarterBundle", Price = 500, Reward = 200, DisplayName = "Starter Bundle", Items = { "SpeedBooster", "ClickToken", "ClickToken" } },
        new PremiumManager.Product { Name = "BoosterPackage", Price = 150, DisplayName = "Booster Package", Items = { "SpeedBooster", "SpeedBooster", "ClickToken" } },
        new PremiumManager.Product { Name = "CommunityLink", DisplayName = "Join the community", Items = { "https://community.example/forum", "Visit us", "Open" } },
        new PremiumManager.Product { Name = "SaleBoosters", Price = 30, DisplayName = "Booster sale", Items = { "PremiumBoosters" } },
        new PremiumManager.Product { Name = "ClickSmallBundle", Price = 120, Items = { "ClickToken" } },
        new PremiumManager.Product { Name = "DailyFree", Reward = 25 },
        new PremiumManager.Product { Name = "DailyVideo", Reward = 10 },
        new PremiumManager.Product { Name = "DailyRate", Reward = 50 },
        new PremiumManager.Product { Name = "ClickToken", Price = 30 },
        new PremiumManager.Product { Name = "SpeedBooster", Price = 80 },
    };

    public static readonly List<BoosterPackTemplate> BoosterPacks = new List<BoosterPackTemplate>
    {
        new BoosterPackTemplate { Name = "ClickToken", TokenIcon = "ClickTokenIcon" },
        new BoosterPackTemplate { Name = "SpeedBooster", TokenIcon = "SpeedBoosterIcon" },
    };

    /// <summary>
    /// Keys are the promotion types that Program passes to PremiumManager.SetPromotion. Each value
    /// is the one product that promotion lists, and each value names an entry of Products.
    /// </summary>
    public static readonly Dictionary<string, string> Promoted = new Dictionary<string, string>
    {
        { "PremiumPackage", "BoosterPackage" },
        { "WebLink", "CommunityLink" },
        { "Sale", "SaleBoosters" },
    };
}
