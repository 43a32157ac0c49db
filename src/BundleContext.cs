using Slash.Unity.DataBind.Core.Data;

/// <summary>
/// The bundle view of a product's package: how many items it holds.
/// </summary>
public class BundleContext : Context
{
    /// <summary>
    /// Created for a deal of the gem shop, which shows the bundle.
    /// </summary>
    public BundleContext(IAPPopupContext iapContext)
    {
    }

    private readonly Property<string> productNameProperty = new Property<string>();
    public string ProductName
    {
        get { return this.productNameProperty.Value; }
        set { this.productNameProperty.Value = value; }
    }

    private readonly Property<int> valueProperty = new Property<int>();

    /// <summary>
    /// Gets or sets the number of items in the product's package.
    /// </summary>
    public int Value
    {
        get { return this.valueProperty.Value; }
        set { this.valueProperty.Value = value; }
    }

    public void UpdateProductName(string productName)
    {
        this.ProductName = productName;
        this.Value = PremiumManager.GetProductItems(productName).Count;
    }
}
