/*
 * Drives the game's components without a running engine. Main builds a scene of GameObjects, sets
 * their bindings, advances time with Host.RunFrame and prints one numbered line per job. The jobs
 * run in a fixed order and share state: the pool, window, localization and tracking objects made
 * at the start stay in use, and later jobs read gems, promotions and deals left by earlier ones.
 * Received measures analytics output by comparing list counts before and after a block, and Deal
 * formats the gem shop's current special deal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fabric.Answers;
using Fabric.Crashlytics;
using Facebook.Unity;
using Firebase.Analytics;
using Lean;
using MIDEVIA;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part: builds one scene in code from the game's components, sets their bindings,
/// runs frames, sends pointer events and prints one line per job with what came out.
/// </summary>
public static class Program
{
    /// <summary>
    /// Advances time in equal frames until the sum reaches seconds. Because the sum is a float, the
    /// frame count can differ by one from seconds / frame. For example, RunFor(0.3f) runs about 15
    /// frames of 0.02 s, and RunFor(7200, 60) runs 120 frames of one minute each.
    /// </summary>
    private static void RunFor(float seconds, float frame = 0.02f)
    {
        for (float time = 0; time < seconds; time += frame)
        {
            Host.RunFrame(frame);
        }
    }

    private static void Print(int job, string name, string result)
    {
        // The job number is right-aligned to two characters, so job 5 prints as " 5." and lines up
        // with the two-digit jobs.
        Console.WriteLine("{0,2}. {1}: {2}", job, name, result);
    }

    /// <summary>
    /// What each analytics stand-in received while the calls ran.
    /// </summary>
    private static string Received(GoogleAnalyticsV4 analytics, Action calls)
    {
        // Lists and names are matched by position, so the two arrays must stay in the same order.
        List<string>[] services = { analytics.Sent, FirebaseAnalytics.Sent, FB.Sent, Answers.Sent, Crashlytics.Sent };
        string[] names = { "GA", "Firebase", "Facebook", "Answers", "Crashlytics" };
        // Counts are taken before the block runs, so only entries appended by the block are
        // reported and earlier jobs' output never shows again.
        int[] before = services.Select(sent => sent.Count).ToArray();
        calls();
        // A service with new entries prints as its name followed by those entries in brackets; two
        // new entries a and b give GA[a; b]. Services with nothing new are dropped, and a block
        // that sends nothing yields an empty string.
        return string.Join(" ", services.Select((sent, i) => sent.Count > before[i] ? names[i] + "[" + string.Join("; ", sent.Skip(before[i])) + "]" : null).Where(hits => hits != null));
    }

    /// <summary>
    /// The whole scene is built before any job runs. SoundManager and MusicManager sit beside the
    /// AudioSources whose clips jobs 1 and 13 read. The pool and window manager exist before jobs
    /// 15 and 16 reach them through static members.
    /// </summary>
    public static void Main()
    {
        GameObject sound = new GameObject("Sound");
        AudioSource soundSource = sound.AddComponent<AudioSource>();
        sound.AddComponent<SoundManager>();
        GameObject music = new GameObject("Music");
        AudioSource musicSource = music.AddComponent<AudioSource>();
        music.AddComponent<MusicManager>();
        LeanLocalization localization = new GameObject("Localization").AddComponent<LeanLocalization>();
        new GameObject("Windows").AddComponent<WindowManager>();
        new GameObject("Pool").AddComponent<PrefabPoolManager>();
        // Text and FailColorSetter share one GameObject, so job 1 reads the setter's effect from
        // text.color.
        GameObject label = new GameObject("Label");
        TextMeshProUGUI text = label.AddComponent<TextMeshProUGUI>();
        FailColorSetter fail = label.AddComponent<FailColorSetter>();
        GameObject icon = new GameObject("Icon");
        Image image = icon.AddComponent<Image>();
        ImageSpriteSetter sprite = icon.AddComponent<ImageSpriteSetter>();
        // The list view, the selection getter and the selection setter share one GameObject, so
        // jobs 3 and 4 observe them through listView.
        GameObject list = new GameObject("List");
        ListViewIcons listView = list.AddComponent<ListViewIcons>();
        ListViewIconsSelectionGetter selectionGetter = list.AddComponent<ListViewIconsSelectionGetter>();
        ListViewIconsSelectionSetter selectionSetter = list.AddComponent<ListViewIconsSelectionSetter>();
        LocalizedStringDataProvider phrase = new GameObject("Phrase").AddComponent<LocalizedStringDataProvider>();
        MoneyStringFormatter money = new GameObject("Money").AddComponent<MoneyStringFormatter>();
        GameObject button = new GameObject("Button");
        button.AddComponent<Button>();
        MouseEnterCommand enter = button.AddComponent<MouseEnterCommand>();
        MouseExitCommand exit = button.AddComponent<MouseExitCommand>();
        RightClickCommand rightClick = button.AddComponent<RightClickCommand>();
        // TargetId is set before the first frame runs; job 16 later reads the Shop entry from
        // WindowManager.
        RegisterWindowTarget windowTarget = new GameObject("ShopWindow").AddComponent<RegisterWindowTarget>();
        windowTarget.TargetId = "Shop";
        // The coin carries a Glow, so job 15 can read Lit after each pool operation. The coin is
        // also the prefab handed to CoinFlight, whose NumInstances is 3.
        GameObject coin = new GameObject("Coin");
        coin.AddComponent<Image>();
        coin.AddComponent<Glow>();
        CoinFlight flight = new GameObject("CoinFlight").AddComponent<CoinFlight>();
        flight.Prefab = coin.transform;
        // One frame runs after the scene is built and before the first binding is set.
        Host.RunFrame(0.02f);

        // The color is read three times: right after the fail flag, right after the flash starts,
        // and after 0.3 s of frames.
        fail.Data.Value = true;
        string steady = text.color.ToString();
        fail.Flash.Value = true;
        string blinkStart = text.color.ToString();
        RunFor(0.3f);
        Print(1, "FailColorSetter", "fail " + steady + ", blink starts " + blinkStart + " with sound " + soundSource.clip.name + ", ends " + text.color);

        // A sprite, then null, then a second sprite are set, and the alpha is read after each, so
        // the line shows how a missing sprite is displayed.
        sprite.Data.Value = new Sprite { name = "Crown" };
        string shown = image.sprite.name + " alpha " + image.color.a;
        sprite.Data.Value = null;
        string hidden = "alpha " + image.color.a;
        sprite.Data.Value = new Sprite { name = "Shield" };
        Print(2, "ImageSpriteSetter", shown + ", none " + hidden + ", " + image.sprite.name + " alpha " + image.color.a);

        object pushed = null;
        // The handler is attached before Select, so the value pushed by the selection change is
        // captured.
        selectionGetter.ValueChanged += value => pushed = value;
        listView.Select(2);
        Print(3, "ListViewIconsSelectionGetter", "picked item 2, binding got " + pushed);

        // SelectedIndex is read back from the list itself to show whether the list followed the
        // binding.
        selectionSetter.Data.Value = 4;
        Print(4, "ListViewIconsSelectionSetter", "bound 4, list selected " + listView.SelectedIndex);

        // 90061 s is 86400 + 3600 + 60 + 1, one day, hour, minute and second each. 3599 s is one
        // second under an hour. The third call passes 90 without the flag and is labelled as
        // minutes.
        Print(5, "LocaHelper.AsTimeString", "90061 s = " + LocaHelper.AsTimeString(90061, true) + ", 3599 s = " + LocaHelper.AsTimeString(3599, true) + ", 90 min = " + LocaHelper.AsTimeString(90));
        Print(6, "LocaHelper.AsExponentialString", LocaHelper.AsExponentialString(0.25, false) + ", " + LocaHelper.AsExponentialString(12345678, true) + ", " + LocaHelper.AsExponentialString(1.5, false, asMultiplier: true));
        Print(7, "LocaHelper.AsTextNumberString", LocaHelper.AsTextNumberString(12345678, false) + ", " + LocaHelper.AsTextNumberString(4.2e66, false));

        // In both halves the UI culture is set first, then SupportedLanguages, then Culture is
        // read. The list holds EN and DE, so German is among the supported languages and French is
        // not.
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        LocaHelper.SupportedLanguages = new[] { "EN", "DE" };
        string german = Application.systemLanguage + " -> " + LocaHelper.Culture.Name;
        CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
        LocaHelper.SupportedLanguages = new[] { "EN", "DE" };
        Print(8, "LocaHelper.Culture", german + ", " + Application.systemLanguage + " -> " + LocaHelper.Culture.Name);
        // The culture goes back to invariant and the language list to null, so the later jobs run
        // without either setting.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        LocaHelper.SupportedLanguages = null;

        object translated = null;
        // The handler is attached before the phrase is set, so the English translation is captured
        // first. After the switch to German a frame runs, and whatever the provider pushes then
        // replaces translated.
        phrase.ValueChanged += value => translated = value;
        phrase.Phrase.Value = "AbbreviationHours";
        string english = (string)translated;
        localization.CurrentLanguage = "German";
        Host.RunFrame(0.02f);
        Print(9, "LocalizedStringDataProvider", "AbbreviationHours in English = " + english + ", in German (no data) = " + translated);
        // The language goes back to English for the later jobs.
        localization.CurrentLanguage = "English";

        object formatted = null;
        money.ValueChanged += value => formatted = value;
        // The double's result is saved before the int 42 is set. The second result is printed in
        // quotes so that an empty or unchanged string stays visible.
        money.Number.Value = 9876543.0;
        string asMoney = (string)formatted;
        money.Number.Value = 42;
        Print(10, "MoneyStringFormatter", "9876543.0 = " + asMoney + ", int 42 = \"" + formatted + "\"");

        string fired = string.Empty;
        // Each command is an Action that appends its name and a space; Trim removes the trailing
        // space when the line is printed.
        enter.Command.Value = (Action)(() => fired += "enter ");
        exit.Command.Value = (Action)(() => fired += "exit ");
        rightClick.Command.Value = (Action)(() => fired += "right-click ");
        enter.OnPointerEnter(new PointerEventData());
        exit.OnPointerExit(new PointerEventData());
        Print(11, "MouseEnterCommand / MouseExitCommand", "fired " + fired.Trim());
        // fired is cleared so job 12 lists only the clicks below. A left and then a right click
        // are sent, so the line shows which button the command reacts to.
        fired = string.Empty;
        rightClick.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
        rightClick.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right });
        Print(12, "RightClickCommand", "left then right click fired: " + fired.Trim());

        MusicManager.PlayMusic("Fail");
        Print(13, "MusicManager.PlayMusic", "clip " + musicSource.clip.name + ", playing " + musicSource.isPlaying);

        SaveInterface save = new PlayerPrefsSaveImpl();
        save.SetString("hero", "Aldric");
        save.SetInt("gold", 250);
        // Missing keys are probed too. A null string prints as "null" through ??, and GetInt
        // prints whatever it returns for an absent key.
        Print(14, "PlayerPrefsSaveImpl", save.GetString("hero") + ", " + save.GetInt("gold") + ", missing: " + (save.GetString("none") ?? "null") + ", " + save.GetInt("none"));

        // Pop, push, pop: Lit is read after each of the first two, and the last pop is compared by
        // reference with the first instance.
        GameObject pooled = PrefabPoolManager.PopInstance(coin);
        string popped = "lit " + pooled.GetComponent<Glow>().Lit;
        PrefabPoolManager.PushInstance(coin, pooled);
        string parked = "lit " + pooled.GetComponent<Glow>().Lit + " at " + pooled.transform.position;
        Print(15, "PrefabPoolManager", "popped " + popped + ", pushed " + parked + ", popped again same: " + (PrefabPoolManager.PopInstance(coin) == pooled));

        Print(16, "RegisterWindowTarget", "WindowManager holds Shop -> " + WindowManager.Instance.Targets["Shop"].gameObject.name);

        // CoinFlight places each coin at 0.5 s, so 0.6 s of frames passes that point. Its send
        // callback takes gold from Bank, which starts at 500, and its arrival callback adds it to
        // Wallet and appends the amount to Landed.
        flight.CreateItem(new Purse { Amount = 100 });
        RunFor(0.6f);
        Print(17, "ResourceTransportItemsSetter", "100 gold flew as " + string.Join(" + ", flight.Landed) + ", bank " + flight.Bank.Amount + ", wallet " + flight.Wallet.Amount);

        Purse from = new Purse { Amount = 50 };
        Purse to = new Purse { Amount = 5 };
        ResourceTransporter transporter = new ResourceTransporter();
        string seen = null;
        // The callback records both purses as the transport starts. The amounts are read again
        // after TransportResource returns, so the line compares before and after for 20 moved from
        // 50 to 5, with from also passed as the template.
        transporter.SetTransportStartedCallback((source, target, template, amount) => seen = "started with " + ((Purse)source).Amount + "/" + ((Purse)target).Amount);
        transporter.TransportResource(from, to, from, 20);
        Print(18, "ResourceTransporter", seen + ", then " + from.Amount + "/" + to.Amount);
    
        // The tracking side starts: the Updater creates the TrackingManager on the analytics object.
        GameObject updater = new GameObject("Updater");
        GoogleAnalyticsV4 analytics = updater.AddComponent<GoogleAnalyticsV4>();
        updater.AddComponent<Updater>();
        // Tracking.Manager is read only after the Updater component has been added.
        TrackingManager tracking = Tracking.Manager;
        Console.WriteLine();

        // Three custom values are stored under BossDefeated before TrackEvent is called with that
        // same event name.
        tracking.SetCustomData("BossDefeated", "UserBucket", "B");
        tracking.SetCustomData("BossDefeated", "PremiumSpent", 25);
        tracking.SetCustomData("BossDefeated", "boss", "Wyvern");
        Print(19, "TrackEvent", Received(analytics, () => tracking.TrackEvent("BossDefeated", "GameProgress", "Wyvern", 1)));
        Print(20, "IAPTransaction, PurchaseValidated", Received(analytics, () =>
        {
            // The user id is set inside the block, so anything it sends counts toward job 20.
            tracking.SetUserId("player-42");
            tracking.IAPTransaction("GemPackageTier3", 500, "order-77", 250, "Sword");
            tracking.PurchaseValidated("GemPackageTier3", "order-77", "USD", 3.0);
        }));
        // The string is built left to right, so the PlayerPrefs key is read after Received returns
        // and shows the stored value after all three calls.
        Print(21, "VideoTransaction, OfferwallTransaction, TrackTenCentRevenue", Received(analytics, () =>
        {
            tracking.VideoTransaction("DailyDeal");
            tracking.OfferwallTransaction(30);
            tracking.TrackTenCentRevenue();
        }) + " tencents=" + PlayerPrefs.GetInt(TrackingManager.TEN_CENTS_REVENUE_KEY));
        Print(22, "GemsTransaction, LoreTransaction, CurrencyRewarded, LevelResetReward", Received(analytics, () =>
        {
            tracking.GemsTransaction("Sword", 40);
            tracking.LoreTransaction("Forge", 12);
            tracking.CurrencyRewarded("Gold", 500);
            tracking.LevelResetReward("Gems", 30);
        }));
        Print(23, "user and screen properties", Received(analytics, () =>
        {
            tracking.TrackScreen("Castle");
            tracking.TrackEventLevel("Siege", 2);
            tracking.TrackAuthMethod("Guest");
            tracking.TrackUnbiasedTime("1200");
            tracking.SetUserProperty("Guild", "Ravens");
            tracking.SetPremiumBucket("B");
            tracking.SetPromoState(1);
            tracking.StartEvent("Siege");
        }));
        Print(24, "ClickIAPButton, PresentPromotion, ClickPromotion, ClickBuyPromotionButton", Received(analytics, () =>
        {
            tracking.ClickIAPButton("GemPackageTier3");
            tracking.PresentPromotion("StarterBundle");
            tracking.ClickPromotion(true, "StarterBundle");
            tracking.ClickBuyPromotionButton("StarterBundle");
        }));
        Print(25, "timing, exception, tutorial, app, ads, session", Received(analytics, () =>
        {
            tracking.TrackTiming("Load", "Castle", 1800);
            tracking.TrackException("Map missing", false, new InvalidOperationException("Map missing"));
            tracking.TutorialStart();
            tracking.TutorialEnd();
            tracking.AppOpened();
            tracking.TrackFirstAdAvailable(4.5f);
            tracking.IntersititialVideoTransaction();
        }));
        // The frames run inside Received, so anything sent during the 10.1 s counts. At 0.02 s per
        // frame that is about 505 frames.
        Print(26, "UpdateFirstDayTracking", "10 s of frames: " + Received(analytics, () => RunFor(10.1f)));
    
        // The gem shop starts: Ingame creates the contexts; the game's server hands in a catalog.
        PremiumManager.SetInventory(Catalog.Products, Catalog.BoosterPacks);
        // All shop data is set before Ingame exists, because Ingame's Awake creates MetaContext. 3
        // * 24 * 3600 is 259200 s, or three days.
        PremiumManager.SetPromotion("KredsPackage", new List<string> { "StarterBundle" }, 3 * 24 * 3600);
        // The daily reward is a pipe-separated string whose first field names a catalog product.
        // 20 * 3600 is 72000 s.
        PremiumManager.SetDailyReward("DailyFree|Free gems|Sprites/GiftIcon|25", 20 * 3600);
        PremiumManager.CurrentPremiumCurrency = 50;
        // TimeToCrossPromo is given as the string "5"; job 31 runs 5 s of frames after the
        // tutorial flag is set.
        Constants.Instance.SetRemoteValues(new Dictionary<string, string> { { "TimeToCrossPromo", "5" } });
        Ingame ingame = new GameObject("Ingame").AddComponent<Ingame>();
        MetaContext meta = ingame.MetaContext;
        IAPPopupContext shop = meta.IAPPopupContext;
        // Ingame's Update passes each frame's delta time to IAPPopupContext.Update, so the shop's
        // Update has run once before anything is read.
        Host.RunFrame(0.02f);
        Console.WriteLine();

        // FreePercent is a fraction and is printed times 100. The badge text and color appear only
        // for packages whose ExtraBadge is set.
        Print(27, "gem packages", string.Join(", ", shop.GemPackages.Select(pack => pack.ProductName + " " + pack.Price + " Kreds -> " + pack.RewardAmount + " gems +" + pack.FreePercent * 100 + "%" + (pack.ExtraBadge != null ? " [" + pack.ExtraBadge + " " + pack.BadgeColor + "]" : string.Empty))));
        Print(28, "special deal KredsPackage", Deal(shop));
        // Each promotion type is set with its product from Catalog.Promoted for 36000 s, which is
        // 10 hours. A frame runs before Deal reads the result.
        foreach (string type in new[] { "PremiumPackage", "WebLink", "Sale" })
        {
            PremiumManager.SetPromotion(type, new List<string> { Catalog.Promoted[type] }, 10 * 3600);
            Host.RunFrame(0.02f);
            Print(28, "special deal " + type, Deal(shop));
        }
        // An empty product list with 0 s is set here. The deal is checked for null inline instead
        // of through Deal, which reads the deal's members directly.
        PremiumManager.SetPromotion("Sale", new List<string>(), 0);
        Host.RunFrame(0.02f);
        Print(28, "no promotion", "deal " + (shop.CurrentSpecialDeal == null ? "none" : shop.CurrentSpecialDeal.ProductName));

        // The first daily deal is read before any change. Then DailyVideo is set for one hour,
        // DailyFree again with EnableFriends on, and DailyRate last. A frame runs after each
        // change, and the middle two reads allow for a null deal.
        string daily = shop.CurrentDailyDeal.LocalizedName + " (" + shop.CurrentDailyDeal.Icon + ")";
        PremiumManager.SetDailyReward("DailyVideo|Video gems|Sprites/VideoIcon|10", 3600);
        Host.RunFrame(0.02f);
        string video = shop.CurrentDailyDeal == null ? "none, no ad available" : shop.CurrentDailyDeal.ProductName;
        meta.EnableFriends = true;
        PremiumManager.SetDailyReward("DailyFree|Free gems|Sprites/GiftIcon|25", 20 * 3600);
        Host.RunFrame(0.02f);
        string friends = shop.CurrentDailyDeal == null ? "none" : shop.CurrentDailyDeal.ProductName;
        PremiumManager.SetDailyReward("DailyRate|Rate us|Sprites/StarIcon|TimeWarp2h", 20 * 3600);
        // One second of frames passes before RemainingTimeString is read.
        RunFor(1);
        Print(29, "daily deal", daily + "; DailyVideo: " + video + "; DailyFree with friends: " + friends + "; DailyRate with friends: " + shop.CurrentDailyDeal.LocalizedName + ", " + shop.RemainingTimeString + " left");

        // The tutorial flag is set first, and visibility is read before and after 5 s. The link
        // target is the last entry of Application.OpenedURLs.
        ingame.CoreModel.FTUEManager.FTUECompleted = true;
        string before = "visible " + shop.CrossPromoVisible;
        RunFor(5);
        string after = "visible " + shop.CrossPromoVisible;
        shop.OnOpenCrossPromo();
        string popup = "popup " + meta.CrossPromoPopup;
        shop.OnCrossPromoLink();
        // Job 31 prints before job 30 because the countdown job needs two hours of frames and runs
        // after jobs 32 and 33.
        Print(31, "cross promo", "tutorial done: " + before + ", after 5 s: " + after + ", opened: " + popup + ", link: " + Application.OpenedURLs.Last() + ", then visible " + shop.CrossPromoVisible);

        // ClickSmallBundle's catalog price is 120. This is the call GemPurchaseRewardContext makes
        // when gems fall short, and the shop's recorded name, price and difference are printed.
        shop.NotEnoughPremium("ClickSmallBundle", 120);
        Print(32, "NotEnoughPremium", "shop open " + meta.IAPPopupVisible + " for \"" + shop.LastPremiumName + "\" at " + shop.LastPremiumPrice + " gems, " + shop.LastPremiumPriceDifference + " missing");

        // The promotion is set to 10 hours again. Blink is read three times: before opening, after
        // opening plus a 1 s frame, and after 120 frames of 60 s, by which point 2 of the 10 hours
        // have passed.
        PremiumManager.SetPromotion("KredsPackage", new List<string> { "StarterBundle" }, 10 * 3600);
        Host.RunFrame(0.02f);
        string blinking = "blink " + shop.BlinkSpecialDeal;
        // OnPromotionOpened runs inside Received, so its analytics show on the same line as the
        // shop state it leaves.
        Print(33, "OnPromotionOpened", Received(analytics, () => shop.OnPromotionOpened()) + "; item shop open " + meta.ItemShopVisible + " on " + meta.ActivePremiumTab);
        Host.RunFrame(1);
        string opened = "blink " + shop.BlinkSpecialDeal;
        RunFor(7200, 60);
        Print(30, "countdown and blink", "deal " + shop.RemainingTimeString + ", " + blinking + ", after opening " + opened + ", 2 h later blink " + shop.BlinkSpecialDeal);

        // A frame runs after each SetPromotion before the deal is cast. The explicit casts throw
        // InvalidCastException if the current deal is not of that type.
        PremiumManager.SetPromotion("Sale", new List<string> { Catalog.Promoted["Sale"] }, 10 * 3600);
        Host.RunFrame(0.02f);
        ((IAPPopupContext.Sale)shop.CurrentSpecialDeal).OnPopupClicked();
        string sale = "Sale " + ((IAPPopupContext.Sale)shop.CurrentSpecialDeal).ActionPopup + ": item shop open " + meta.ItemShopVisible + " on tab " + meta.ActivePremiumTab;
        PremiumManager.SetPromotion("WebLink", new List<string> { Catalog.Promoted["WebLink"] }, 10 * 3600);
        Host.RunFrame(0.02f);
        // The gem shop is opened before the address is clicked, and OnClose runs before the daily
        // deal actions.
        meta.OnIAPClicked();
        ((IAPPopupContext.WebLinkDeal)shop.CurrentSpecialDeal).OnAddressClicked();
        string webLink = "web link opens " + Application.OpenedURLs.Last() + ", page button: " + Application.EvaluatedScripts.Last();
        shop.OnClose();
        // Gems are saved before OnRateClicked so the line prints the difference. CurrentDailyDeal
        // here is still the DailyRate deal set in job 29.
        int gems = PremiumManager.CurrentPremiumCurrency;
        shop.CurrentDailyDeal.OnRateClicked();
        string rate = "rate: +" + (PremiumManager.CurrentPremiumCurrency - gems) + " gems, opens " + Application.OpenedURLs.Last();
        shop.CurrentDailyDeal.OnFeedbackClicked();
        string feedback = "feedback opens " + Application.OpenedURLs.Last();
        Print(34, "deal actions", sale + "; " + webLink + "; " + rate + "; " + feedback);

        // GemPackages[1] is the second package. The gem counts before and after show whether the
        // store purchase credited anything.
        gems = PremiumManager.CurrentPremiumCurrency;
        shop.GemPackages[1].OnPurchaseClicked();
        string unpaid = "GemPackageTier2 through the store: unpaid, gems " + gems + " -> " + PremiumManager.CurrentPremiumCurrency;
        PremiumManager.SetPromotion("PremiumPackage", new List<string> { Catalog.Promoted["PremiumPackage"] }, 10 * 3600);
        Host.RunFrame(0.02f);
        // The item context is read after a frame. FinalPrice is printed before the purchase and
        // the remaining gems after it.
        PremiumItemPurchaseContext item = ((IAPPopupContext.PremiumPackageDeal)shop.CurrentSpecialDeal).PurchaseItemContext;
        Print(35, "purchases", unpaid + "; " + item.ProductName + " for " + item.FinalPrice + " gems: " + Received(analytics, () => item.OnPurchaseClicked()) + " gems left " + PremiumManager.CurrentPremiumCurrency);
    }

    private static string Deal(IAPPopupContext shop)
    {
        // Callers pass this only a shop that has a current special deal. package is null for deals
        // that are not a PackageDeal, and Bundle may be null; in either case that part is left out
        // of the string.
        IAPPopupContext.SpecialDeal deal = shop.CurrentSpecialDeal;
        IAPPopupContext.PackageDeal package = deal as IAPPopupContext.PackageDeal;
        return deal.ProductName + " \"" + deal.LocalizedName + "\" \"" + deal.Description + "\" header " + deal.HeaderText + ", icon " + deal.Icon + ", button " + deal.ButtonLabel
            + (deal.Bundle != null ? ", bundle of " + deal.Bundle.Value : string.Empty)
            + (package != null ? ", worth " + package.PackageWorth + " (total " + package.TotalWorth + ")" : string.Empty)
            + ", " + deal.FreeFormat + " " + deal.FreePercent * 100 + "%";
    }
}
