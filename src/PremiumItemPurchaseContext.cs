/// <summary>
/// An item of the catalog bought with gems.
/// </summary>
public class PremiumItemPurchaseContext : GemPurchaseRewardContext
{
    public PremiumItemPurchaseContext(IAPPopupContext iapContext) : base(iapContext)
    {
    }
}
