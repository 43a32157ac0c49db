/*
 * Backs the premium shop popup with bindable data: five fixed gem package tiers, one current
 * special deal (promotion) and one daily deal, each a reward context whose properties the UI binds
 * to. Update is polled with the elapsed time. It copies the premium currency, rebuilds the special
 * deal when the first promoted product changes, and rebuilds the daily deal when the daily reward
 * string changes. About once per second it refreshes countdown strings and the blink flag, and
 * whenever PremiumManager's inventory version changes it recomputes package prices, badges and
 * free percents. Special deals come from the handle* methods: each sets DealType, fills shared
 * text and icons through initSpecialDealCommonProperties, then adds its own fields.
 * NotEnoughPremium records which product sent the player to the shop, and OnOpen/OnClose add and
 * remove an HTML overlay button for web link deals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lean;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

public class IAPPopupContext : Context
{
    /// <summary>
    /// One gem package shown in the shop, extended with a free percent, an optional badge text and
    /// color, and a pack image; the parent context is kept so a validated purchase can report the
    /// product that led the player to the shop.
    /// </summary>
    public class GemPackageEntry : BasePurchaseRewardContext
    {
        /// <summary>
        /// Badge color used until updateValuesFromInventory reads a hex color from the product's
        /// badge string.
        /// </summary>
        private static Color DEFAULT_BADGE_COLOR = new Color(77.0f / 255.0f, 107.0f / 255.0f, 196.0f / 255.0f);

        /// <summary>
        /// Only read in OnRewardValidated, for LastPremiumName.
        /// </summary>
        IAPPopupContext parentContext;

        public GemPackageEntry(IAPPopupContext parentContext)
        {
            this.parentContext = parentContext;
        }

        /// <summary>
        /// Property: FreePercent.
        /// </summary>
        private readonly Property<double> freePercentProperty = new Property<double>();

        /// <summary>
        /// Gets or sets the free percent.
        /// </summary>
        /// <value>The free percent.</value>
        public double FreePercent
        {
            // A fraction, not a percent: 0.25 means 25% extra. updateValuesFromInventory and
            // updatePackageWorth round it to two decimals and set values below 0.03 to zero.
            get
            {
                return this.freePercentProperty.Value;
            }
            set
            {
                this.freePercentProperty.Value = value;
            }
        }
        /// <summary>
        /// Property: ExtraBadge.
        /// </summary>
        private readonly Property<string> extraBadgeProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the extra badge.
        /// </summary>
        /// <value>The extra badge.</value>
        public string ExtraBadge
        {
            get
            {
                // Holds the text before the first '|' in the product's badge string; an empty text
                // there leaves the previous badge unchanged.
                return this.extraBadgeProperty.Value;
            }
            set
            {
                this.extraBadgeProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: BadgeColor.
        /// </summary>
        private readonly Property<Color> badgeColorProperty = new Property<Color>(DEFAULT_BADGE_COLOR);

        /// <summary>
        /// Gets or sets the badge color.
        /// </summary>
        /// <value>The color of the badge.</value>
        public Color BadgeColor
        {
            get
            {
                // Replaced only when the badge string has a second part of at least six hex
                // characters.
                return this.badgeColorProperty.Value;
            }
            set
            {
                this.badgeColorProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: PackImage.
        /// </summary>
        private readonly Property<string> packImageProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the pack image.
        /// </summary>
        /// <value>The pack image.</value>
        public string PackImage
        {
            get
            {
                // A resource path such as the ones passed to addGemPackageEntry by the
                // constructor.
                return this.packImageProperty.Value;
            }
            set
            {
                this.packImageProperty.Value = value;
            }
        }

        /// <summary>
        /// Reports the completed IAP with the final price, the last order id, the final reward
        /// amount and the parent's LastPremiumName, so the transaction is tagged with the product
        /// whose shortage opened the shop (null when the shop was opened through OpenIAPShop).
        /// </summary>
        public override void OnRewardValidated()
        {
            Debug.Log("Gem purchase validated! " + FinalRewardAmount);
            // The cast to int drops any fractional part of the reward amount.
            Tracking.Manager.IAPTransaction(RewardIdentifier, FinalPrice, PremiumManager.LastOrderId.ToString(), (int)FinalRewardAmount, parentContext.LastPremiumName);
        }
    }

    /// <summary>
    /// A daily reward deal built from PremiumManager.CurrentDailyReward; as a video reward provider
    /// it uses the fixed placement "DailyDeal", which setDailyDeal also checks for ad availability.
    /// </summary>
    public class DailyDealReward : GemPurchaseRewardContext, IVideoRewardProvider
    {
        /// <summary>
        /// Lets a video deal turn a validated reward into a purchase click only once per instance.
        /// </summary>
        private bool clicked = false;

        /// <summary>
        /// The deal string is '|'-separated: product name, fallback name, icon path, then a bonus
        /// key or amount. A string with fewer parts is logged and gives a deal without name or icon.
        /// </summary>
        public DailyDealReward(string dealString, IAPPopupContext iapContext) : base(iapContext)
        {
            // DealString is stored before any check, so even a malformed string matches the
            // current reward in Update and is not rebuilt on every tick.
            DealString = dealString;
            string[] parts = dealString.Split('|');
            // A short string leaves ProductName, LocalizedName and Icon unset and skips
            // UpdateProduct.
            if (parts.Length < 4)
            {
                Debug.Log("Missing parts for DailyDeal! " + dealString);
                return;
            }
            ProductName = parts[0];

            // The fourth part is both the translation key of the bonus amount and, by its prefix,
            // the bonus kind.
            string bonusString = LeanLocalization.GetTranslationText(parts[3]);
            string bonusText = string.Empty;
            // The prefix picks the word shown after the amount; any other value is taken as a
            // literal gem amount shown with the Premium sprite, e.g. "DailyFree|x|icon|50" gives
            // bonusString "50" and the sprite tag as bonusText.
            if (parts[3].StartsWith("Click")) 
            {
                bonusText = LeanLocalization.GetTranslationText("ClickBonusBonus");
            } 
            else if (parts[3].StartsWith("Vendor"))
            {
                bonusText = LeanLocalization.GetTranslationText("VendorBonusBonus");
            }
            else if (parts[3].StartsWith("Offline"))
            {
                bonusText = LeanLocalization.GetTranslationText("OfflineBonusBonus");
            }
            else if (parts[3].StartsWith("Research"))
            {
                bonusText = LeanLocalization.GetTranslationText("ResearchBonusBonus");
            }
            else if (parts[3].StartsWith("TimeWarp"))
            {
                bonusText = LeanLocalization.GetTranslationText("TimeWarp");
            }
            else
            {
                bonusText = "<sprite=\"Premium\" index=0>";
                // parts[3] comes from Split and is not null, so an unrecognized key always reaches
                // the formatted name below.
                bonusString = parts[3];
            }

            // bonusString is null only when a recognized bonus key had no translation; then the
            // plain fallback name from the second part is used.
            if (bonusString != null)
            {
                string format = string.Empty;

                // Only these three exact product names have a format; any other name leaves format
                // empty, so string.Format returns an empty name.
                if (ProductName.Equals("DailyFree"))
                    format = LeanLocalization.GetTranslationText("DailyFreeFormat");
                else if (ProductName.Equals("DailyVideo"))
                    format = LeanLocalization.GetTranslationText("DailyVideoFormat");
                else if (ProductName.Equals("DailyRate"))
                    format = LeanLocalization.GetTranslationText("DailyRateFormat");

                // {0} is the bonus amount text and {1} the bonus kind; e.g. key "TimeWarp1" with
                // product "DailyVideo" formats DailyVideoFormat with the translation of
                // "TimeWarp1" and of "TimeWarp".
                LocalizedName = string.Format(format, bonusString, bonusText);
            }
            else
            {
                LocalizedName = parts[1];
            }
            // An empty icon part is stored as null so the binding sees no icon rather than an
            // empty path.
            Icon = string.IsNullOrEmpty(parts[2]) ? null : parts[2];
            UpdateProduct();
        }

        private readonly Property<string> localizedNameProperty = new Property<string>();

        public string LocalizedName {
            get
            {
                return this.localizedNameProperty.Value;
            }
            set
            {
                this.localizedNameProperty.Value = value;
            }
        }
        private readonly Property<string> dealStringProperty = new Property<string>();

        public string DealString
        {
            get
            {
                return this.dealStringProperty.Value;
            }
            set
            {
                this.dealStringProperty.Value = value;
            }
        }

        private readonly Property<string> iconProperty = new Property<string>();

        public string Icon {
            get
            {
                return this.iconProperty.Value;
            }
            set
            {
                this.iconProperty.Value = value;
            }
        }

        private readonly Property<float> remainingTimeProperty = new Property<float>();

        /// <summary>
        /// Refreshed by Update about once per second from
        /// PremiumManager.CurrentRemainingDailyRewardTime, only while there is no special deal.
        /// </summary>
        public float RemainingTime {
            get
            {
                return this.remainingTimeProperty.Value;
            }
            set
            {
                this.remainingTimeProperty.Value = value;
            }
        }

        private readonly Property<string> remainingTimeStringProperty = new Property<string>();

        public string RemainingTimeString {
            // Null when the remaining time is zero or less.
            get
            {
                return this.remainingTimeStringProperty.Value;
            }
            set
            {
                this.remainingTimeStringProperty.Value = value;
            }
        }

        public string Placement { 
            get
            {
                // Same name that setDailyDeal passes to IsAdAvailableForPlacement.
                return "DailyDeal";
            }
        }

        public string FullVideoIdentifier {
            get
            {
                return Placement;
            }
        }

        /// <summary>
        /// For video deals a validated reward counts as a purchase click; clicked is set before the
        /// call so a second validation on the same instance does nothing. Other deal kinds ignore
        /// validation here.
        /// </summary>
        public override void OnRewardValidated()
        {
            if (ProductName.Contains("Video") && !clicked)
            {
                clicked = true;
                OnPurchaseClicked();
            }
        }

        /// <summary>
        /// Claims the deal first, then opens the store page.
        /// </summary>
        public void OnRateClicked()
        {
            OnPurchaseClicked();
            Ingame.Instance.MetaContext.OpenStorePage();
        }

        /// <summary>
        /// Claims the deal first, then opens the feedback flow of the options context.
        /// </summary>
        public void OnFeedbackClicked()
        {
            OnPurchaseClicked();
            Ingame.Instance.MetaContext.OptionsContext.OnFeedbackClicked();
        }
    }


    //##### SpecialDeal ##### 
    public class SpecialDeal: GemPackageEntry
    {
        /// <summary>
        /// The GemPackageEntry field is private, so this class keeps its own reference;
        /// UpdateProduct uses it to create the BundleContext.
        /// </summary>
        IAPPopupContext parentContext;

        public SpecialDeal(IAPPopupContext parentContext) : base(parentContext)
        {
            this.parentContext = parentContext;
        }

        /// <summary>
        /// Property: DealType.
        /// </summary>
        private readonly Property<string> dealTypeProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the deal type.
        /// </summary>
        /// <value>The deal type.</value>
        public string DealType {
            get
            {
                // Set by the handle* methods to "KredsPackage", "PremiumPackage", "WebLink" or
                // "Sale"; updatePackageWorth compares it by exact string.
                return this.dealTypeProperty.Value;
            }
            set
            {
                this.dealTypeProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: LocalizedName.
        /// </summary>
        private readonly Property<string> localizedNameProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the localized name.
        /// </summary>
        /// <value>The localized name.</value>
        public string LocalizedName {
            get
            {
                return this.localizedNameProperty.Value;
            }
            set
            {
                this.localizedNameProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: HeaderText.
        /// </summary>
        private readonly Property<string> headerTextProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        /// <value>The header text.</value>
        public string HeaderText {
            get
            {
                return this.headerTextProperty.Value;
            }
            set
            {
                this.headerTextProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: Description.
        /// </summary>
        private readonly Property<string> descriptionProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description {
            get
            {
                return this.descriptionProperty.Value;
            }
            set
            {
                this.descriptionProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: ButtonLabel.
        /// </summary>
        private readonly Property<string> buttonLabelProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the button label.
        /// </summary>
        /// <value>The button label.</value>
        public string ButtonLabel {
            get
            {
                return this.buttonLabelProperty.Value;
            }
            set
            {
                this.buttonLabelProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: Icon.
        /// </summary>
        private readonly Property<string> iconProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon {
            get
            {
                return this.iconProperty.Value;
            }
            set
            {
                this.iconProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: BigIcon.
        /// </summary>
        private readonly Property<string> bigIconProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the big icon.
        /// </summary>
        /// <value>The big icon.</value>
        public string BigIcon {
            get
            {
                return this.bigIconProperty.Value;
            }
            set
            {
                this.bigIconProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: FreeLabel.
        /// </summary>
        private readonly Property<string> freeLabelProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the label for the free percent. Can be 'ForFreeFormat' for e.g. 'for free' or 'PriceDiscountFormat' for the discount e.g. '20% off'.
        /// </summary>
        /// <value>The label for the free percent.</value>
        public string FreeFormat {
            get
            {
                // Besides the two keys named above, the code also sets "LimitedOffer" (package
                // worth zero) and "GemSale" (a sale whose action opens the IAP shop).
                return this.freeLabelProperty.Value;
            }
            set
            {
                this.freeLabelProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: RemainingTime.
        /// </summary>
        private readonly Property<float> remainingTimeProperty = new Property<float>();

        /// <summary>
        /// Gets or sets the remaining time of the offer.
        /// </summary>
        /// <value>The remaining time.</value>
        public float RemainingTime {
            get
            {
                // Copied from PremiumManager.CurrentRemainingPromotionTime when the deal is built
                // and about once per second in Update.
                return this.remainingTimeProperty.Value;
            }
            set
            {
                this.remainingTimeProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: RemainingTimeString.
        /// </summary>
        private readonly Property<string> remainingTimeStringProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the string for the remaining time of the offer (is set to null if the offer does not have a remaining time).
        /// </summary>
        /// <value>The remaining time string.</value>
        public string RemainingTimeString {
            get
            {
                // Update sets it to null when the remaining time is above seven days or not
                // positive.
                return this.remainingTimeStringProperty.Value;
            }
            set
            {
                this.remainingTimeStringProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: Bundle.
        /// </summary>
        private readonly Property<BundleContext> bundleProperty = new Property<BundleContext>();

        /// <summary>
        /// Gets or sets the bundle with the booster pack rewards.
        /// </summary>
        /// <value>The bundle.</value>
        public BundleContext Bundle {
            get
            {
                // Null unless the package holds more than two premium items, once UpdateProduct
                // has run.
                return this.bundleProperty.Value;
            }
            set
            {
                this.bundleProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: MultiplierText.
        /// </summary>
        private readonly Property<string> multiplierTextProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the booster reward text (e.g. x60 Seconds).
        /// </summary>
        /// <value>The multiplier text.</value>
        public string MultiplierText {
            get
            {
                // Only set for FastForward products under the new deal layout, and cleared for
                // every multiplier product.
                return this.multiplierTextProperty.Value;
            }
            set
            {
                this.multiplierTextProperty.Value = value;
            }
        }

        /// <summary>
        /// Adds up the item counts of all premium items in the package; e.g. {A:1, B:2} sums to 3
        /// and shows a bundle, {A:2} sums to 2 and does not.
        /// </summary>
        private bool showWithBundleContext()
        {
            Dictionary<string, int> items = PremiumManager.CountPremiumItemsInPackage(ProductName);
            int sum = 0;
            foreach (var values in items.Values)
            {
                sum += values;
            }

            return sum > 2;
        }

        /// <summary>
        /// Declared with new, so it runs only when called through a reference typed SpecialDeal or
        /// a subclass that does not hide it; a call through a GemPackageEntry reference runs the
        /// base version only.
        /// </summary>
        public new void UpdateProduct()
        {
            base.UpdateProduct();
            if (showWithBundleContext())
            {
                // An existing bundle is kept and updated, so bindings keep pointing at the same
                // object; without enough items it is dropped.
                if(Bundle == null)
                {
                    Bundle = new BundleContext(parentContext);
                }
                Bundle.ProductName = this.ProductName;
                Bundle.UpdateProductName(this.ProductName);
            }
            else
            {
                Bundle = null;
            }
        }
    }

    //##### PackageDeal ##### 
    public class PackageDeal : SpecialDeal
    {

        /// <summary>
        /// Property: PackageWorth.
        /// </summary>
        private readonly Property<double> packageWorthProperty = new Property<double>();

        /// <summary>
        /// Gets or sets the sum of the booster packs in Gems.
        /// </summary>
        /// <value>The package worth.</value>
        public double PackageWorth {
            // Gem worth of the package's booster packs, from PremiumManager.CalcPackageWorthInGems
            // in updatePackageWorth.
            get
            {
                return this.packageWorthProperty.Value;
            }
            set
            {
                this.packageWorthProperty.Value = value;
            }
        }

        /// <summary>
        /// Property: TotalWorth.
        /// </summary>
        private readonly Property<double> totalWorthProperty = new Property<double>();

        /// <summary>
        /// Gets or sets the total worth. Includes PackageWorth and in case of a KredsPackage the Kreds Reward in Gems.
        /// </summary>
        /// <value>The total worth.</value>
        public double TotalWorth {
            get
            {
                // Set in updatePackageWorth: package worth plus RewardAmount for KredsPackage,
                // package worth alone for PremiumPackage.
                return this.totalWorthProperty.Value;
            }
            set
            {
                this.totalWorthProperty.Value = value;
            }
        }

        public PackageDeal(IAPPopupContext parentContext) : base(parentContext)
        {
        }
    }

    /// <summary>
    /// A package that also grants the premium currency reward; validation adds closing the
    /// promotion to the base gem package tracking.
    /// </summary>
    public class KredsPackageDeal : PackageDeal
    {
        public KredsPackageDeal(IAPPopupContext parentContext) : base(parentContext)
        {
            // Created up front so a bundle exists before UpdateProduct runs; UpdateProduct still
            // sets it to null if the package has two or fewer items.
            Bundle = new BundleContext(parentContext);
        }

        public override void OnRewardValidated()
        {
            // Resolves to GemPackageEntry's tracking, since neither SpecialDeal nor PackageDeal
            // overrides it.
            base.OnRewardValidated();
            Ingame.Instance.MetaContext.OnPromotionClosed();
        }
    }

    //##### PremiumPackageDeal ##### 
    public class PremiumPackageDeal : PackageDeal
    {

        /// <summary>
        /// Property: PurchaseItemContext.
        /// </summary>
        private readonly Property<PremiumItemPurchaseContext> purchaseItemContextProperty = new Property<PremiumItemPurchaseContext>();

        /// <summary>
        /// Gets or sets the purchase item context required to purchase the premium.
        /// </summary>
        /// <value>The purchase item context.</value>
        public PremiumItemPurchaseContext PurchaseItemContext {
            // Its product is either the single purchasable item of the package or the whole
            // package; see UpdateProduct below.
            get
            {
                return this.purchaseItemContextProperty.Value;
            }
            set
            {
                this.purchaseItemContextProperty.Value = value;
            }
        }

        public PremiumPackageDeal(IAPPopupContext parentContext) : base(parentContext)
        {
            // Created in the constructor because UpdateProduct writes to it without a null check.
            PurchaseItemContext = new PremiumItemPurchaseContext(parentContext);
        }

        /// <summary>
        /// Empty on purpose in effect: validations of these deals are neither logged nor reported
        /// as an IAP transaction here.
        /// </summary>
        public override void OnRewardValidated()
        {
        }

        /// <summary>
        /// Also hides the base method with new; handlePremiumPackage calls it through a
        /// PremiumPackageDeal reference, while updatePackageWorth's call through PackageDeal runs
        /// only SpecialDeal's version.
        /// </summary>
        public new void UpdateProduct()
        {
            base.UpdateProduct();

            List<string> items = PremiumManager.GetProductItems(ProductName);
            // One or two items means the first item is bought directly, e.g. ["X"] gives "X"; zero
            // or more than two items means the whole product, e.g. three items give ProductName.
            if (items.Count > 0 && items.Count <= 2)
            {
                PurchaseItemContext.ProductName = items[0];
            }
            else
            {
                PurchaseItemContext.ProductName = ProductName;
            }
            PurchaseItemContext.UpdateProduct();
        }
    }

    //##### WebLinkDeal ##### 
    public class WebLinkDeal : SpecialDeal
    {

        /// <summary>
        /// Property: Address.
        /// </summary>
        private readonly Property<string> addressProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the link address.
        /// </summary>
        /// <value>The address.</value>
        public string Address {
            // Taken from the first product item in handleWebLink.
            get
            {
                return this.addressProperty.Value;
            }
            set
            {
                this.addressProperty.Value = value;
            }
        }
        /// <summary>
        /// Property: ActionButtonText.
        /// </summary>
        private readonly Property<string> actionButtonTextProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the text of the 'Action' button.
        /// </summary>
        /// <value>The action button text.</value>
        public string ActionButtonText {
            get
            {
                // Taken from the third product item in handleWebLink.
                return this.actionButtonTextProperty.Value;
            }
            set
            {
                this.actionButtonTextProperty.Value = value;
            }
        }

        public WebLinkDeal(IAPPopupContext parentContext) : base(parentContext)
        {
        }

        public void OnAddressClicked()
        {
            // Tracks the click with the address as label and -1 as value before leaving the game.
            Tracking.Manager.TrackEvent(Tracking.Events.WebLinkClicked.ToString(), Tracking.EventCategories.Social.ToString(), Address, -1);
            Application.OpenURL(Address);
        }
    }

    //##### Sale ##### 
    public class Sale : SpecialDeal
    {

        /// <summary>
        /// Property: ActionPopup.
        /// </summary>
        private readonly Property<string> actionPopupProperty = new Property<string>();

        /// <summary>
        /// Gets or sets the action popup which will open after the offer is clicked.
        /// </summary>
        /// <value>The action popup.</value>
        public string ActionPopup {
            get
            {
                // The first product item of the sale, read in handleSale; OnPopupClicked decides
                // by it what to open.
                return this.actionPopupProperty.Value;
            }
            set
            {
                this.actionPopupProperty.Value = value;
            }
        }

        public Sale(IAPPopupContext parentContext) : base(parentContext)
        {
        }

        /// <summary>
        /// "IAP" opens the IAP shop and leaves the promotion open; every other value first closes
        /// the promotion, so an unrecognized value only closes it.
        /// </summary>
        public void OnPopupClicked()
        {
            if (ActionPopup.Equals("IAP"))
            {
                Ingame.Instance.MetaContext.OnIAPClicked();
            }
            else
            {
                PopupContext popupContext = Ingame.Instance.GameViewContext.PopupContext;

                Ingame.Instance.MetaContext.OnPromotionClosed();

                if (ActionPopup.Equals("ResetPopup"))
                {//##### ResetPopup ##### 
                    popupContext.OnLevelup();
                }
                else if (ActionPopup.StartsWith("Premium"))
                {//##### PremiumPopup##### 
                    // The text after "Premium" names the item shop tab, e.g. "PremiumBoosters"
                    // selects tab "Boosters".
                    var tabName = ActionPopup.Substring("Premium".Length);
                    Ingame.Instance.MetaContext.ActivePremiumTab = tabName;
                    Ingame.Instance.MetaContext.OnItemShopClicked(null);
                }
                else if (ActionPopup.Equals("DynastyTab"))
                {//##### DynastyPopup ##### 
                    Ingame.Instance.ActiveGameTab = "MetaGame";
                }
            }
        }
    }

    /// <summary>
    /// Shared by webLinkPromoOpened and webLinkPromoClosed, so removal finds the element that was
    /// added.
    /// </summary>
    private static string WEBLINKBUTTON_ID = "CICWebLinkButton";
    /// <summary>
    /// Holds its own single quotes because it is inserted directly as a JavaScript string literal;
    /// opacity 0 makes the fixed-position button invisible.
    /// </summary>
    private static string WEBLINKBUTTON_CSS = "'position:fixed; top:579px; left:320px; height:60px; width:360px; opacity:0;'";

    /// <summary>
    /// Starts at -1 so the first updateValuesFromInventory call refreshes, unless
    /// PremiumManager.InventoryVersion is itself -1.
    /// </summary>
    private int currentInventoryVersion = -1;

    /// <summary>
    /// The tier 1 package; its price per reward unit is the reference rate for every free percent
    /// calculation.
    /// </summary>
    GemPackageEntry referenceGemPackage;

    /// <summary>
    /// Tiers are added in order 1 to 5, so GemPackages is in tier order; the first inventory
    /// refresh runs once all entries exist.
    /// </summary>
    public IAPPopupContext()
    {
        referenceGemPackage  = addGemPackageEntry(1, "GemShopUI/HandFullOfGems");
        addGemPackageEntry(2, "GemShopUI/PouchOfGems");
        addGemPackageEntry(3, "GemShopUI/PlumpBagOfGems");
        addGemPackageEntry(4, "GemShopUI/ChestOfGems");
        addGemPackageEntry(5, "GemShopUI/TreasuryOfGems");
        updateValuesFromInventory();
    }

    /// <summary>
    /// In the same units as elapsed; Update's twelve-hour limit is written in seconds, which makes
    /// this two hours.
    /// </summary>
    private const float TIME_TO_BLINK_AGAIN = 7200f;
    /// <summary>
    /// Starts at the threshold so a deal blinks on the first timed update.
    /// </summary>
    private float timeSinceOpenedLastTime = TIME_TO_BLINK_AGAIN;
    /// <summary>
    /// Starts at 1 so the first Update call runs the timed work at once.
    /// </summary>
    private float lastTimerUpdates = 1f;



    /// <summary>
    /// Property: PremiumCurrency.
    /// </summary>
    private readonly Property<double> premiumCurrencyProperty = new Property<double>();

    /// <summary>
    /// Gets or sets the premium currency.
    /// </summary>
    /// <value>The premium currency.</value>
    public double PremiumCurrency
    {
        get
        {
            // Update writes it only when PremiumManager.CurrentPremiumCurrency differs.
            return this.premiumCurrencyProperty.Value;
        }
        set
        {
            this.premiumCurrencyProperty.Value = value;
        }
    }

    /// <summary>
    /// Property: LastPremiumPrice.
    /// </summary>
    private readonly Property<int> lastPremiumPriceProperty = new Property<int>();

    /// <summary>
    /// Gets or sets the price of the premium item bought last.
    /// </summary>
    /// <value>The price of the premium item bought last.</value>
    public int LastPremiumPrice
    {
        get
        {
            // Set by NotEnoughPremium to the price of the product the player could not afford.
            return this.lastPremiumPriceProperty.Value;
        }
        set
        {
            this.lastPremiumPriceProperty.Value = value;
        }
    }

    private readonly Property<int> lastPremiumPriceDifferenceProperty = new Property<int>();

    public int LastPremiumPriceDifference
    {
        // price minus current currency, truncated to int; e.g. price 500 with 320 held gives 180,
        // and a negative value when enough is held.
        get
        {
            return this.lastPremiumPriceDifferenceProperty.Value;
        }
        set
        {
            this.lastPremiumPriceDifferenceProperty.Value = value;
        }
    }

    private readonly Property<string> lastPremiumNameProperty = new Property<string>();

    public string LastPremiumName
    {
        get
        {
            // Display name from NotEnoughPremium with newlines replaced by spaces; GemPackageEntry
            // reports it with each validated purchase.
            return this.lastPremiumNameProperty.Value;
        }
        set
        {
            this.lastPremiumNameProperty.Value = value;
        }
    }

    /// <summary>
    /// Property: GemPackages.
    /// </summary>
    private readonly Property<Collection<GemPackageEntry>> gemPackagesProperty = new Property<Collection<GemPackageEntry>>(new Collection<GemPackageEntry>());

    /// <summary>
    /// Gets or sets the gem packages.
    /// </summary>
    /// <value>The gem packages.</value>
    public Collection<GemPackageEntry> GemPackages
    {
        get
        {
            // Filled once by the constructor; updateValuesFromInventory iterates it.
            return this.gemPackagesProperty.Value;
        }
        set
        {
            this.gemPackagesProperty.Value = value;
        }
    }

    /// <summary>
    /// Property: CurrentSpecialDeal.
    /// </summary>
    private readonly Property<SpecialDeal> currentSpecialDealProperty = new Property<SpecialDeal>();

    /// <summary>
    /// Gets or sets the current special deal.
    /// </summary>
    /// <value>The current special deal.</value>
    public SpecialDeal CurrentSpecialDeal {
        get
        {
            // Rebuilt by setSpecialDeal when the first promoted product changes; null when there
            // is no promotion or handlePremiumPackage declines.
            return this.currentSpecialDealProperty.Value;
        }
        set
        {
            this.currentSpecialDealProperty.Value = value;
        }
    }

    /// <summary>
    /// Property: CurrentDailyDeal.
    /// </summary>
    private readonly Property<DailyDealReward> currentDailyDealProperty = new Property<DailyDealReward>();

    /// <summary>
    /// Gets or sets the daily deal reward.
    /// </summary>
    /// <value>The current daily reward.</value>
    public DailyDealReward CurrentDailyDeal {
        get
        {
            return this.currentDailyDealProperty.Value;
        }
        set
        {
            // Checks the old value before replacing it, so only a previously set deal loses its
            // DealString.
            if (currentDailyDealProperty.Value != null)
            {// So that the old reward does not do anything after a new one was created
                currentDailyDealProperty.Value.DealString = null;
            }
            this.currentDailyDealProperty.Value = value;
        }
    }

    /// <summary>
    /// Property: BlinkSpecialDeal.
    /// </summary>
    private readonly Property<bool> blinkSpecialDealProperty = new Property<bool>();

    /// <summary>
    /// Gets or sets a value indicating whether ui shop should blink.
    /// </summary>
    /// <value><c>true</c> if ui shop should blink; otherwise, <c>false</c>.</value>
    public bool BlinkSpecialDeal {
        get
        {
            // Set about once per second in Update when the timer since the last OnPromotionOpened
            // reaches TIME_TO_BLINK_AGAIN.
            return this.blinkSpecialDealProperty.Value;
        }
        set
        {
            this.blinkSpecialDealProperty.Value = value;
        }
    }

    /// <summary>
    /// Property: RemainingTimeString.
    /// </summary>
    private readonly Property<string> remainingTimeStringProperty = new Property<string>();

    /// <summary>
    /// Gets or sets the remaining time string.
    /// </summary>
    /// <value>The remaining time string.</value>
    public string RemainingTimeString {
        get
        {
            // Mirrors the special deal's countdown string, or the daily deal's when no special
            // deal exists, and is null when neither exists.
            return this.remainingTimeStringProperty.Value;
        }
        set
        {
            this.remainingTimeStringProperty.Value = value;
        }
    }

    /// <summary>
    /// Property: CrossPromoVisible.
    /// </summary>
    private readonly Property<bool> crossPromoVisibleProperty = new Property<bool>(false);

    /// <summary>
    /// Gets or sets a value indicating whether the button to start the cross promo popup is visible. Becomes visible after the first tutorial is completed and the configured time has passed.
    /// </summary>
    /// <value><c>true</c> if cross promo visible; otherwise, <c>false</c>.</value>
    public bool CrossPromoVisible {
        get
        {
            // Set by Update and cleared by the link and decline handlers.
            return this.crossPromoVisibleProperty.Value;
        }
        set
        {
            this.crossPromoVisibleProperty.Value = value;
        }
    }

    private readonly Property<bool> premiumPackagePromoDealProperty = new Property<bool>();
    public bool PremiumPackagePromoDeal
    {
        // This class only sets it to true, for KredsPackage promotions.
        get { return this.premiumPackagePromoDealProperty.Value; }
        set { this.premiumPackagePromoDealProperty.Value = value; }
    }

    private readonly Property<bool> promoNeedsImageProperty = new Property<bool>();
    public bool PromoNeedsImage
    {
        // This class only sets it to true, when a deal has a big icon and is not a bundle, starter
        // package or gem product.
        get { return this.promoNeedsImageProperty.Value; }
        set { this.promoNeedsImageProperty.Value = value; }
    }

    private readonly Property<bool> promoNeedsTextProperty = new Property<bool>();
    public bool PromoNeedsText
    {
        // This class only sets it to true, for Sale products under the new layout and for starter
        // bundles and packages.
        get { return this.promoNeedsTextProperty.Value; }
        set { this.promoNeedsTextProperty.Value = value; }
    }

    private readonly Property<bool> starterpackAndBoosterPromoDealProperty = new Property<bool>();
    public bool StarterpackAndBoosterPromoDeal
    {
        // This class only sets it to true, for PremiumPackage promotions.
        get { return this.starterpackAndBoosterPromoDealProperty.Value; }
        set { this.starterpackAndBoosterPromoDealProperty.Value = value; }
    }

    private readonly Property<bool> isStarterPackProperty = new Property<bool>(false);
    public bool IsStarterPack
    {
        // Reset to false for every new special deal and set to true only for StarterBundle
        // products.
        get { return this.isStarterPackProperty.Value; }
        set { this.isStarterPackProperty.Value = value; }
    }

    /// <summary>
    /// The product name is "GemPackageTier" plus the tier, e.g. tier 3 gives "GemPackageTier3"; the
    /// entry is appended to GemPackages and returned.
    /// </summary>
    private GemPackageEntry addGemPackageEntry(int tier, string packImage)
    {
        var entry = new GemPackageEntry(this);
        entry.ProductName = "GemPackageTier" + tier;
        entry.PackImage = packImage;
        GemPackages.Add(entry);
        return entry;
    }

    /// <summary>
    /// Fills name, description, header, remaining time and icon shared by all special deals, from
    /// the first promoted product. Products with a multiplier above 1 get formatted texts; the rest
    /// use direct lookups with fallbacks. The product loca key, the new-layout overrides and
    /// PremiumManager's description then take precedence in that order.
    /// </summary>
    private void initSpecialDealCommonProperties(SpecialDeal newSpecialDeal) {
        newSpecialDeal.ProductName = PremiumManager.CurrentPromotedProducts[0];
        string basicDescription = null;
        string localizedName = null;
        int multi = PremiumManager.GetProductMulti(newSpecialDeal.ProductName);
        // Remote flag, defaulting to true, that selects the new deal texts.
        bool useNew = MIDEVIA.Constants.Instance.GetRemoteBool("NewDailyDealTab", true);
        if (multi > 1)
        {
            // Finds the first run of digits but removes its length from the end, which strips
            // trailing digits: "IncomeEvent3" gives keyBase "IncomeEvent".
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(newSpecialDeal.ProductName, "[0-9]+");
            string keyBase = newSpecialDeal.ProductName;
            if (useNew)
            {
                keyBase = "AbTest_" + newSpecialDeal.ProductName;
                // Falls back to the plain product name when no AbTest_ translation exists.
                if(LeanLocalization.GetTranslationText(keyBase) == null) {
                    keyBase = newSpecialDeal.ProductName;
                }
            }
            // When the name has digits, this replaces keyBase, including any AbTest_ choice made
            // above.
            if (m.Success)
            {
                keyBase = newSpecialDeal.ProductName.Substring(0, newSpecialDeal.ProductName.Length - m.Value.Length);
            }
            string nameFormat = LeanLocalization.GetTranslationText(keyBase);
            string baseDescription = LeanLocalization.GetTranslationText(keyBase + "Description");
            // A second description line is added only for multipliers up to 5, and only when it is
            // translated.
            if (multi <= 5)
            {
                string descriptionPart2 = LeanLocalization.GetTranslationText(keyBase + "DescriptionPart2");
                if (!string.IsNullOrEmpty(descriptionPart2))
                {
                    baseDescription += "\n" + descriptionPart2;
                }
            }

            if(!useNew) {
                baseDescription += "\n" + LeanLocalization.GetTranslationText("TimedEventSuffix");
            }

            // A word for the multiplier, e.g. key "Multi3"; without a translation the plain number
            // is used.
            string multiString = LeanLocalization.GetTranslationText("Multi" + multi);
            if (multiString == null)
            {
                multiString = multi.ToString();
            }
            newSpecialDeal.MultiplierText = null;
            string points;
            // Short texts such as "3" or texts of the form "x3" are used as they are. Otherwise
            // the new layout shows "3x" and the old one shows the word followed by "(x3)".
            if (multiString.Length <= 2 || (multiString.ToLower().StartsWith("x") && Char.IsDigit(multiString.ElementAt(1))))
            {
                points = multiString;
            }
            else if (useNew)
            {
                points = string.Format("{0}x", multi);
                if (newSpecialDeal.ProductName.StartsWith("FastForward"))
                {
                    newSpecialDeal.MultiplierText = points;
                }
            } else {
                points = string.Format("{0} (x{1})", multiString, multi);
            }
            // Lore events put the plain number into {1} and into the name, after points has
            // already been built from the word.
            if (keyBase.StartsWith("BonusLoreEvent"))
            {
                multiString = multi.ToString();
            }
            if (baseDescription != null)
            {
                // {0} of the description is points, {1} the multiplier text.
                basicDescription = string.Format(baseDescription, points, multiString);
            }
            if (nameFormat != null)
            {
                localizedName = string.Format(nameFormat, multiString);
                // Only the first character is upper-cased; the rest of the name is kept.
                if (!string.IsNullOrEmpty(localizedName) && Char.IsLower(localizedName[0]))
                {
                    localizedName = Char.ToUpper(localizedName[0]) + localizedName.Substring(1);
                }
            }
        }
        else
        {
            // Name fallbacks in order: translation of the product name, PremiumManager's display
            // name, then the product name itself.
            basicDescription = LeanLocalization.GetTranslationText(newSpecialDeal.ProductName + "Description");
            localizedName = LeanLocalization.GetTranslationText(newSpecialDeal.ProductName);
            if (localizedName == null)
            {
                localizedName = PremiumManager.GetProductDisplayName(newSpecialDeal.ProductName);
                if (localizedName == null)
                {
                    localizedName = newSpecialDeal.ProductName;
                }
            }
        }

        // A translation of the product's loca key overrides the title; otherwise the title worked
        // out above is kept.
        string onScreenOfferTitle = LeanLocalization.GetTranslationText(PremiumManager.GetProductLocaKey(newSpecialDeal.ProductName));
        if (onScreenOfferTitle == null)
        {
            onScreenOfferTitle = localizedName; //Use default Title as fallback
        }
        localizedName = onScreenOfferTitle;
        // Likewise, the loca key's description wins over the one worked out above.
        newSpecialDeal.Description = LeanLocalization.GetTranslationText(PremiumManager.GetProductLocaKey(newSpecialDeal.ProductName) + "Description") ?? basicDescription;
        newSpecialDeal.LocalizedName = localizedName;

        newSpecialDeal.HeaderText = LeanLocalization.GetTranslationText("DailyDeal");

        // Under the new layout, sales and starter products build description and header from their
        // bundle value; StarterBundle and StarterPackage look up the fixed names rather than the
        // product name.
        if (useNew)
        {
            if (newSpecialDeal.ProductName.StartsWith("Sale"))
            {
                BundleContext bundle = new BundleContext(this);
                bundle.UpdateProductName(newSpecialDeal.ProductName);
                // {0} is the bundle value with an "x" appended, {1} the final reward amount.
                newSpecialDeal.Description = string.Format(getAbTestLocaKeyOrDefault("SaleDescription"), bundle.Value + "x", newSpecialDeal.FinalRewardAmount);
                newSpecialDeal.HeaderText = getAbTestLocaKeyOrDefault("Sale");
                PromoNeedsText = true;
            }
            if (newSpecialDeal.ProductName.StartsWith("StarterBundle"))
            {
                BundleContext bundle = new BundleContext(this);
                bundle.UpdateProductName("StarterBundle");
                newSpecialDeal.Description = string.Format(getAbTestLocaKeyOrDefault("StarterBundleDescription"), bundle.Value + "x");
                newSpecialDeal.HeaderText = getAbTestLocaKeyOrDefault("StarterBundle");
            }
            if (newSpecialDeal.ProductName.StartsWith("StarterPackage"))
            {
                BundleContext bundle = new BundleContext(this);
                bundle.UpdateProductName("StarterPackage");
                // Here {1} is RewardAmount, not FinalRewardAmount as for sales.
                newSpecialDeal.Description = string.Format(getAbTestLocaKeyOrDefault("StarterPackageDescription"), bundle.Value + "x", newSpecialDeal.RewardAmount);
                newSpecialDeal.HeaderText = getAbTestLocaKeyOrDefault("StarterPackage");
            }
        }

        // Last fallback when every translation was missing or empty.
        if (string.IsNullOrEmpty(newSpecialDeal.Description))
        {
            newSpecialDeal.Description = PremiumManager.GetProductDescription(newSpecialDeal.ProductName);
        }
        newSpecialDeal.RemainingTime = PremiumManager.CurrentRemainingPromotionTime;
        IsStarterPack = false;

        // The order of these checks matters: "StarterPackage" contains "Pack" and takes the first
        // branch, so IsStarterPack stays false; "StarterBundle" skips it and reaches the third
        // branch; "GemSale" does not start with "Sale" and gets its own icon.
        if ((newSpecialDeal.ProductName.Contains("Bundle") && !(newSpecialDeal.ProductName.Contains("StarterBundle"))) || newSpecialDeal.ProductName.Contains("Pack") || newSpecialDeal.ProductName.StartsWith("Sale"))
        {
            newSpecialDeal.Icon = "Sprites/BundleOnscreenOffer";
        }
        else if (newSpecialDeal.ProductName.StartsWith("IncomeEvent"))
        {
            newSpecialDeal.Icon = "Sprites/IncomeEventOnscreenOffer";
        }
        else if (newSpecialDeal.ProductName.Contains("StarterBundle"))
        {
            IsStarterPack = true;
            newSpecialDeal.Icon = "Sprites/BundleOnscreenOffer";
        }
        else if (newSpecialDeal.ProductName.StartsWith("Research_SpeedEvent"))
        {
            newSpecialDeal.Icon = "Sprites/ResearchEventOnscreenOffer";
        }
        else if (newSpecialDeal.ProductName.StartsWith("Vendor_RevenueEvent"))
        {
            newSpecialDeal.Icon = "Sprites/MerchantEventOnscreenOffer";
        }
        else if (newSpecialDeal.ProductName.StartsWith("BonusLoreEvent"))
        {
            newSpecialDeal.Icon = "Sprites/LoreEventOnscreenOffer";
        }
        else if (newSpecialDeal.ProductName.StartsWith("Click_OutputEvent"))
        {
            newSpecialDeal.Icon = "Sprites/ClickEventOnscreenOffer";
        }
        else if (newSpecialDeal.ProductName.StartsWith("FastForward"))
        {
            // The only branch that sets BigIcon, so among fresh deals only FastForward products
            // can make PromoNeedsImage true below.
            newSpecialDeal.Icon = "Sprites/SpeedEventOnscreenOffer";
            newSpecialDeal.BigIcon = "Sprites/Speedpromo3";
        }
        else if (newSpecialDeal.ProductName.StartsWith("GemSale"))
        {
            newSpecialDeal.Icon = "Sprites/GemSaleOnscreenOffer";
        }
        else if (newSpecialDeal.ProductName.StartsWith("FreeGemsContest"))
        {
            newSpecialDeal.Icon = "Sprites/ShareScreenshotContestOnscreenOffer";
        }
        else
        {
            newSpecialDeal.Icon = "Sprites/Deals_shopIcon";
        }
        if (newSpecialDeal.ProductName.Contains("StarterBundle") || newSpecialDeal.ProductName.Contains("StarterPackage"))
        {
            PromoNeedsText = true;
        }

        if (!newSpecialDeal.ProductName.Contains("Bundle") && !newSpecialDeal.ProductName.Contains("StarterPackage") && !newSpecialDeal.ProductName.Contains("Gem") && newSpecialDeal.BigIcon != null)
        {
            PromoNeedsImage = true;
        }
        // Remote flag, defaulting to true, that swaps in the other icon for sales and starter
        // bundles after the chain above.
        if (MIDEVIA.Constants.Instance.GetRemoteBool("NewOnScreenOfferIcons", true))
        {
            applyAbTestIcons(newSpecialDeal);
        }
    }

    /// <summary>
    /// Prefers the "AbTest_" variant of a key; returns null when neither key is translated.
    /// </summary>
    private string getAbTestLocaKeyOrDefault(string locaKeyName)
    {
        string result = LeanLocalization.GetTranslationText("AbTest_" + locaKeyName);
        if (result == null)
        {
            result = LeanLocalization.GetTranslationText(locaKeyName);
        }
        return result;
    }

    private void applyAbTestIcons(IAPPopupContext.SpecialDeal newSpecialDeal) {
        if (newSpecialDeal.ProductName.StartsWith("Sale") || newSpecialDeal.ProductName.Contains("StarterBundle"))
        {
            newSpecialDeal.Icon = "Sprites/ABTestPremiumSaleOnScreenOffer";
        }
    }

    /// <summary>
    /// Price per reward unit of the tier 1 package, as Price divided by RewardAmount;
    /// updateValuesFromInventory uses the same expression inline.
    /// </summary>
    public double CalcReferencePrice ()
    {
        return referenceGemPackage.Price / referenceGemPackage.RewardAmount;
    }

    /// <summary>
    /// Only KredsPackage deals, and PremiumPackage deals whose product has more than two items, get
    /// worth values; other deals and a null deal are left untouched. The cast relies on the handle*
    /// methods creating PackageDeal subclasses for these two types.
    /// </summary>
    private void updatePackageWorth(SpecialDeal specialDeal)
    {
        if(specialDeal != null)
        {
            if (specialDeal.DealType.Equals("KredsPackage") || (specialDeal.DealType.Equals("PremiumPackage") && PremiumManager.GetProductItems(specialDeal.ProductName).Count > 2))
            {
                PackageDeal packDeal = specialDeal as PackageDeal;
                // Typed PackageDeal, so this runs SpecialDeal's UpdateProduct, even for a
                // PremiumPackageDeal.
                packDeal.UpdateProduct();

                int packagePrice = PremiumManager.CalcPackageWorthInGems(specialDeal.ProductName);
                packDeal.PackageWorth = packagePrice;
                if (specialDeal.DealType.Equals("KredsPackage"))
                {
                    double referencePrice = CalcReferencePrice();

                    // Worth is converted into a price with the reference rate and compared with
                    // the real price; e.g. worth 1000 at rate 0.01 against price 8 gives 10/8 - 1
                    // = 0.25.
                    packDeal.TotalWorth = packagePrice + packDeal.RewardAmount;
                    double totalOffer = packDeal.TotalWorth * referencePrice;
                    packDeal.FreePercent = Math.Round((totalOffer / packDeal.Price) - 1, 2);
                }
                else
                {
                    packDeal.TotalWorth = packagePrice;
                    // Compares the gem worth with the price directly, with no reference rate.
                    packDeal.FreePercent = Math.Round((packDeal.TotalWorth / packDeal.Price) - 1, 2);
                }

                // Savings under 3% are shown as none.
                if (packDeal.FreePercent < 0.03)
                {
                    packDeal.FreePercent = 0;
                }
                packDeal.ButtonLabel = packDeal.LocalizedName;
                // A package with no worth is labelled a limited offer and its FreePercent is
                // forced to 1.
                if (packDeal.TotalWorth > 0)
                {
                    packDeal.FreeFormat = "ForFreeFormat";
                }
                else
                {
                    packDeal.FreeFormat = "LimitedOffer";
                    packDeal.FreePercent = 1;
                }
            }
        }
    }

    /// <summary>
    /// DealType is set first because updatePackageWorth checks it, and
    /// initSpecialDealCommonProperties sets ProductName before UpdateProduct reads it.
    /// </summary>
    private SpecialDeal handleKredsPackage()
    {
        var kredsPackageDeal = new KredsPackageDeal(this);
        kredsPackageDeal.DealType = "KredsPackage";
        initSpecialDealCommonProperties(kredsPackageDeal);
        kredsPackageDeal.UpdateProduct();
        updatePackageWorth(kredsPackageDeal);
        Tracking.Manager.PresentPromotion(kredsPackageDeal.ProductName);
        return kredsPackageDeal;
    }

    private SpecialDeal handlePremiumPackage()
    {
        // Returning null leaves no special deal; since the promoted product then never matches,
        // Update calls setSpecialDeal again on every tick while it stays promoted.
        if (Ingame.Instance.EventOverlayContext.UseAltVersion && PremiumManager.CurrentPromotedProducts[0].StartsWith("Event"))
        {
            return null;
        }
        var premPackageDeal = new PremiumPackageDeal(this);
        premPackageDeal.DealType = "PremiumPackage";
        initSpecialDealCommonProperties(premPackageDeal);
        // Set here as well because updatePackageWorth only sets the label for packages with more
        // than two items.
        premPackageDeal.ButtonLabel = premPackageDeal.LocalizedName;
        // Runs PremiumPackageDeal's own UpdateProduct, which also updates PurchaseItemContext.
        premPackageDeal.UpdateProduct();
        updatePackageWorth(premPackageDeal);
        Tracking.Manager.PresentPromotion(premPackageDeal.ProductName);
        return premPackageDeal;
    }

    private SpecialDeal handleWebLink()
    {
        var webLink = new WebLinkDeal(this);
        webLink.DealType = "WebLink";
        initSpecialDealCommonProperties(webLink);

        // Product items are read by position: address, fallback button label, action button text;
        // three items are needed.
        List<string> items = PremiumManager.GetProductItems(webLink.ProductName);
        webLink.Address = items[0];
        webLink.ButtonLabel = webLink.LocalizedName != null ? webLink.LocalizedName : items[1];
        webLink.ActionButtonText = items[2];
        webLink.FreeFormat = "ForFreeFormat";
        return webLink;
    }

    private SpecialDeal handleSale()
    {
        var sale = new Sale(this);
        sale.DealType = "Sale";
        initSpecialDealCommonProperties(sale);

        List<string> items = PremiumManager.GetProductItems(sale.ProductName);
        sale.ButtonLabel = sale.LocalizedName;
        sale.ActionPopup = items[0];

        // Price and reward are read as percentages: price 30 gives FreePercent 0.7 with
        // PriceDiscountFormat, reward 20 gives 0.2 with ForFreeFormat.
        int price = PremiumManager.GetProductPrice(sale.ProductName);
        int reward = PremiumManager.GetProductReward(sale.ProductName);

        // A sale leading to the IAP shop always shows 0.5; with neither price nor reward,
        // FreeFormat stays unset and FreePercent stays 0.
        if (sale.ActionPopup.Equals("IAP"))
        {
            sale.FreeFormat = "GemSale";
            sale.FreePercent = 0.5;
        }
        else if (price > 0)
        {
            sale.FreeFormat = "PriceDiscountFormat";
            sale.FreePercent = 1 - (price * 0.01);
        }
        else if (reward > 0)
        {
            sale.FreeFormat = "ForFreeFormat";
            sale.FreePercent = reward * 0.01;
        }
        return sale;
    }

    /// <summary>
    /// Builds a fresh deal object for the current promotion type; an empty type clears the deal,
    /// while an unknown type is logged and the previous deal stays.
    /// </summary>
    private void setSpecialDeal()
    {
        string promoType = PremiumManager.CurrentPromotionType;

        if (String.IsNullOrEmpty(promoType))
        {
            CurrentSpecialDeal = null;
            return;
        }

        if (promoType.Equals("KredsPackage"))
        {//##### KredsPackage##### 
            CurrentSpecialDeal = handleKredsPackage();
            // IsStarterPack is reset here after initSpecialDealCommonProperties, so a Kreds
            // package is never shown as a starter pack.
            PremiumPackagePromoDeal = true;
            IsStarterPack = false;
        }
        else if (promoType.Equals("PremiumPackage"))
        {//##### PremiumPackage##### 
            CurrentSpecialDeal = handlePremiumPackage();
            StarterpackAndBoosterPromoDeal = true;
        }
        else if (promoType.Equals("WebLink"))
        {//##### WebLink##### 
            CurrentSpecialDeal = handleWebLink();
        }
        else if (promoType.Equals("Sale"))
        {//##### Sale##### 
            CurrentSpecialDeal = handleSale();
        }
        else
        {
            Debug.LogWarning("Client cannot handle promotion type " + promoType);
        }
    }

    private void setDailyDeal()
    {
        string currDailyReward = PremiumManager.CurrentDailyReward;
        // A video deal needs an ad available for the "DailyDeal" placement; otherwise no daily
        // deal is shown.
        if (!String.IsNullOrEmpty(currDailyReward) && (!currDailyReward.StartsWith("DailyVideo") || Updater.Instance.PlatformManager.IsAdAvailableForPlacement("DailyDeal")))
        {
            // Non-rate deals are shown only when friends are disabled; with friends enabled, only
            // DailyRate deals are.
            bool rateOrFeedback = !Ingame.Instance.MetaContext.EnableFriends || currDailyReward.StartsWith("DailyRate");

            if (rateOrFeedback)
            {
                if (CurrentDailyDeal != null)
                {
                    // Clearing first goes through the setter, which nulls the old deal's
                    // DealString before the new deal replaces it.
                    CurrentDailyDeal = null;
                }
                CurrentDailyDeal = new DailyDealReward(currDailyReward, this);
            }
            else
            {
                CurrentDailyDeal = null;
            }
        }
        else
        {
            CurrentDailyDeal = null;
        }
    }

    /// <summary>
    /// Called with the time since the last call. Deals are rebuilt on every call when their source
    /// changed, timed countdown work runs about once per second, and the inventory refresh runs
    /// last so it sees the deals built in this call.
    /// </summary>
    public void Update(float elapsed)
    {
        // Counts up until one unit has passed; the leftover is dropped, e.g. steps of 0.6 reach
        // 1.2, run the timed work and restart at 0.
        lastTimerUpdates += elapsed;
        bool execUpdates = lastTimerUpdates >= 1;
        if (execUpdates)
        {
            lastTimerUpdates = 0f;
        }

        int currency = PremiumManager.CurrentPremiumCurrency;
        if (PremiumCurrency != currency)
        {
            PremiumCurrency = currency;
        }

        // An empty or null promoted list also triggers setSpecialDeal, which then finds no
        // promotion type or clears the deal, on every call.
        if (PremiumManager.CurrentPromotedProducts == null // promoted product just changed
            || PremiumManager.CurrentPromotedProducts.Count <= 0
            || !PremiumManager.CurrentPromotedProducts[0].Equals(CurrentSpecialDeal != null ? CurrentSpecialDeal.ProductName : null))
        {
            setSpecialDeal();
        }

        // attention! must run after specialDeal setter because daily deal does not take priority
        if (CurrentDailyDeal == null || !CurrentDailyDeal.DealString.Equals(PremiumManager.CurrentDailyReward))
        {
            // Also runs on every call while no daily deal exists, since CurrentDailyDeal stays
            // null.
            setDailyDeal();
        }

        if (CurrentSpecialDeal != null)
        {
            // The blink timer only advances while the promotion has less than twelve hours left.
            const float MAX_DISPLAY_TIMER = 12f * 3600; //12 hours
            if (CurrentSpecialDeal.RemainingTime < MAX_DISPLAY_TIMER)
            {
                timeSinceOpenedLastTime += elapsed;
            }

            if (execUpdates)
            {
                CurrentSpecialDeal.RemainingTime = PremiumManager.CurrentRemainingPromotionTime;
                // Countdowns longer than seven days or already expired are hidden.
                if (CurrentSpecialDeal.RemainingTime > 7 * 24 * 3600 || CurrentSpecialDeal.RemainingTime <= 0)
                {
                    CurrentSpecialDeal.RemainingTimeString = null;
                }
                else
                {
                    CurrentSpecialDeal.RemainingTimeString = MIDEVIA.LocaHelper.AsTimeString(CurrentSpecialDeal.RemainingTime, true);
                }
                BlinkSpecialDeal = timeSinceOpenedLastTime >= TIME_TO_BLINK_AGAIN;
            }

            // Copied on every call, not only on timed updates.
            RemainingTimeString = CurrentSpecialDeal.RemainingTimeString;
        }
        else if (CurrentDailyDeal != null)
        {
            if (execUpdates)
            {
                CurrentDailyDeal.RemainingTime = PremiumManager.CurrentRemainingDailyRewardTime;
                CurrentDailyDeal.RemainingTimeString = CurrentDailyDeal.RemainingTime > 0 ? MIDEVIA.LocaHelper.AsTimeString(CurrentDailyDeal.RemainingTime, true) : null;
                RemainingTimeString = CurrentDailyDeal.RemainingTimeString;
                BlinkSpecialDeal = timeSinceOpenedLastTime >= TIME_TO_BLINK_AGAIN;
            }
        }
        else
        {
            RemainingTimeString = null;
        }

        updateValuesFromInventory();

        // Shown at most once per device: only after the tutorial is done, while no "ISCPromoShown"
        // preference exists, and once the remote time is positive and has been exceeded by the
        // elapsed time since start of day.
        if (!CrossPromoVisible && Ingame.Instance.CoreModel != null && Ingame.Instance.CoreModel.FTUEManager.FTUECompleted && !PlayerPrefs.HasKey("ISCPromoShown"))
        {
            double crossPromoTime = MIDEVIA.Constants.Instance.GetRemoteDouble("TimeToCrossPromo");
            if (crossPromoTime > 0 && Ingame.Instance.CoreModel.Score.ElapsedSinceStartDay > crossPromoTime)
            {
                CrossPromoVisible = true;
                Tracking.Manager.TrackEvent("CrossPromoVisible", "General");
            }
        }
    }

    public void OnOpenCrossPromo()
    {
        Tracking.Manager.TrackEvent("CrossPromoOpened", "General");
        Ingame.Instance.MetaContext.CrossPromoPopup = true;
    }

    public void OnCrossPromoLink()
    {
        // Only the existence of the key matters to Update, so this and the decline handler both
        // hide the cross promo for good.
        PlayerPrefs.SetInt("ISCPromoShown", 1);
        Tracking.Manager.TrackEvent("CrossPromoLink", "General");
        // The chained assignment closes the popup and hides its button in one step.
        Ingame.Instance.MetaContext.CrossPromoPopup = CrossPromoVisible = false;
        Application.OpenURL("https://promo-link.example/crosspromo");
    }

    public void OnCrossPromoDecline()
    {
        PlayerPrefs.SetInt("ISCPromoShown", 0);
        Tracking.Manager.TrackEvent("CrossPromoDecline", "General");
        Ingame.Instance.MetaContext.CrossPromoPopup = CrossPromoVisible = false;
    }

    /// <summary>
    /// Runs only when PremiumManager's inventory version changes. Each gem package is refreshed and
    /// gets its badge, then the current deal's worth is updated, then every gem package's free
    /// percent is recomputed against tier 1.
    /// </summary>
    private void updateValuesFromInventory()
    {
        int inventoryVersion = PremiumManager.InventoryVersion;
        if (currentInventoryVersion != inventoryVersion)
        {
            currentInventoryVersion = inventoryVersion;

            foreach (var premiumPack in GemPackages)
            {
                premiumPack.UpdateProduct();

                string badgeAndColor = PremiumManager.GetProductBadgeAndColor(premiumPack.ProductName);
                if (!String.IsNullOrEmpty(badgeAndColor))
                {
                    // The badge string has the form "TEXT|RRGGBB"; e.g. "BEST|FF8000" gives badge
                    // "BEST" and color (255, 128, 0) / 255.
                    string[] parts = badgeAndColor.Split('|');
                    if (parts.Length > 0 && !string.IsNullOrEmpty(parts[0]))
                    {
                        premiumPack.ExtraBadge = parts[0];
                    }
                    // Only the first six characters of the color part are read.
                    if (parts.Length > 1 && !string.IsNullOrEmpty(parts[1]) && parts[1].Length >= 6)
                    {
                        string r = parts[1].Substring(0, 2);
                        string g = parts[1].Substring(2, 2);
                        string b = parts[1].Substring(4, 2);
                        premiumPack.BadgeColor = new Color(Convert.ToUInt32(r, 16) / 255.0f, Convert.ToUInt32(g, 16) / 255.0f, Convert.ToUInt32(b, 16) / 255.0f);
                    }
                }
            }

            updatePackageWorth(CurrentSpecialDeal);

            // Read after the loop, so the reference rate uses tier 1's freshly updated price and
            // reward.
            double gemRef = referenceGemPackage.Price / referenceGemPackage.RewardAmount;
            foreach (var gemPack in GemPackages)
            {
                double rewardAmount = gemPack.FinalRewardAmount;
                double reward = rewardAmount * gemRef;
                int price = gemPack.FinalPrice;
                // e.g. reward 550 at rate 0.01 is worth 5.5; against a final price of 5 this gives
                // 0.1, shown as 10% free.
                gemPack.FreePercent = Math.Round((reward / price) - 1, 2);
                // Below 3% counts as no saving, the same rule as for package deals.
                if (gemPack.FreePercent < 0.03)
                {
                    gemPack.FreePercent = 0;
                }
            }
        }
    }

    /// <summary>
    /// Maps an item to its booster pack and returns the localized name of that pack's token icon.
    /// </summary>
    private string getLocalizedTokenName(string tokenName)
    {
        BoosterPackTemplate boosterPack = PremiumManager.GetBoosterPackForItem(tokenName);
        return ItemShopContext.GetLocaForItem(boosterPack.TokenIcon);
    }

    /// <summary>
    /// Records the product the player could not afford and opens the IAP shop. The display name is
    /// tried as the product's translation, then the current premium package deal's title when its
    /// purchase item is this product, then the small or large bundle formats, and finally the raw
    /// product name.
    /// </summary>
    public void NotEnoughPremium(string productName, int price, bool trackClickPromotion = true)
    {
        // On the CIC platform with no connection, nothing is recorded and no shop opens.
        if (Updater.IsCIC && Ingame.Instance.MetaContext.HasNoInternetConnection(true))
        { // No IAP shop without an internet connection
            return;
        }

        string productDescription = LeanLocalization.GetTranslationText(productName);
        // A null productName never matches here, since Equals(null) is false.
        if (CurrentSpecialDeal is PremiumPackageDeal && (CurrentSpecialDeal as PremiumPackageDeal).PurchaseItemContext.ProductName.Equals(productName))
        {
            productDescription = CurrentSpecialDeal.LocalizedName;
        }

        if (string.IsNullOrEmpty(productDescription) && productName != null)
        {
            List<string> items = PremiumManager.GetProductItems(productName);

            // The bundle formats name the token of the first product item.
            if (items != null && productName.EndsWith("SmallBundle"))
                productDescription = String.Format(LeanLocalization.GetTranslationText("SmallBundleFormat"), getLocalizedTokenName(items.FirstOrDefault()));
            else if (items != null && (productName.EndsWith("Large1Bundle") || productName.EndsWith("Large2Bundle")))
                productDescription = String.Format(LeanLocalization.GetTranslationText("LargeBundleFormat"), getLocalizedTokenName(items.FirstOrDefault()));
        }

        // Still null only when productName is null, as from OpenIAPShop.
        productDescription = productDescription ?? productName;

        Debug.Log("Open premium shop for " + productDescription);
        // Newlines are replaced so the name fits on one line in tracking and labels.
        LastPremiumName = productDescription != null ? productDescription.Replace('\n', ' ') : productName;
        LastPremiumPrice = price;
        LastPremiumPriceDifference = (int)(price - PremiumCurrency);
		Ingame.Instance.MetaContext.OnIAPClicked();

        if (trackClickPromotion) {
            Tracking.Manager.ClickPromotion(false, productName);
        }
    }

    /// <summary>
    /// Only web link deals get the page overlay button.
    /// </summary>
    public void OnOpen()
    {
        if (CurrentSpecialDeal is WebLinkDeal)
        {
            webLinkPromoOpened();
        }
    }

    public void OnClose()
    {
        // Removes the button only if webLinkPromoOpened created it.
        if (webLinkButtonActive)
        {
            webLinkPromoClosed();
        }
    }

    /// <summary>
    /// Tracks whether the overlay button exists, so OnClose does not remove it twice.
    /// </summary>
    private bool webLinkButtonActive = false;

    /// <summary>
    /// Puts an invisible button over the deal's link on the web page, which opens the deal's
    /// address.
    /// </summary>
    private void webLinkPromoOpened()
    {
        WebLinkDeal webLink = CurrentSpecialDeal as WebLinkDeal;
        // Runs the script in the hosting web page. The doubled braces are string.Format escapes
        // that become the single braces of the click handler, which opens the deal's address in a
        // new window.
        Application.ExternalEval(string.Format("var b=document.createElement('button');b.id='{0}';b.style.cssText={1};b.onclick=function(){{window.open('{2}','_blank');}};document.body.appendChild(b);", WEBLINKBUTTON_ID, WEBLINKBUTTON_CSS, webLink.Address));
        webLinkButtonActive = true;
    }

    private void webLinkPromoClosed()
    {
        // Removes the button by its id, and does nothing if no such element exists.
        Application.ExternalEval(string.Format("var b=document.getElementById('{0}');if(b)b.parentNode.removeChild(b);", WEBLINKBUTTON_ID));
        webLinkButtonActive = false;
    }

    /// <summary>
    /// No product and price 0: LastPremiumName becomes null and LastPremiumPriceDifference becomes
    /// minus the current currency.
    /// </summary>
    public void OpenIAPShop()
    {
        NotEnoughPremium(null, 0);
    }

    public void OnPromotionOpened()
    {
        // Resets the blink timer, so the blink stops at the next timed update and returns after
        // TIME_TO_BLINK_AGAIN.
        timeSinceOpenedLastTime = 0f;
        Ingame.Instance.MetaContext.OnItemShopClicked("DailyDeal");
        // Tracks the special deal's product, or "DailyDeal" when only a daily deal is shown.
        Tracking.Manager.ClickPromotion(true, CurrentSpecialDeal != null ? CurrentSpecialDeal.ProductName : "DailyDeal");
    }
}
