/*
 * Holds the meta screen's state as bindable properties and turns calls from its views into changes
 * of them. The constructor creates the IAP popup and options child contexts, so views and
 * OnIAPClicked find them already set. Opening the IAP popup raises its flag and then calls the
 * child context's OnOpen. The item shop and no-internet handlers only set flags, and the store
 * page goes straight to Application.OpenURL.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

/// <summary>
/// The meta game's views: the gem shop, the item shop and the popups over them. Each "open" sets a
/// property that a view binds.
/// </summary>
public class MetaContext : Context
{
    /// <summary>
    /// The page that OpenStorePage hands to Application.OpenURL.
    /// </summary>
    private const string STORE_PAGE_ADDRESS = "https://store-link.example/game";

    public MetaContext()
    {
        // OnIAPClicked calls OnOpen on this context, so it has to exist before the first click.
        this.IAPPopupContext = new IAPPopupContext();
        this.OptionsContext = new OptionsContext();
    }

    private readonly Property<IAPPopupContext> iapPopupContextProperty = new Property<IAPPopupContext>();
    public IAPPopupContext IAPPopupContext
    {
        get { return this.iapPopupContextProperty.Value; }
        set { this.iapPopupContextProperty.Value = value; }
    }

    private readonly Property<OptionsContext> optionsContextProperty = new Property<OptionsContext>();
    public OptionsContext OptionsContext
    {
        get { return this.optionsContextProperty.Value; }
        set { this.optionsContextProperty.Value = value; }
    }

    private readonly Property<bool> iapPopupVisibleProperty = new Property<bool>();
    public bool IAPPopupVisible
    {
        get { return this.iapPopupVisibleProperty.Value; }
        set { this.iapPopupVisibleProperty.Value = value; }
    }

    private readonly Property<bool> itemShopVisibleProperty = new Property<bool>();
    public bool ItemShopVisible
    {
        get { return this.itemShopVisibleProperty.Value; }
        set { this.itemShopVisibleProperty.Value = value; }
    }

    private readonly Property<string> activePremiumTabProperty = new Property<string>();
    public string ActivePremiumTab
    {
        get { return this.activePremiumTabProperty.Value; }
        set { this.activePremiumTabProperty.Value = value; }
    }

    private readonly Property<bool> enableFriendsProperty = new Property<bool>();
    public bool EnableFriends
    {
        get { return this.enableFriendsProperty.Value; }
        set { this.enableFriendsProperty.Value = value; }
    }

    private readonly Property<bool> crossPromoPopupProperty = new Property<bool>();
    public bool CrossPromoPopup
    {
        get { return this.crossPromoPopupProperty.Value; }
        set { this.crossPromoPopupProperty.Value = value; }
    }

    private readonly Property<bool> noInternetPopupProperty = new Property<bool>();
    public bool NoInternetPopup
    {
        get { return this.noInternetPopupProperty.Value; }
        set { this.noInternetPopupProperty.Value = value; }
    }

    public void OnIAPClicked()
    {
        this.IAPPopupVisible = true;
        // The visibility flag is set first, then the popup context prepares itself in OnOpen.
        this.IAPPopupContext.OnOpen();
    }

    /// <summary>
    /// Opens the item shop on the tab; null keeps the active tab.
    /// </summary>
    public void OnItemShopClicked(string tab)
    {
        if (tab != null)
        {
            this.ActivePremiumTab = tab;
        }
        this.ItemShopVisible = true;
    }

    public void OnPromotionClosed()
    {
        // Only hides the shop and leaves ActivePremiumTab as it is, so a later
        // OnItemShopClicked(null) reopens the shop on the same tab.
        this.ItemShopVisible = false;
    }

    public void OpenStorePage()
    {
        Application.OpenURL(STORE_PAGE_ADDRESS);
    }

    public bool HasNoInternetConnection(bool showPopup)
    {
        // Unity's reachability only says whether a network route is available, not whether any
        // server answers.
        bool offline = Application.internetReachability == NetworkReachability.NotReachable;
        // This only raises the popup flag and never clears it; pass false to test the connection
        // without showing anything.
        if (offline && showPopup)
        {
            this.NoInternetPopup = true;
        }
        return offline;
    }
}
