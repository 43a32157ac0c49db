/*
 * Tests three scene services: MusicManager loading a clip by name and playing it on the
 * AudioSource beside it, PlayerPrefsSaveImpl reading back stored values and its defaults for
 * missing keys, and RegisterWindowTarget adding its transform to WindowManager.Targets.
 */
using MIDEVIA;
using UnityEngine;
using Xunit;

/// <summary>
/// The scene services: music, saved values and window targets.
/// </summary>
public class SceneServiceTests : SceneTest
{
    [Fact]
    public void MusicManagerPlaysAClipLoadedByName()
    {
        GameObject music = new GameObject("Music");
        AudioSource source = music.AddComponent<AudioSource>();
        music.AddComponent<MusicManager>();
        Host.RunFrame(0.02f);

        MusicManager.PlayMusic("Fail");

        Assert.Equal("Fail", source.clip.name);
        Assert.True(source.isPlaying);
    }

    [Fact]
    public void PlayerPrefsSaveImplStoresAndGivesNullOrMinValueForMissingKeys()
    {
        SaveInterface save = new PlayerPrefsSaveImpl();

        save.SetString("name", "Anna");
        save.SetInt("level", 7);

        Assert.Equal("Anna", save.GetString("name"));
        Assert.Equal(7, save.GetInt("level"));
        Assert.Null(save.GetString("missing"));
        // A missing int key reads as int.MinValue rather than 0, so a stored 0 can be told apart
        // from no value.
        Assert.Equal(int.MinValue, save.GetInt("missing"));
    }

    [Fact]
    public void RegisterWindowTargetRegistersItsTransformOnStart()
    {
        WindowManager windows = new GameObject("Windows").AddComponent<WindowManager>();
        RegisterWindowTarget target = new GameObject("Shop").AddComponent<RegisterWindowTarget>();
        // TargetId is set after the component is added but before the first frame, because
        // registration happens on Start.
        target.TargetId = "Shop";

        Host.RunFrame(0.02f);

        Assert.Same(target.transform, windows.Targets["Shop"]);
    }
}
