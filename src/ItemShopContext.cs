using Lean;
using Slash.Unity.DataBind.Core.Data;

public class ItemShopContext : Context
{
    /// <summary>
    /// The item's translated name, else the icon's name.
    /// </summary>
    public static string GetLocaForItem(string icon)
    {
        return LeanLocalization.GetTranslationText(icon) ?? icon;
    }
}
