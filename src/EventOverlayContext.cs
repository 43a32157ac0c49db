using Slash.Unity.DataBind.Core.Data;

public class EventOverlayContext : Context
{
    private readonly Property<bool> useAltVersionProperty = new Property<bool>();

    /// <summary>
    /// Gets or sets whether events show in the alternate overlay instead of as promotions.
    /// </summary>
    public bool UseAltVersion
    {
        get { return this.useAltVersionProperty.Value; }
        set { this.useAltVersionProperty.Value = value; }
    }
}
