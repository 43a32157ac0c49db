/*
 * Game view data context holding a popup context, created with a new PopupContext so it starts
 * non-null.
 */
using Slash.Unity.DataBind.Core.Data;

public class GameViewContext : Context
{
    private readonly Property<PopupContext> popupContextProperty = new Property<PopupContext>(new PopupContext());
    public PopupContext PopupContext
    {
        get { return this.popupContextProperty.Value; }
        set { this.popupContextProperty.Value = value; }
    }
}
