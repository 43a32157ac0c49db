/*
 * Each test adds binding components to fresh GameObjects beside the UI component they drive. It
 * then sets a bound value (Data, Phrase, Number or Command) or calls a UI callback, and checks the
 * UI state or what the component pushes through ValueChanged. Listeners go on ValueChanged before
 * the change, since only later pushes are recorded. Host.RunFrame and RunFor advance game time,
 * which the blink and language cases rely on.
 */
using System;
using Lean;
using MIDEVIA;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The bound view components, on objects of a scene as Unity runs them.
/// </summary>
public class BindingTests : SceneTest
{
    [Fact]
    public void FailColorSetterShowsTheBoundStateAndBlinksWithTheFailSound()
    {
        GameObject sound = new GameObject("Sound");
        AudioSource source = sound.AddComponent<AudioSource>();
        sound.AddComponent<SoundManager>();
        GameObject label = new GameObject("Label");
        TextMeshProUGUI text = label.AddComponent<TextMeshProUGUI>();
        FailColorSetter setter = label.AddComponent<FailColorSetter>();
        Host.RunFrame(0.02f);

        setter.Data.Value = true;
        Assert.Equal(Color.red, text.color);
        // Flash turns the text white at once and starts the clip named Fail. Within 0.06 s the
        // bound red is back, and it is still red 0.3 s later, so one blink is brief and does not
        // repeat on its own.
        setter.Flash.Value = true;
        Assert.Equal(Color.white, text.color);
        Assert.Equal("Fail", source.clip.name);
        Assert.True(source.isPlaying);
        RunFor(0.06f);
        Assert.Equal(Color.red, text.color);
        RunFor(0.3f);
        Assert.Equal(Color.red, text.color);

        // A false Flash starts nothing; a data change during a blink stops it.
        setter.Flash.Value = false;
        setter.Data.Value = false;
        setter.Flash.Value = true;
        RunFor(0.06f);
        // This true-then-false pair changes the data while the blink just started may still be
        // running; 0.1 s on, the text must show white, the color expected for a false value.
        setter.Data.Value = true;
        setter.Data.Value = false;
        RunFor(0.1f);
        Assert.Equal(Color.white, text.color);
    }

    [Fact]
    public void ImageSpriteSetterHidesTheImageWithoutSpriteAndRestoresItsAlpha()
    {
        GameObject icon = new GameObject("Icon");
        Image image = icon.AddComponent<Image>();
        ImageSpriteSetter setter = icon.AddComponent<ImageSpriteSetter>();
        Sprite coin = new Sprite { name = "Coin" };
        // The half alpha is what the setter must bring back: a null sprite drops alpha to 0, and
        // the next non-null sprite restores 0.5 rather than 1.
        image.color = new Color(1, 1, 1, 0.5f);

        setter.Data.Value = coin;
        Assert.Same(coin, image.sprite);
        Assert.Equal(0.5f, image.color.a);
        setter.Data.Value = null;
        Assert.Null(image.sprite);
        Assert.Equal(0, image.color.a);
        setter.Data.Value = new Sprite();
        Assert.Equal(0.5f, image.color.a);
    }

    [Fact]
    public void ListViewIconsSelectionGetterPushesThePickedIndex()
    {
        GameObject list = new GameObject("List");
        ListViewIcons view = list.AddComponent<ListViewIcons>();
        ListViewIconsSelectionGetter getter = list.AddComponent<ListViewIconsSelectionGetter>();
        object pushed = null;
        getter.ValueChanged += value => pushed = value;

        // Select alone makes the getter push the boxed index 2 and hold it as its Value.
        view.Select(2);

        Assert.Equal(2, pushed);
        Assert.Equal(2, getter.Value);
    }

    [Fact]
    public void ListViewIconsSelectionSetterSelectsTheBoundIndex()
    {
        GameObject list = new GameObject("List");
        ListViewIcons view = list.AddComponent<ListViewIcons>();
        ListViewIconsSelectionSetter setter = list.AddComponent<ListViewIconsSelectionSetter>();

        // Setting Data selects index 3 on the sibling list at once, with no frame run.
        setter.Data.Value = 3;

        Assert.Equal(3, view.SelectedIndex);
    }

    [Fact]
    public void LocalizedStringDataProviderTranslatesAndRefreshesOnLanguageChange()
    {
        LeanLocalization localization = new GameObject("Localization").AddComponent<LeanLocalization>();
        LocalizedStringDataProvider provider = new GameObject("Text").AddComponent<LocalizedStringDataProvider>();
        object shown = null;
        provider.ValueChanged += value => shown = value;

        provider.Phrase.Value = "AbbreviationDays";
        Assert.Equal("d", shown);
        // An unknown phrase falls back to the phrase itself.
        provider.Phrase.Value = "NoSuchPhrase";
        Assert.Equal("NoSuchPhrase", shown);

        provider.Phrase.Value = "AbbreviationDays";
        localization.CurrentLanguage = "German";
        // After the switch and one frame, the provider shows the bare phrase, the same fallback as
        // for an unknown phrase, so it translated again for the new language.
        Host.RunFrame(0.02f);
        Assert.Equal("AbbreviationDays", shown);
    }

    [Fact]
    public void MoneyStringFormatterFormatsOnlyDoubles()
    {
        MoneyStringFormatter formatter = new GameObject("Money").AddComponent<MoneyStringFormatter>();
        object shown = null;
        formatter.ValueChanged += value => shown = value;

        formatter.Number.Value = 12345678.0;
        Assert.Equal("$12.3E6", shown);
        formatter.IsMoney = false;
        formatter.ForcePercent = true;
        formatter.Number.Value = 0.25;
        Assert.Equal("25%", shown);
        // 5 is an int, not a double, so it is not formatted and an empty string is pushed.
        formatter.Number.Value = 5;
        Assert.Equal(string.Empty, shown);
    }

    [Fact]
    public void PointerEnterAndExitFireTheirBoundCommands()
    {
        GameObject button = new GameObject("Button");
        MouseEnterCommand enter = button.AddComponent<MouseEnterCommand>();
        MouseExitCommand exit = button.AddComponent<MouseExitCommand>();
        string fired = string.Empty;
        enter.Command.Value = (Action)(() => fired += "enter ");
        exit.Command.Value = (Action)(() => fired += "exit");

        // Handlers are found by their interfaces on the shared object; the string keeps the firing
        // order.
        button.GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData());
        button.GetComponent<IPointerExitHandler>().OnPointerExit(new PointerEventData());

        Assert.Equal("enter exit", fired);
    }

    [Fact]
    public void RightClickCommandFiresOnRightClicksOnly()
    {
        GameObject button = new GameObject("Button");
        button.AddComponent<Button>();
        RightClickCommand command = button.AddComponent<RightClickCommand>();
        int fired = 0;
        command.Command.Value = (Action)(() => fired++);

        // The sibling Button does not matter: a left click fires nothing, and a right click fires
        // once.
        command.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
        Assert.Equal(0, fired);
        command.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right });
        Assert.Equal(1, fired);
    }
}
