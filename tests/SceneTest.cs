using System.Collections.Generic;
using MIDEVIA;
using UnityEngine;
using Xunit;

// The game's statics (scene, clock, saved preferences) are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test in an empty scene with no saved preferences and no remote values, as a fresh
/// start of the game.
/// </summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        Constants.Instance.SetRemoteValues(new Dictionary<string, string>());
    }

    protected static void RunFor(float seconds, float frame = 0.02f)
    {
        for (float time = 0; time < seconds - 0.0001f; time += frame)
        {
            Host.RunFrame(frame);
        }
    }
}
