/*
 * Shows the level-up popup: OnLevelup sets LevelupVisible, which a bound view follows; nothing
 * here sets it back to false.
 */
using Slash.Unity.DataBind.Core.Data;

/// <summary>
/// The popups of the game view.
/// </summary>
public class PopupContext : Context
{
    private readonly Property<bool> levelupVisibleProperty = new Property<bool>();
    public bool LevelupVisible
    {
        get { return this.levelupVisibleProperty.Value; }
        set { this.levelupVisibleProperty.Value = value; }
    }

    public void OnLevelup()
    {
        this.LevelupVisible = true;
    }
}
