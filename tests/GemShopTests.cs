/*
 * Checks the premium shop context that Ingame builds, reached through its MetaContext, against a
 * fixed catalog loaded into PremiumManager. Each test starts from 40 gems, no promotion and no
 * daily reward. Helpers push a promotion or daily reward through PremiumManager and run one frame
 * so the shop rebuilds its deal before it is read. Results come from deal objects, shop flags and
 * the gem balance, and from the hits, opened URLs and evaluated scripts that the analytics and
 * Application types record. Some tests edit catalog entries or remote constants in place before
 * promoting.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using Lean;
using MIDEVIA;
using UnityEngine;
using Xunit;

/// <summary>
/// The gem shop that Ingame creates, fed with a catalog as the game's server would send it.
/// </summary>
public class GemShopTests : SceneTest
{
    /// <summary>
    /// Entries are product(name, price, reward, badge, items). The badge is text, a bar, then a
    /// color, and 'Popular|FF8800', 'New|' and '|12' cover a valid, an empty and a short color.
    /// Items list other products whose worth adds up, or for some families a link, labels or the
    /// view a sale opens. Tests may change an entry's Reward or Multi in place.
    /// </summary>
    private readonly List<PremiumManager.Product> catalog = new List<PremiumManager.Product>
    {
        product("GemPackageTier1", 100, 50), product("GemPackageTier2", 200, 110, "Popular|FF8800"), product("GemPackageTier3", 500, 300, "New|"),
        product("GemPackageTier4", 1000, 650, "|12"), product("GemPackageTier5", 2000, 1010),
        product("StarterBundle", 500, 200, null, "SpeedBooster", "ClickToken", "ClickToken"), product("SpeedBooster", 80, 0), product("ClickToken", 30, 0),
        product("BoosterPackage", 150, 0, null, "SpeedBooster", "SpeedBooster", "ClickToken"), product("TwoTokens", 60, 0, null, "ClickToken", "ClickToken"),
        product("Community", 0, 0, null, "https://community.example", "Visit", "Open"), product("EventSiege", 0, 0, null, "ClickToken"),
        product("SaleGems", 0, 0, null, "IAP"), product("SalePrice", 30, 0, null, "ResetPopup"), product("SaleReward", 0, 25, null, "PremiumBoosters"),
        product("SaleDynasty", 0, 0, null, "DynastyTab"), product("ClickSmallBundle", 120, 0, null, "ClickToken"), product("ClickLarge2Bundle", 300, 0, null, "ClickToken"),
        product("Worthless", 100, 0), product("AlmostWorth", 500, 255), product("FastForward12", 0, 0), product("BonusLoreEvent2", 0, 0),
        product("DailyFree", 0, 25), product("DailyVideo", 0, 10), product("DailyRate", 0, 50)
    };

    private readonly MetaContext meta;

    private readonly IAPPopupContext shop;

    public GemShopTests()
    {
        // Sent is static while xUnit builds a new instance for each test, so each test begins with
        // no recorded hits.
        FirebaseAnalytics.Sent.Clear();
        new GameObject("Localization").AddComponent<LeanLocalization>();
        GameObject updater = new GameObject("Updater");
        updater.AddComponent<GoogleAnalyticsV4>();
        updater.AddComponent<Updater>();
        // The 40-gem balance underlies later gaps: a 120-gem item is 80 short, and with no item
        // the gap is -40.
        PremiumManager.CurrentPremiumCurrency = 40;
        PremiumManager.SetPromotion(null, new List<string>(), 0);
        PremiumManager.SetDailyReward(null, 0);
        // The one template gives ClickToken the icon name ClickTokenIcon, from which bundle names
        // such as 'Small bundle of ClickTokenIcon' are built.
        PremiumManager.SetInventory(catalog, new[] { new BoosterPackTemplate { Name = "ClickToken", TokenIcon = "ClickTokenIcon" } });
        meta = new GameObject("Ingame").AddComponent<Ingame>().MetaContext;
        shop = meta.IAPPopupContext;
    }

    private static PremiumManager.Product product(string name, int price, int reward, string badge = null, params string[] items)
    {
        return new PremiumManager.Product { Name = name, Price = price, Reward = reward, BadgeAndColor = badge, Items = items.ToList() };
    }

    /// <summary>
    /// Promotes one product for duration seconds (36000 by default, ten hours) and runs a frame so
    /// the shop rebuilds its deal. The cast then throws if another deal type was built, and a null
    /// deal comes back as null.
    /// </summary>
    private T promote<T>(string type, string productName, float duration = 36000) where T : IAPPopupContext.SpecialDeal
    {
        PremiumManager.SetPromotion(type, new List<string> { productName }, duration);
        Host.RunFrame(0.02f);
        return (T)shop.CurrentSpecialDeal;
    }

    /// <summary>
    /// A daily deal string is product|name|icon|reward or bonus. It runs for 72000 s, twenty hours,
    /// and one frame lets the shop read it.
    /// </summary>
    private void daily(string deal)
    {
        PremiumManager.SetDailyReward(deal, 72000);
        Host.RunFrame(0.02f);
    }

    [Fact]
    public void GemPackagesShowTheirFiguresBadgesAndBonusAgainstTierOne()
    {
        Host.RunFrame(0.02f);
        IAPPopupContext.GemPackageEntry tier2 = shop.GemPackages[1];
        // Bonus is measured against tier one's rate of 50 gems per 100 price. Tier two should give
        // 100 for 200, so 110 is 0.1; tier four's 650 against 500 is 0.3; tier five's 1010 against
        // 1000 is expected as 0.
        Assert.Equal(new[] { 0, 0.1, 0.2, 0.3, 0 }, shop.GemPackages.Select(pack => pack.FreePercent));
        Assert.Equal(200, tier2.Price);
        Assert.Equal(110, tier2.RewardAmount);
        Assert.Equal("Popular", tier2.ExtraBadge);
        // The hex after the bar is read as RGB: FF gives 1, 88 gives 136/255 and 00 gives 0.
        Assert.Equal(new Color(1, 0x88 / 255f, 0), tier2.BadgeColor);

        // Editing the product object alone leaves 0.1 after a frame; only a fresh SetInventory
        // makes 150 against 100 read as 0.5.
        catalog[1].Reward = 150;
        Host.RunFrame(0.02f);
        Assert.Equal(0.1, tier2.FreePercent);
        PremiumManager.SetInventory(catalog, new BoosterPackTemplate[0]);
        Host.RunFrame(0.02f);
        Assert.Equal(0.5, tier2.FreePercent);
    }

    [Fact]
    public void BadgeColorsNeedSixHexDigitsAndEmptyBadgesAreSkipped()
    {
        // This color is expected when the part after the bar is not six hex digits ('New|' has
        // none, '|12' has two). No frame runs first, so the packages already exist once Ingame is
        // created.
        Color fallback = new Color(77.0f / 255.0f, 107.0f / 255.0f, 196.0f / 255.0f);

        Assert.Equal("New", shop.GemPackages[2].ExtraBadge);
        Assert.Equal(fallback, shop.GemPackages[2].BadgeColor);
        Assert.Null(shop.GemPackages[3].ExtraBadge);
        Assert.Equal(fallback, shop.GemPackages[3].BadgeColor);
    }

    [Fact]
    public void KredsPackagePromotionBecomesADealWithItsBundleAndWorth()
    {
        IAPPopupContext.KredsPackageDeal deal = promote<IAPPopupContext.KredsPackageDeal>("KredsPackage", "StarterBundle");

        Assert.Equal("KredsPackage", deal.DealType);
        Assert.Equal("Starter Bundle", deal.HeaderText);
        Assert.Equal("3x boosters to start with", deal.Description);
        Assert.Equal("Sprites/ABTestPremiumSaleOnScreenOffer", deal.Icon);
        Assert.Equal(3, deal.Bundle.Value);
        // The three items are worth 80 + 30 + 30 = 140. With the 200 reward the total is 340, and
        // against tier one's 250 gems for a 500 price that is 0.36 free.
        Assert.Equal(140, deal.PackageWorth);
        Assert.Equal(340, deal.TotalWorth);
        Assert.Equal(0.36, deal.FreePercent);
        Assert.Equal("ForFreeFormat", deal.FreeFormat);
        Assert.True(shop.PremiumPackagePromoDeal);
        Assert.Contains("LogEvent present_offer quantity:long=1 item_id:string=StarterBundle item_name:string=StarterBundle item_category:string=Promotion", FirebaseAnalytics.Sent);
    }

    [Fact]
    public void PremiumPackageWebLinkUnknownAndEmptyPromotions()
    {
        IAPPopupContext.PremiumPackageDeal package = promote<IAPPopupContext.PremiumPackageDeal>("PremiumPackage", "BoosterPackage");
        Assert.Equal("BoosterPackage", package.PurchaseItemContext.ProductName);
        // Here the items' worth, 80 + 80 + 30 = 190, is set against the gem price of 150 itself:
        // about 0.267, expected as 0.27.
        Assert.Equal(190, package.PackageWorth);
        Assert.Equal(0.27, package.FreePercent);
        Assert.True(shop.StarterpackAndBoosterPromoDeal);
        package = promote<IAPPopupContext.PremiumPackageDeal>("PremiumPackage", "TwoTokens");
        Assert.Equal("ClickToken", package.PurchaseItemContext.ProductName);
        Assert.Equal(30, package.PurchaseItemContext.FinalPrice);
        Assert.Null(package.Bundle);
        Assert.Equal(0, package.PackageWorth);

        IAPPopupContext.WebLinkDeal link = promote<IAPPopupContext.WebLinkDeal>("WebLink", "Community");
        // Address and action text are the first and third items; the button label is the product
        // name, not the second item.
        Assert.Equal(new[] { "https://community.example", "Community", "Open", "ForFreeFormat" }, new[] { link.Address, link.ButtonLabel, link.ActionButtonText, link.FreeFormat });

        // An unknown promotion type keeps the current deal object.
        Assert.Same(link, promote<IAPPopupContext.SpecialDeal>("Raffle", "TwoTokens"));
        Ingame.Instance.EventOverlayContext.UseAltVersion = true;
        Assert.Null(promote<IAPPopupContext.SpecialDeal>("PremiumPackage", "EventSiege"));
        promote<IAPPopupContext.SpecialDeal>("WebLink", "Community");
        // An empty product list and a null one both clear the deal.
        PremiumManager.SetPromotion("WebLink", new List<string>(), 0);
        Host.RunFrame(0.02f);
        Assert.Null(shop.CurrentSpecialDeal);
        promote<IAPPopupContext.SpecialDeal>("WebLink", "Community");
        PremiumManager.SetPromotion("WebLink", null, 0);
        Host.RunFrame(0.02f);
        Assert.Null(shop.CurrentSpecialDeal);
    }

    [Theory]
    [InlineData("SaleGems", "GemSale", 0.5)]
    [InlineData("SalePrice", "PriceDiscountFormat", 0.7)]
    [InlineData("SaleReward", "ForFreeFormat", 0.25)]
    public void SaleFreePercentComesFromItsPopupPriceOrReward(string productName, string format, double freePercent)
    {
        // The item names the popup a sale opens. The cases pair a gem sale with 0.5, a price of 30
        // with 0.7 and a reward of 25 with 0.25, checked to three decimals.
        IAPPopupContext.Sale sale = promote<IAPPopupContext.Sale>("Sale", productName);

        Assert.Equal(format, sale.FreeFormat);
        Assert.Equal(freePercent, sale.FreePercent, 3);
        Assert.Equal("Sale", sale.HeaderText);
    }

    [Fact]
    public void PackageWorthFloorsSmallBonusesAndMarksWorthlessPackagesAsLimited()
    {
        IAPPopupContext.KredsPackageDeal deal = promote<IAPPopupContext.KredsPackageDeal>("KredsPackage", "AlmostWorth");
        // 255 against the 250 that tier one gives for 500 is a 2% bonus, expected as 0.
        Assert.Equal(0, deal.FreePercent);
        Assert.Equal("ForFreeFormat", deal.FreeFormat);

        deal = promote<IAPPopupContext.KredsPackageDeal>("KredsPackage", "Worthless");
        // With no reward and no items the worth is 0, shown as a limited offer with FreePercent 1.
        Assert.Equal("LimitedOffer", deal.FreeFormat);
        Assert.Equal(1, deal.FreePercent);
    }

    [Theory]
    [InlineData("FastForward12", 2, "true", "2 speed", "Play at 2 (2)", null)]
    [InlineData("FastForward12", 3, "true", "Triple speed", "Play at 3x (triple)", "3x")]
    [InlineData("FastForward12", 3, "false", "Triple speed", "Play at triple (x3) (triple)\n", null)]
    [InlineData("BonusLoreEvent2", 4, "true", "4 lore", "Lore at x4 / 4", null)]
    public void MultiplierTextsUseShortWordAndLoreForms(string productName, int multi, string newDailyDealTab, string name, string description, string multiplierText)
    {
        LeanLocalization.Instance.CurrentLanguage = "Test";
        Constants.Instance.SetRemoteValues(new Dictionary<string, string> { { "NewDailyDealTab", newDailyDealTab } });
        // Multi is set on the shared catalog entry before promoting, so the deal reads it. The
        // texts come from the Test language, and only 3 has the word form 'triple'.
        catalog.Single(p => p.Name == productName).Multi = multi;

        IAPPopupContext.SpecialDeal deal = promote<IAPPopupContext.SpecialDeal>("KredsPackage", productName);

        Assert.Equal(name, deal.LocalizedName);
        Assert.Equal(description, deal.Description);
        Assert.Equal(multiplierText, deal.MultiplierText);
    }

    [Theory]
    [InlineData("WinterBundle", "true", "Sprites/BundleOnscreenOffer")]
    [InlineData("SaleWinter", "true", "Sprites/ABTestPremiumSaleOnScreenOffer")]
    [InlineData("StarterBundle", "false", "Sprites/BundleOnscreenOffer")]
    [InlineData("IncomeEvent2", "true", "Sprites/IncomeEventOnscreenOffer")]
    [InlineData("Research_SpeedEvent", "true", "Sprites/ResearchEventOnscreenOffer")]
    [InlineData("Vendor_RevenueEvent", "true", "Sprites/MerchantEventOnscreenOffer")]
    [InlineData("BonusLoreEvent", "true", "Sprites/LoreEventOnscreenOffer")]
    [InlineData("Click_OutputEvent", "true", "Sprites/ClickEventOnscreenOffer")]
    [InlineData("FastForward", "true", "Sprites/SpeedEventOnscreenOffer")]
    [InlineData("GemSale", "true", "Sprites/GemSaleOnscreenOffer")]
    [InlineData("FreeGemsContest", "true", "Sprites/ShareScreenshotContestOnscreenOffer")]
    [InlineData("Mystery", "true", "Sprites/Deals_shopIcon")]
    public void DealIconsFollowTheProductFamily(string productName, string newIcons, string icon)
    {
        Constants.Instance.SetRemoteValues(new Dictionary<string, string> { { "NewOnScreenOfferIcons", newIcons } });

        // Most names are not in the catalog, yet a deal is expected. The icon follows the name's
        // family, and a name matching none, like Mystery, gets the shop icon.
        IAPPopupContext.SpecialDeal deal = promote<IAPPopupContext.SpecialDeal>("KredsPackage", productName);

        Assert.Equal(icon, deal.Icon);
        Assert.Equal(productName == "FastForward", shop.PromoNeedsImage);
    }

    [Fact]
    public void DailyDealNamesItsRewardWithTheDailyFormat()
    {
        daily("DailyFree|Gift|Sprites/Gift|25");

        // The fourth part, 25, is both RewardAmount and the count in the name, followed by the
        // Premium sprite tag.
        Assert.Equal("25 <sprite=\"Premium\" index=0> for free", shop.CurrentDailyDeal.LocalizedName);
        Assert.Equal("Sprites/Gift", shop.CurrentDailyDeal.Icon);
        Assert.Equal(25, shop.CurrentDailyDeal.RewardAmount);
    }

    [Theory]
    [InlineData("DailyRate|Rate us|Sprites/Star|TimeWarp", "Time Warp Time Warp for rating the game")]
    [InlineData("DailyFree|Click frenzy||ClickBonus10", "Click frenzy")]
    [InlineData("DailyGift|Gift|Sprites/Gift|25", "")]
    [InlineData("DailyRate|Rate us|Sprites/Star", null)]
    public void DailyDealBonusKindsAndFallbacks(string deal, string name)
    {
        // The rate deal spells out its TimeWarp bonus, while the free deal with ClickBonus10 keeps
        // its given name. An unknown product gives an empty name, and a missing fourth part gives
        // null.
        daily(deal);

        Assert.Equal(name, shop.CurrentDailyDeal.LocalizedName);
    }

    [Fact]
    public void DailyVideoNeedsAnAdAndFriendsKeepOnlyRateDeals()
    {
        daily("DailyVideo|Video|Sprites/Video|10");
        // A video deal stays hidden until an ad for DailyDeal is available and a frame has run.
        Assert.Null(shop.CurrentDailyDeal);
        Updater.Instance.PlatformManager.SetAdAvailable("DailyDeal");
        Host.RunFrame(0.02f);
        Assert.Equal("DailyVideo", shop.CurrentDailyDeal.ProductName);

        // With friends enabled, only rate deals are kept.
        meta.EnableFriends = true;
        daily("DailyFree|Gift|Sprites/Gift|25");
        Assert.Null(shop.CurrentDailyDeal);
        daily("DailyRate|Rate us|Sprites/Star|25");
        Assert.Equal("DailyRate", shop.CurrentDailyDeal.ProductName);
    }

    [Fact]
    public void RemainingTimeShowsOnceASecondAndTheDealBlinksTwoHoursAfterOpening()
    {
        promote<IAPPopupContext.SpecialDeal>("KredsPackage", "StarterBundle");
        Assert.Equal("10h", shop.RemainingTimeString);
        Assert.True(shop.BlinkSpecialDeal);
        // The text refreshes once a second: at 0.5 s it still reads 10h, and at about 1.1 s the
        // 35998.9 s left read 9h59min.
        RunFor(0.5f);
        Assert.Equal("10h", shop.RemainingTimeString);
        RunFor(0.6f);
        Assert.Equal("9h59min", shop.RemainingTimeString);

        // Opening the deal stops the blink, which comes back two hours later.
        shop.OnPromotionOpened();
        RunFor(1);
        Assert.False(shop.BlinkSpecialDeal);
        RunFor(7200, 100);
        Assert.True(shop.BlinkSpecialDeal);
    }

    [Fact]
    public void CountdownHidesBeyondSevenDaysAndWhenEndedAndBlinksOnlyInTheLastTwelveHours()
    {
        promote<IAPPopupContext.SpecialDeal>("KredsPackage", "StarterBundle", 8 * 24 * 3600);
        // Eight days is beyond the seven-day limit, and a half-second deal has ended after 1 s;
        // both give null.
        Assert.Null(shop.RemainingTimeString);
        promote<IAPPopupContext.SpecialDeal>("KredsPackage", "TwoTokens", 0.5f);
        RunFor(1);
        Assert.Null(shop.RemainingTimeString);

        promote<IAPPopupContext.SpecialDeal>("KredsPackage", "StarterBundle", 3 * 24 * 3600);
        RunFor(1);
        // About 259199 s remain, shown in days and hours only.
        Assert.Equal("2d23h", shop.RemainingTimeString);
        shop.OnPromotionOpened();
        // Opening stops the blink, and two hours on it stays off because more than twelve hours
        // remain.
        RunFor(7300, 100);
        Assert.False(shop.BlinkSpecialDeal);
    }

    [Fact]
    public void CrossPromoShowsAfterTheTutorialAndTheRemoteDelayAndLinksOnce()
    {
        Constants.Instance.SetRemoteValues(new Dictionary<string, string> { { "TimeToCrossPromo", "5" } });
        // The delay has passed but the tutorial is not done, so nothing shows; finishing the
        // tutorial and running one frame is enough.
        RunFor(6);
        Assert.False(shop.CrossPromoVisible);
        Ingame.Instance.CoreModel.FTUEManager.FTUECompleted = true;
        Host.RunFrame(0.02f);
        Assert.True(shop.CrossPromoVisible);

        shop.OnOpenCrossPromo();
        Assert.True(meta.CrossPromoPopup);
        shop.OnCrossPromoLink();
        Host.RunFrame(0.02f);
        // Following the link hides the promo and its popup, opens the remote URL and logs visible,
        // opened and link in that order.
        Assert.False(shop.CrossPromoVisible);
        Assert.False(meta.CrossPromoPopup);
        Assert.Equal("https://promo-link.example/crosspromo", Application.OpenedURLs.Last());
        Assert.Equal(new[] { "LogEvent CrossPromoVisible", "LogEvent CrossPromoOpened", "LogEvent CrossPromoLink" }, FirebaseAnalytics.Sent.Where(hit => hit.Contains("CrossPromo")));
    }

    [Fact]
    public void CrossPromoNeedsADelayAndStaysAwayOnceDeclined()
    {
        Ingame.Instance.CoreModel.FTUEManager.FTUECompleted = true;
        // Without a remote delay the promo does not show even with the tutorial done. Once
        // declined, it stays hidden after the delay is set.
        RunFor(6);
        Assert.False(shop.CrossPromoVisible);

        Constants.Instance.SetRemoteValues(new Dictionary<string, string> { { "TimeToCrossPromo", "5" } });
        Host.RunFrame(0.02f);
        shop.OnCrossPromoDecline();
        Host.RunFrame(0.02f);
        Assert.False(shop.CrossPromoVisible);
    }

    [Fact]
    public void NotEnoughPremiumOpensTheShopWithTheItemsNameAndGemGap()
    {
        Host.RunFrame(0.02f);
        // The name is built from the bundle size and the token's icon name.
        shop.NotEnoughPremium("ClickSmallBundle", 120);

        Assert.True(meta.IAPPopupVisible);
        Assert.Equal("Small bundle of ClickTokenIcon", shop.LastPremiumName);
        Assert.Equal(120, shop.LastPremiumPrice);
        Assert.Equal(80, shop.LastPremiumPriceDifference);
        Assert.Contains("LogEvent checkout_progress checkout_step:long=1 checkout_option:string=ClickSmallBundle", FirebaseAnalytics.Sent);

        shop.OpenIAPShop();
        // Opening the shop directly clears the name, and the gap of -40 fits a zero price against
        // 40 gems.
        Assert.Null(shop.LastPremiumName);
        Assert.Equal(-40, shop.LastPremiumPriceDifference);
    }

    [Fact]
    public void NotEnoughPremiumNamesLargeBundlesTranslatedProductsAndThePromotedItem()
    {
        shop.NotEnoughPremium("ClickLarge2Bundle", 300);
        Assert.Equal("Large bundle of ClickTokenIcon", shop.LastPremiumName);
        shop.NotEnoughPremium("StarterBundle", 500);
        Assert.Equal("Starter Bundle", shop.LastPremiumName);

        // With 10 gems the promoted item costs 30, so buying fails. The name is the promoted
        // product, TwoTokens, not ClickToken, and the gap is 20.
        PremiumManager.CurrentPremiumCurrency = 10;
        promote<IAPPopupContext.PremiumPackageDeal>("PremiumPackage", "TwoTokens").PurchaseItemContext.OnPurchaseClicked();
        Assert.Equal("TwoTokens", shop.LastPremiumName);
        Assert.Equal(20, shop.LastPremiumPriceDifference);
    }

    [Fact]
    public void OnPromotionOpenedOpensTheDailyDealTabAndTracksTheClick()
    {
        promote<IAPPopupContext.SpecialDeal>("KredsPackage", "StarterBundle");
        FirebaseAnalytics.Sent.Clear();

        shop.OnPromotionOpened();

        Assert.True(meta.ItemShopVisible);
        Assert.Equal("DailyDeal", meta.ActivePremiumTab);
        // Sent was cleared after the promotion, so the click's checkout hit is the first one.
        Assert.Equal("LogEvent checkout_progress checkout_step:long=1 checkout_option:string=StarterBundle", FirebaseAnalytics.Sent[0]);
    }

    [Fact]
    public void SalePopupsOpenTheirViews()
    {
        // Each sale's item picks the view it opens: IAP the gem popup, ResetPopup the level-up
        // popup with the item shop closed, PremiumBoosters the Boosters tab, DynastyTab the
        // MetaGame tab.
        promote<IAPPopupContext.Sale>("Sale", "SaleGems").OnPopupClicked();
        Assert.True(meta.IAPPopupVisible);
        meta.OnItemShopClicked("DailyDeal");
        promote<IAPPopupContext.Sale>("Sale", "SalePrice").OnPopupClicked();
        Assert.False(meta.ItemShopVisible);
        Assert.True(Ingame.Instance.GameViewContext.PopupContext.LevelupVisible);
        promote<IAPPopupContext.Sale>("Sale", "SaleReward").OnPopupClicked();
        Assert.True(meta.ItemShopVisible);
        Assert.Equal("Boosters", meta.ActivePremiumTab);
        promote<IAPPopupContext.Sale>("Sale", "SaleDynasty").OnPopupClicked();
        Assert.Equal("MetaGame", Ingame.Instance.ActiveGameTab);
    }

    [Fact]
    public void WebLinkAndDailyDealActions()
    {
        promote<IAPPopupContext.WebLinkDeal>("WebLink", "Community").OnAddressClicked();
        Assert.Equal("https://community.example", Application.OpenedURLs.Last());
        Assert.Equal("LogEvent WebLinkClicked", FirebaseAnalytics.Sent.Last());
        meta.OnIAPClicked();
        // Opening the IAP popup evaluates a script that places an invisible fixed-position button
        // opening the link.
        Assert.Contains("b.id='CICWebLinkButton';b.style.cssText='position:fixed; top:579px; left:320px; height:60px; width:360px; opacity:0;';b.onclick=function(){window.open('https://community.example','_blank');}", Application.EvaluatedScripts.Last());
        int scripts = Application.EvaluatedScripts.Count;
        // Only the first close adds a script, the one that removes that button.
        shop.OnClose();
        shop.OnClose();
        Assert.Equal(scripts + 1, Application.EvaluatedScripts.Count);
        Assert.Equal("var b=document.getElementById('CICWebLinkButton');if(b)b.parentNode.removeChild(b);", Application.EvaluatedScripts.Last());

        daily("DailyRate|Rate us|Sprites/Star|50");
        shop.CurrentDailyDeal.OnRateClicked();
        // Rating adds the 50 reward to the 40 gems and opens the store link.
        Assert.Equal(90, PremiumManager.CurrentPremiumCurrency);
        Assert.Equal("https://store-link.example/game", Application.OpenedURLs.Last());
        shop.CurrentDailyDeal.OnFeedbackClicked();
        Assert.Equal("https://feedback-link.example/game", Application.OpenedURLs.Last());

        Updater.Instance.PlatformManager.SetAdAvailable("DailyDeal");
        daily("DailyVideo|Video|Sprites/Video|10");
        shop.CurrentDailyDeal.OnRewardValidated();
        shop.CurrentDailyDeal.OnRewardValidated();
        Assert.Equal(150, PremiumManager.CurrentPremiumCurrency);
        // Free claims spend no gems.
        Assert.DoesNotContain(FirebaseAnalytics.Sent, hit => hit.StartsWith("LogEvent spend_virtual_currency"));
    }

    [Fact]
    public void PurchasesPayThroughTheStoreOrWithGems()
    {
        PlatformManager store = Updater.Instance.PlatformManager;
        Tracking.Manager.SetUserId("player-7");
        shop.NotEnoughPremium("ClickSmallBundle", 120);
        shop.GemPackages[1].OnPurchaseClicked();
        // The first purchase changes nothing, as the store is not yet set to pay.
        Assert.Equal(40, PremiumManager.CurrentPremiumCurrency);

        store.PurchasesPaid = true;
        shop.GemPackages[1].OnPurchaseClicked();
        // Once paid, 110 gems are added to 40. The checked hit, the second one sent, carries the
        // name from the earlier NotEnoughPremium call as dimension16.
        Assert.Equal(150, PremiumManager.CurrentPremiumCurrency);
        Assert.Equal(1, PremiumManager.LastOrderId);
        Assert.Equal("Item category=IAP transaction=1 name=GemPackageTier2 sku=GemPackageTier2 price=0.02 quantity=1 metric18=110 dimension14=Paid dimension15=Payment dimension16=Small bundle of ClickTokenIcon", Updater.Instance.GetComponent<GoogleAnalyticsV4>().Sent[1]);

        meta.OnItemShopClicked("DailyDeal");
        promote<IAPPopupContext.KredsPackageDeal>("KredsPackage", "StarterBundle").OnPurchaseClicked();
        // A money purchase of the deal adds its 200 reward to 150 and closes the item shop.
        Assert.Equal(350, PremiumManager.CurrentPremiumCurrency);
        Assert.False(meta.ItemShopVisible);

        promote<IAPPopupContext.PremiumPackageDeal>("PremiumPackage", "TwoTokens").PurchaseItemContext.OnPurchaseClicked();
        // The promoted item is bought with gems: 30 taken from 350 and logged as a spend.
        Assert.Equal(320, PremiumManager.CurrentPremiumCurrency);
        Assert.Equal("LogEvent spend_virtual_currency item_name:string=ClickToken value:long=30 virtual_currency_name:string=Gems", FirebaseAnalytics.Sent.Last());
    }
}
