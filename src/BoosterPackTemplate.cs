/// <summary>
/// A booster pack of the catalog, found by the name of the item it gives.
/// </summary>
public class BoosterPackTemplate
{
    public string Name;

    public string TokenIcon;
}
