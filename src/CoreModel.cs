using UnityEngine;

/// <summary>
/// The game's model, as far as the views ask for it.
/// </summary>
public class CoreModel
{
    public FTUEManager FTUEManager { get; } = new FTUEManager();

    public Score Score { get; } = new Score();
}

/// <summary>
/// The first-time user experience, the tutorial.
/// </summary>
public class FTUEManager
{
    public bool FTUECompleted { get; set; }
}

public class Score
{
    private readonly float startOfDay = Time.time;

    /// <summary>
    /// Gets the seconds of game time since the day started.
    /// </summary>
    public float ElapsedSinceStartDay
    {
        get { return Time.time - this.startOfDay; }
    }
}
