using UnityEngine;

/// <summary>
/// The start of the game's views: creates the model and the contexts, and runs the gem shop's
/// timers every frame.
/// </summary>
public class Ingame : MonoBehaviour
{
    public static Ingame Instance { get; private set; }

    public CoreModel CoreModel { get; private set; }

    public MetaContext MetaContext { get; private set; }

    public GameViewContext GameViewContext { get; private set; }

    public EventOverlayContext EventOverlayContext { get; private set; }

    /// <summary>
    /// Gets or sets the tab the game view shows.
    /// </summary>
    public string ActiveGameTab { get; set; }

    private void Awake()
    {
        Instance = this;
        this.CoreModel = new CoreModel();
        this.GameViewContext = new GameViewContext();
        this.EventOverlayContext = new EventOverlayContext();
        this.MetaContext = new MetaContext();
    }

    private void Update()
    {
        this.MetaContext.IAPPopupContext.Update(Time.deltaTime);
    }
}
