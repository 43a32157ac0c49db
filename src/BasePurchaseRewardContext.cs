using Slash.Unity.DataBind.Core.Data;

/// <summary>
/// A product that can be bought, with the figures the catalog gives it. The catalog has no sale
/// figures, so the final price and reward are the price and reward.
/// </summary>
public class BasePurchaseRewardContext : Context
{
    private readonly Property<string> productNameProperty = new Property<string>();

    /// <summary>
    /// Gets or sets the product name. Setting it reads the product's figures.
    /// </summary>
    public string ProductName
    {
        get
        {
            return this.productNameProperty.Value;
        }
        set
        {
            this.productNameProperty.Value = value;
            this.UpdateProduct();
        }
    }

    private readonly Property<int> priceProperty = new Property<int>();
    public int Price
    {
        get { return this.priceProperty.Value; }
        set { this.priceProperty.Value = value; }
    }

    private readonly Property<double> rewardAmountProperty = new Property<double>();
    public double RewardAmount
    {
        get { return this.rewardAmountProperty.Value; }
        set { this.rewardAmountProperty.Value = value; }
    }

    private readonly Property<int> finalPriceProperty = new Property<int>();
    public int FinalPrice
    {
        get { return this.finalPriceProperty.Value; }
        set { this.finalPriceProperty.Value = value; }
    }

    private readonly Property<double> finalRewardAmountProperty = new Property<double>();
    public double FinalRewardAmount
    {
        get { return this.finalRewardAmountProperty.Value; }
        set { this.finalRewardAmountProperty.Value = value; }
    }

    private readonly Property<string> rewardIdentifierProperty = new Property<string>();
    public string RewardIdentifier
    {
        get { return this.rewardIdentifierProperty.Value; }
        set { this.rewardIdentifierProperty.Value = value; }
    }

    /// <summary>
    /// Reads the product's figures from the catalog again.
    /// </summary>
    public void UpdateProduct()
    {
        this.Price = PremiumManager.GetProductPrice(this.ProductName);
        this.RewardAmount = PremiumManager.GetProductReward(this.ProductName);
        this.FinalPrice = this.Price;
        this.FinalRewardAmount = this.RewardAmount;
        this.RewardIdentifier = this.ProductName;
    }

    /// <summary>
    /// Buys the product through the store. A paid answer keeps its order id, credits the reward
    /// gems and validates the reward.
    /// </summary>
    public virtual void OnPurchaseClicked()
    {
        Updater.Instance.PlatformManager.Purchase(this.ProductName, orderId =>
        {
            PremiumManager.LastOrderId = orderId;
            PremiumManager.CurrentPremiumCurrency += (int)this.FinalRewardAmount;
            this.OnRewardValidated();
        });
    }

    public virtual void OnRewardValidated()
    {
    }
}
