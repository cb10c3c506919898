/*
 * Tests the room's start and pause menus, button sounds, choice tinting, cursor rules and a
 * dropdown sample. A room built by Play is driven through EngineHost's key, click, point and frame
 * calls. Each test begins with Play.Start, which unloads and rebuilds the room, or with
 * Play.Started, which also clicks PlayButton and waits 0.3 seconds. The engine's state is static,
 * so the tests run one at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Reads only the x of localScale, taken as the menu's pop size.
    /// </summary>
    static float Scale(string name) => Play.Get(name).transform.localScale.x;

    /// <summary>
    /// Points at the object, then reads the name of the texture that the last Cursor.SetCursor call
    /// stored. If no cursor was set yet, the read throws on null.
    /// </summary>
    static string CursorAt(string name)
    {
        Play.Point(name);
        return EngineHost.CursorTexture.name;
    }

    [Fact]
    public void StartMenuKeepsTheRoomFrozenUntilPlay()
    {
        Play.Start();
        Play.Wait(5f);

        Assert.Equal(0f, Time.timeScale);
        Assert.False(Play.Shown("PhoneNotification"));
        Assert.True(Play.Shown("StartMenu"));
        Assert.False(Play.Shown("PauseMenu"));
        Assert.False(Play.Shown("ProgressUI"));
        Assert.Equal(0.5f, Play.Get<Slider>("VolumeSlider").value);
        Assert.Equal(0.5f, AudioListener.volume);
    }

    [Fact]
    public void EscapePausesAndEscapeOrResumeResumes()
    {
        Play.Started();

        EngineHost.Key(KeyCode.Escape);
        Assert.True(Play.Shown("PauseMenu"));
        Assert.False(Play.Shown("ProgressUI"));
        Assert.Equal(0f, Time.timeScale);

        EngineHost.Key(KeyCode.Escape);
        Assert.False(Play.Shown("PauseMenu"));
        Assert.True(Play.Shown("ProgressUI"));
        Assert.Equal(1f, Time.timeScale);

        EngineHost.Key(KeyCode.Escape);
        Play.Click("ResumeButton");
        Assert.False(Play.Shown("PauseMenu"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void QuitButtonEndsTheRun()
    {
        Play.Started();
        EngineHost.Key(KeyCode.Escape);
        Play.Click("QuitButton");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void VolumeSliderSetsTheListenerVolume()
    {
        Play.Started();
        EngineHost.Key(KeyCode.Escape);
        Play.Get<Slider>("VolumeSlider").value = 0.2f;
        Assert.Equal(0.2f, AudioListener.volume);
    }

    [Fact]
    public void PauseMenuPopsOnUnscaledTime()
    {
        Play.Started();
        EngineHost.Key(KeyCode.Escape);

        float peak = 0f, peakTime = 0f;
        for (float time = EngineHost.FrameTime; time < 0.3f; time += EngineHost.FrameTime)
        {
            if (Scale("PauseMenu") > peak) (peak, peakTime) = (Scale("PauseMenu"), time);
            EngineHost.Frame(EngineHost.FrameTime);
        }

        Assert.Equal(1.05f, peak, 4);
        Assert.InRange(peakTime, 0.13f, 0.17f);
        Assert.Equal(1f, Scale("PauseMenu"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void ButtonsPlayHoverAndPressSounds()
    {
        Play.Start();
        Play.Point("PlayButton");
        Assert.True(Play.Heard("buttonHoverSound 0.8"));
        Play.Click("PlayButton");
        Assert.True(Play.Heard("buttonPressSound 0.9"));
    }

    [Fact]
    public void ChoiceLabelTintsWhilePointedAt()
    {
        Play.Started();
        Play.Wait(2.5f);
        Play.Click("Phone");
        Play.Click("OpenButton");
        var label = Play.Get("Choice1").GetComponentInChildren<TMPro.TextMeshProUGUI>();

        Play.Point("Choice1");
        Assert.Equal(new Color(1f, 0.9f, 1f), label.color);
        Play.Point("Choice2");
        Assert.Equal(Color.white, label.color);

        Play.Point("Choice1");
        Play.Get("ChoicesPanel").SetActive(false);
        Play.Get("ChoicesPanel").SetActive(true);
        Assert.Equal(Color.white, label.color);
    }

    [Fact]
    public void CursorShowsWhatAClickWouldActOn()
    {
        Play.Started();
        Assert.Equal("interactCursor", CursorAt("Lamp"));
        Assert.Equal("interactCursor", CursorAt("Coffee"));
        Assert.Equal("interactCursor", CursorAt("Window"));
        Assert.Equal("interactCursor", CursorAt("Phone"));
        Assert.Equal("defaultCursor", CursorAt("BoxIdle"));

        Play.Point("Lamp");
        EngineHost.Focus();
        Assert.Equal("defaultCursor", EngineHost.CursorTexture.name);
    }

    [Fact]
    public void DropdownSampleWritesTheSelection()
    {
        Play.Started();
        Play.Click("DropdownButton");
        Assert.Equal("Error: Please make a selection", Play.Text("DropdownLabel"));

        Play.Get<TMPro.TMP_Dropdown>("DropdownWithoutPlaceholder").value = 2;
        Play.Get<TMPro.TMP_Dropdown>("DropdownWithPlaceholder").value = 1;
        Play.Click("DropdownButton");
        Assert.Equal("Selected values:\n2 - 1", Play.Text("DropdownLabel"));
    }

    [Fact]
    public void EscapeIsIgnoredUntilTheStartIsComplete()
    {
        Play.Start();
        EngineHost.Key(KeyCode.Escape);
        Assert.False(Play.Shown("PauseMenu"));

        Play.Click("PlayButton");
        EngineHost.Key(KeyCode.Escape);
        Assert.False(Play.Shown("PauseMenu"));
        Play.Wait(0.3f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void RepeatedPlayClicksStartOneRoutine()
    {
        Play.Start();
        Play.Click("PlayButton");
        Play.Wait(0.2f);
        Play.Click("PlayButton");
        Play.Wait(0.1f);

        // A second routine would end after this pause and undo it.
        EngineHost.Key(KeyCode.Escape);
        Play.Wait(0.3f);
        Assert.True(Play.Shown("PauseMenu"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void MenuPopStartsOverWhenShownAgainMidPop()
    {
        Play.Started();
        EngineHost.Key(KeyCode.Escape);
        Play.Wait(0.1f);
        Assert.True(Scale("PauseMenu") > 0.5f);

        Play.Get("PauseMenu").SetActive(false);
        Play.Get("PauseMenu").SetActive(true);
        Assert.True(Scale("PauseMenu") < 0.2f);
        Play.Wait(0.3f);
        Assert.Equal(1f, Scale("PauseMenu"));
    }

    [Fact]
    public void CursorRulesFollowTheStoryState()
    {
        Play.Started();
        GameManager game = GameManager.instance;
        var box = Play.Get<BoxInteraction>("Box");

        box.canInteract = true;
        Assert.Equal("interactCursor", CursorAt("BoxIdle"));
        box.isTurned = true;
        Assert.Equal("defaultCursor", CursorAt("BoxIdle"));
        game.boxCanBeOpened = true;
        Assert.Equal("interactCursor", CursorAt("BoxIdle"));
        game.boxOpened = true;
        Assert.Equal("defaultCursor", CursorAt("BoxIdle"));

        box.boxIdle.SetActive(false);
        box.boxOpen.SetActive(true);
        Assert.Equal("defaultCursor", CursorAt("BoxOpen"));
        game.boxFinishedOpening = true;
        Assert.Equal("interactCursor", CursorAt("BoxOpen"));
        game.rewardShown = true;
        Assert.Equal("defaultCursor", CursorAt("BoxOpen"));

        Play.Get("GreenFigure").SetActive(true);
        Assert.Equal("defaultCursor", CursorAt("GreenFigure"));
        game.figureCanBeGivenAway = true;
        Assert.Equal("interactCursor", CursorAt("GreenFigure"));

        var phone = Play.Get<PhoneInteraction>("Phone");
        phone.EnablePhoneInteraction();
        phone.OpenPhone();
        Assert.Equal("defaultCursor", CursorAt("Phone"));

        // The pause menu lies in front of the lamp.
        EngineHost.Key(KeyCode.Escape);
        Assert.Equal("defaultCursor", CursorAt("Lamp"));
    }
}
