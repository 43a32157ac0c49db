/*
 * Tests what TrackingManager, created by Updater, sends to Google Analytics, Firebase, Facebook,
 * Answers and Crashlytics. Each service's Sent list records calls as text, so assertions compare
 * exact strings and their order. Each test starts from the scene reset in SceneTest and emptied
 * lists, calls tracking methods, and checks several things: dimensions and metrics, Firebase
 * parameter types, length and key limits, revenue counters in PlayerPrefs, and which users get
 * reported. Remote values set through remote change how videos and the offerwall are priced.
 */
using System.Collections.Generic;
using System.Linq;
using Fabric.Answers;
using Fabric.Crashlytics;
using Facebook.Unity;
using Firebase.Analytics;
using MIDEVIA;
using UnityEngine;
using Xunit;

/// <summary>
/// The TrackingManager that Updater creates, and what it sends to each analytics service.
/// </summary>
public class TrackingTests : SceneTest
{
    /// <summary>
    /// Records the Google Analytics hits, whose first entry is StartSession in the tests that check
    /// it.
    /// </summary>
    private readonly GoogleAnalyticsV4 analytics;

    public TrackingTests()
    {
        // These lists are static and outlive each test, so they are emptied before a new Updater
        // starts sending.
        FirebaseAnalytics.Sent.Clear();
        FB.Sent.Clear();
        Answers.Sent.Clear();
        Crashlytics.Sent.Clear();
        GameObject updater = new GameObject("Updater");
        analytics = updater.AddComponent<GoogleAnalyticsV4>();
        updater.AddComponent<Updater>();
    }

    private static TrackingManager tracking
    {
        get { return Tracking.Manager; }
    }

    private static void remote(string key, string value)
    {
        // Passes a one-entry dictionary of remote values, such as CPM or OfferwallValue.
        Constants.Instance.SetRemoteValues(new Dictionary<string, string> { { key, value } });
    }

    private static string lastFirebase
    {
        get { return FirebaseAnalytics.Sent.Last(); }
    }

    [Fact]
    public void TrackEventSendsOneEventWithItsCustomDataToEachService()
    {
        tracking.SetCustomData(new[] { "Quest", "Other" }, "UserBucket", "B");
        tracking.SetCustomData("Quest", "PremiumSpent", 5);
        tracking.SetCustomData("Quest", "hero", "Aldric");

        tracking.TrackEvent("Quest", "GameProgress", "Cave", 3);

        // In the Analytics hit, UserBucket maps to dimension1 and PremiumSpent to metric17. hero
        // has no slot there and reaches only Firebase and Facebook, and Firebase types strings as
        // string and the int 5 as long.
        Assert.Equal(new[] { "StartSession", "Event action=Quest category=GameProgress label=Cave value=3 dimension1=B metric17=5" }, analytics.Sent);
        Assert.Equal("LogEvent Quest UserBucket:string=B PremiumSpent:long=5 hero:string=Aldric", lastFirebase);
        Assert.Equal(new[] { "ActivateApp", "LogAppEvent Quest UserBucket=B PremiumSpent=5 hero=Aldric" }, FB.Sent);
    }

    [Fact]
    public void TrackEventTypesFirebaseParametersAndDropsAnEventWithAnUnsupportedValue()
    {
        tracking.SetCustomData("Typed", "count", 3);
        tracking.SetCustomData("Typed", "total", 4L);
        tracking.SetCustomData("Typed", "ratio", 0.5f);
        tracking.SetCustomData("Typed", "share", 0.25);
        tracking.SetCustomData("Typed", "won", true);
        tracking.TrackEvent("Typed");
        // int and long become long, float and double become double, and true becomes long 1.
        Assert.Equal("LogEvent Typed count:long=3 total:long=4 ratio:double=0.5 share:double=0.25 won:long=1", lastFirebase);

        tracking.SetCustomData("Dated", "when", new System.DateTime(2020, 1, 1));
        tracking.TrackEvent("Dated");
        // The DateTime value drops the whole event from Firebase and Facebook, while Analytics
        // still gets the event.
        Assert.DoesNotContain(FirebaseAnalytics.Sent, hit => hit.Contains("Dated"));
        Assert.DoesNotContain(FB.Sent, hit => hit.Contains("Dated"));
        Assert.Contains("action=Dated", analytics.Sent.Last());
    }

    [Fact]
    public void CustomDataHoldsTenKeysAnEventAndOverwritesKnownOnes()
    {
        for (int key = 0; key < 13; key++)
        {
            tracking.SetCustomData("Full", "key" + key, key);
        }
        tracking.SetCustomData("Full", "key0", 100);
        tracking.TrackEvent("Full");

        // Of 13 keys only key0 to key9 are kept. Writing key0 again replaces its value in first
        // place instead of adding an eleventh key.
        Assert.Equal("LogEvent Full key0:long=100 " + string.Join(" ", Enumerable.Range(1, 9).Select(key => "key" + key + ":long=" + key)), lastFirebase);
    }

    [Fact]
    public void EventNamesAreCutToFortyCharacters()
    {
        string name = new string('e', 45);

        tracking.TrackEvent(name);

        // The 45-character name is cut to its first 40 characters for both Firebase and Facebook.
        Assert.Equal("LogEvent " + new string('e', 40), lastFirebase);
        Assert.Equal("LogAppEvent " + new string('e', 40), FB.Sent.Last());
    }

    [Fact]
    public void IAPTransactionAndPurchaseValidatedReportRealPlayersOnly()
    {
        Updater.Instance.PlatformManager.SetStorePrice("GemPackageTier2", 4990000, "EUR");
        tracking.IAPTransaction("GemPackageTier2", 500, "order-1", 110, "Sword");
        tracking.PurchaseValidated("GemPackageTier2", "order-1", "EUR", 4.99);
        tracking.SetUserId("00000000-0000-0000-0000-000000000001");
        tracking.IAPTransaction("GemPackageTier2", 500, "order-2", 110, "Sword");
        tracking.PurchaseValidated("GemPackageTier2", "order-2", "EUR", 4.99);
        // Neither with no user id nor with the id set here does any purchase reach Analytics,
        // which holds only StartSession, or Answers.
        Assert.Single(analytics.Sent);
        Assert.Empty(Answers.Sent);

        tracking.SetUserId("player-7");
        tracking.IAPTransaction("GemPackageTier2", 500, "order-3", 110, "Sword");
        tracking.PurchaseValidated("GemPackageTier2", "order-3", "EUR", 4.99);

        // The store price 4990000 is reported as 4.99, in millionths. metric18 carries 110 and
        // dimension16 carries the last viewed item.
        Assert.Equal("Item category=IAP transaction=order-3 name=GemPackageTier2 sku=GemPackageTier2 price=4.99 quantity=1 metric18=110 dimension14=Paid dimension15=Payment dimension16=Sword", analytics.Sent[1]);
        // The transaction hit reports currency USD even though the store price is in EUR.
        Assert.Equal("Transaction transaction=order-3 revenue=4.99 currency=USD shipping=0 tax=0 affiliation=BonusSelection", analytics.Sent[2]);
        Assert.Equal(new[] { "LogPurchase 4.99 EUR success=True GemPackageTier2 IAP GemPackageTier2 LastViewedProduct=Sword" }, Answers.Sent);
        Assert.Equal("LogPurchase 4.99 EUR", FB.Sent.Last());
        Assert.Equal("LogEvent purchase_validated transaction_id:string=order-3 value:double=4.99 currency:string=EUR", lastFirebase);
        // Ten-cent revenue counts half the second argument, so 500 gives 250, and only the
        // reported player's purchase adds to it.
        Assert.Equal(250, PlayerPrefs.GetInt(TrackingManager.TEN_CENTS_REVENUE_KEY));
    }

    [Fact]
    public void HitsCarryOnlyTheDimensionsAndMetricsSetForThem()
    {
        tracking.SetUserId("player-7");
        tracking.SetCustomData("Quest", "PremiumEarned", 5);
        tracking.TrackEvent("Quest");
        tracking.GemsTransaction("Sword", 40);
        tracking.LoreTransaction("Forge", 12);
        tracking.IAPTransaction("GemPackageTier2", 500, "order-1", 110, "Sword");
        tracking.IAPTransaction("GemPackageTier1", 120, "order-2", 0, null);

        // The Lore hit that follows the Quest event carries none of Quest's custom data, so custom
        // data stays with its own event.
        Assert.Equal("Event action=LoreSpent category=GameProgress label=Forge value=12", analytics.Sent[3]);
        // Passing 0 and null drops metric18 and the dimensions from the Item hit. Without a store
        // price, 120 is priced as 0.012.
        Assert.Equal("Item category=IAP transaction=order-2 name=GemPackageTier1 sku=GemPackageTier1 price=0.012 quantity=1", analytics.Sent[6]);
    }

    [Fact]
    public void IAPTransactionPricesTheFirstNamePartAndFallsBackToTheKredsAmount()
    {
        tracking.SetUserId("player-7");
        Updater.Instance.PlatformManager.SetStorePrice("audiomultiplier_75", 4990000, "USD");

        // The price comes from the part of the product id before '|', whose store price is 4.99.
        tracking.IAPTransaction("audiomultiplier_75|premium10", 64, "order-1", 0, null);
        tracking.IAPTransaction("GemPackageTier1", 120, "order-2", 0, null);

        // Each IAPTransaction sends an Item hit and then a transaction hit, which is why the Item
        // hits sit at 1 and 3.
        Assert.Equal("Item category=IAP transaction=order-1 name=audiomultiplier_75|premium10 sku=audiomultiplier_75|premium10 price=4.99 quantity=1", analytics.Sent[1]);
        Assert.Equal("Item category=IAP transaction=order-2 name=GemPackageTier1 sku=GemPackageTier1 price=0.012 quantity=1", analytics.Sent[3]);
        // Half of 64 plus half of 120 gives 32 + 60 ten-cent units.
        Assert.Equal(32 + 60, PlayerPrefs.GetInt(TrackingManager.TEN_CENTS_REVENUE_KEY));
    }

    [Fact]
    public void VideoOfferwallAndTenCentRevenueCountTenCentUnits()
    {
        remote("CPM", "7");
        for (int video = 0; video < 15; video++)
        {
            tracking.VideoTransaction("DailyDeal");
        }
        // CPM 7 prices each video at 0.007. Fourteen videos make 0.098, and the fifteenth reaches
        // 0.105, which credits one unit and sets the watched count back to 0.
        Assert.Equal(1, PlayerPrefs.GetInt(TrackingManager.TEN_CENTS_REVENUE_KEY));
        Assert.Equal(0, PlayerPrefs.GetInt(TrackingManager.VIDEOS_WATCHED_KEY));
        Assert.StartsWith("Item category=IncentivizedVideo transaction=", analytics.Sent[1]);
        Assert.EndsWith("name=DailyDeal sku=DailyDeal price=0.007 quantity=1", analytics.Sent[1]);
        Assert.Contains("LogEvent watched_video item_name:string=DailyDeal", FirebaseAnalytics.Sent);

        tracking.OfferwallTransaction(20);
        // 20 premium from the offerwall adds 3 units to the 1 from videos.
        Assert.Equal(1 + 3, PlayerPrefs.GetInt(TrackingManager.TEN_CENTS_REVENUE_KEY));
        Assert.Equal("LogEvent used_offerwall premium:long=20", lastFirebase);

        tracking.TrackTenCentRevenue();
        Assert.Equal("LogEvent TenCentRevenue", lastFirebase);
        Assert.Equal("LogCustom TenCentRevenue", Answers.Sent.Last());
    }

    [Fact]
    public void VideosFallBackToAHundredWithoutRemoteValuesAndTheOfferwallCountsByItsRemoteValue()
    {
        for (int video = 0; video < 99; video++)
        {
            tracking.VideoTransaction("DailyDeal");
        }
        // With no remote values, 99 videos credit nothing and the hundredth credits one unit.
        Assert.Equal(0, PlayerPrefs.GetInt(TrackingManager.TEN_CENTS_REVENUE_KEY));
        tracking.VideoTransaction("DailyDeal");
        Assert.Equal(1, PlayerPrefs.GetInt(TrackingManager.TEN_CENTS_REVENUE_KEY));

        remote("OfferwallValue", "10");
        tracking.OfferwallTransaction(25);
        // With OfferwallValue 10, 25 premium adds 2 units.
        Assert.Equal(1 + 2, PlayerPrefs.GetInt(TrackingManager.TEN_CENTS_REVENUE_KEY));
    }

    [Fact]
    public void GemsLoreCurrencyAndLevelResetRewardsAreTracked()
    {
        tracking.GemsTransaction("Sword", 40);
        // Gems spending is a Monetization event with the amount in metric17 and the item in
        // dimension17. Firebase's spend_virtual_currency event names the currency Gems.
        Assert.Equal("Event action=PremiumSpent category=Monetization label=Sword value=40 metric17=40 dimension17=Sword", analytics.Sent[1]);
        Assert.Equal("LogEvent spend_virtual_currency item_name:string=Sword value:long=40 virtual_currency_name:string=Gems", lastFirebase);

        tracking.LoreTransaction("Forge", 12);
        // Lore spending reaches Firebase as a bare LoreSpent event and Analytics under
        // GameProgress.
        Assert.Equal("LogEvent LoreSpent", lastFirebase);
        Assert.Contains("action=LoreSpent category=GameProgress label=Forge value=12", analytics.Sent[2]);

        tracking.CurrencyRewarded("Gold", 7);
        Assert.Equal("LogEvent earn_virtual_currency value:long=7 virtual_currency_name:string=Gold", lastFirebase);

        tracking.LevelResetReward("Gems", 30);
        // A Gems reward becomes earn_virtual_currency, while a Lore reward becomes a bare
        // LevelResetReward event.
        Assert.Equal("LogEvent earn_virtual_currency value:long=30 virtual_currency_name:string=Gems", lastFirebase);
        tracking.LevelResetReward("Lore", 30);
        Assert.Equal("LogEvent LevelResetReward", lastFirebase);
    }

    [Fact]
    public void UserAndScreenPropertiesAreSet()
    {
        tracking.SetUserId("player-7");
        tracking.TrackScreen("Map");
        tracking.TrackEventLevel("Siege", 3);
        tracking.TrackAuthMethod("Guest");
        tracking.TrackUnbiasedTime("1200");
        tracking.SetUserProperty("Guild", "Ravens");
        tracking.SetPremiumBucket("B");
        tracking.SetPromoState(2);
        tracking.StartEvent("Siege");

        // SetUserId also sets SystemLanguage. TrackScreen and TrackEventLevel each set a property
        // and log an event, SetPremiumBucket and SetPromoState also log an event carrying their
        // value, and StartEvent only sets LastEvent.
        Assert.Equal(new[]
        {
            "SetUserId player-7", "SetUserProperty SystemLanguage=EN", "SetUserProperty GameProgress=Map", "LogEvent Intro_Map",
            "SetUserProperty Siege=Level3", "LogEvent Event_Siege_Progress3", "SetUserProperty AuthMethod=Guest",
            "SetUserProperty UnbiasedTime=1200", "SetUserProperty Guild=Ravens", "SetUserProperty UserBucket=B",
            "LogEvent UserBucketSet UserBucket:string=B", "SetUserProperty PromoState=2", "LogEvent PromoStateSet PromoState:long=2",
            "SetUserProperty LastEvent=Siege"
        }, FirebaseAnalytics.Sent);
        Assert.Equal("Screen screen=Map", analytics.Sent[1]);
        Assert.Contains("action=UserBucketSet category=Monetization label=B", analytics.Sent[2]);
        // PromoStateSet carries the state in dimension2, with an empty label and value 0.
        Assert.Equal("Event action=PromoStateSet category=Monetization label= value=0 dimension2=2", analytics.Sent[3]);
    }

    [Fact]
    public void ShopClicksAndPromotionsAreTracked()
    {
        Updater.Instance.PlatformManager.SetStorePrice("GemPackageTier3", 9990000, "USD");

        tracking.ClickIAPButton("GemPackageTier3");
        tracking.PresentPromotion("StarterBundle");
        tracking.ClickPromotion(true, "StarterBundle");
        tracking.ClickPromotion(false, null);
        tracking.ClickBuyPromotionButton("audiomultiplier_75|premium10");

        Assert.Equal(new[]
        {
            "LogEvent iap_clicked product:string=GemPackageTier3",
            "LogEvent present_offer quantity:long=1 item_id:string=StarterBundle item_name:string=StarterBundle item_category:string=Promotion",
            "LogEvent checkout_progress checkout_step:long=1 checkout_option:string=StarterBundle", "LogEvent view_item_list item_category:string=Promotion",
            "LogEvent checkout_progress checkout_step:long=1 checkout_option:string=None", "LogEvent view_item_list item_category:string=GemPackage",
            "LogEvent click_buy_promotion promotion:string=audiomultiplier_75|premium10"
        }, FirebaseAnalytics.Sent);
        // The store price 9990000 is reported as 9.99 when the IAP button is clicked. A promotion
        // click adds that promotion to the cart, and a click with false and null adds None under
        // GemPackage.
        Assert.Equal(new[] { "LogStartCheckout 9.99 USD items=1", "LogAddToCart StarterBundle Promotion", "LogAddToCart None GemPackage" }, Answers.Sent);
        // Facebook's present_offer lacks the item_name parameter that Firebase gets.
        Assert.Equal("LogAppEvent present_offer quantity=1 item_id=StarterBundle item_category=Promotion", FB.Sent[2]);
    }

    [Fact]
    public void SessionTimingExceptionsTutorialAndAdsAreTracked()
    {
        tracking.TrackTiming("Load", "Map", 1200);
        tracking.TrackException(new string('x', 120), true, new System.InvalidOperationException("broken"));
        tracking.TutorialStart();
        tracking.TutorialEnd();
        tracking.AppOpened();
        tracking.TrackFirstAdAvailable(2.5f);
        tracking.IntersititialVideoTransaction();
        tracking.IntersititialVideoTransaction(true);
        tracking.StopSession();

        Assert.Equal("Timing category=Load interval=1200 label= name=Map", analytics.Sent[1]);
        // Analytics keeps the full 120-character exception text, while Firebase and Crashlytics
        // get only its first 99 characters.
        Assert.Equal("Exception " + new string('x', 120) + " fatal=True", analytics.Sent[2]);
        Assert.Equal("StopSession", analytics.Sent.Last());
        // The plain interstitial call sets Intersititials=1 and logs its event, while the call
        // with true logs only the _test event.
        Assert.Equal(new[]
        {
            "LogEvent exception content:string=" + new string('x', 99) + " fatal:long=1", "LogEvent tutorial_begin", "LogEvent tutorial_complete",
            "LogEvent app_open", "LogEvent first_ad_available time_since_start:double=2.5",
            "SetUserProperty Intersititials=1", "LogEvent watched_intersititial", "LogEvent watched_intersititial_test"
        }, FirebaseAnalytics.Sent);
        Assert.Equal(new[] { "RecordCustomException " + new string('x', 99) + " " }, Crashlytics.Sent);
        // first_ad_available carries the time as a double to Firebase and as a custom attribute to
        // Answers.
        Assert.Equal("LogCustom first_ad_available time_since_start=2.5", Answers.Sent.Last());
    }

    [Fact]
    public void UpdaterTracksFirstSessionStepsOnTheFirstDayOnly()
    {
        for (int frame = 0; frame < 21; frame++)
        {
            Host.RunFrame(0.5f);
        }
        // 21 frames of 0.5 s cover 10.5 s, in which steps 0000 and 0010 are logged.
        Assert.Equal(new[] { "LogEvent FirstSessionStep0000", "LogEvent FirstSessionStep0010" }, FirebaseAnalytics.Sent);

        Host.RunFrame(90000);
        Host.RunFrame(1);

        // A 90000-second frame passes more than a day of 86400 seconds, after which no further
        // step is logged.
        Assert.Equal(2, FirebaseAnalytics.Sent.Count);
    }
}
