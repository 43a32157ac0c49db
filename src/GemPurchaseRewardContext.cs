/// <summary>
/// A product paid with gems. With too few gems, the gem shop opens for the missing ones instead.
/// </summary>
public class GemPurchaseRewardContext : BasePurchaseRewardContext
{
    private readonly IAPPopupContext iapContext;

    public GemPurchaseRewardContext(IAPPopupContext iapContext)
    {
        this.iapContext = iapContext;
    }

    public override void OnPurchaseClicked()
    {
        if (PremiumManager.CurrentPremiumCurrency < this.FinalPrice)
        {
            this.iapContext.NotEnoughPremium(this.ProductName, this.FinalPrice);
            return;
        }

        PremiumManager.CurrentPremiumCurrency += (int)this.FinalRewardAmount - this.FinalPrice;
        // Free claims spend no gems, so only a paid claim reports a spend.
        if (this.FinalPrice > 0)
        {
            Tracking.Manager.GemsTransaction(this.ProductName, this.FinalPrice);
        }
    }
}
