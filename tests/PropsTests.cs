/*
 * Drives the room's props and the AudioManager through the Play and EngineHost helpers, then
 * checks what is shown and which sounds were logged. Tests set up a scene with Play.Start or
 * Play.Started. Calling Play.Started again resets the scene, so the steam is back at full. Objects
 * are clicked by name and time is moved on with Play.Wait. Play.Until returns the seconds a
 * condition took to hold, and tests check that value with InRange. EngineHost.Played logs each
 * sound as a clip name followed by a number. Tests clear it before the part they check.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PropsTests
{
    static AudioManager Audio => AudioManager.instance;
    /// <summary>
    /// Alpha of the steam sprite: 0.8 while full, 0 once its fade has ended.
    /// </summary>
    static float SteamAlpha => Play.Get<SpriteRenderer>("Steam").color.a;

    [Fact]
    public void LampSwitchesTheLightsWithItsSounds()
    {
        Play.Start();
        Assert.True(Play.Shown("BgLightsShadows") && Play.Shown("FigureShadow1") && Play.Shown("FigureShadow2"));
        Assert.False(Play.Shown("BgLightsOff"));
        // On the start menu nothing has been heard yet.
        Assert.Empty(EngineHost.Played);

        Play.Started();
        // The lamp toggles. The first click turns the lights off and hides both figure shadows,
        // and the second click brings them back.
        Play.Click("Lamp");
        Assert.True(Play.Heard("lampOffSound 0.2"));
        Assert.True(Play.Shown("BgLightsOff"));
        Assert.False(Play.Shown("BgLightsShadows") || Play.Shown("FigureShadow1"));

        Play.Click("Lamp");
        Assert.True(Play.Heard("lampOnSound 0.2"));
        Assert.False(Play.Shown("BgLightsOff"));
        Assert.True(Play.Shown("BgLightsShadows") && Play.Shown("FigureShadow2"));
    }

    [Fact]
    public void FirstSipEmptiesTheCupAndFadesTheSteamWhichOtherwiseFadesAfterTwentySeconds()
    {
        Play.Started();
        Assert.True(Play.Shown("BgCoffee"));
        Assert.False(Play.Shown("BgCoffeeEmpty"));

        Play.Click("Coffee");
        Assert.True(Play.Heard("coffeeSipSound 0.2"));
        Assert.False(Play.Shown("BgCoffee"));
        Assert.True(Play.Shown("BgCoffeeEmpty"));
        // A sip starts the fade at once. Alpha 0.8 falls to about 0.4 in 5 s, and the steam is
        // hidden about 5 s later, so the whole fade takes about 10 s.
        Play.Wait(5f);
        Assert.InRange(SteamAlpha, 0.38f, 0.42f);
        Assert.InRange(Play.Until(() => !Play.Shown("Steam")), 4.9f, 5.1f);
        Assert.Equal(0f, SteamAlpha);
        // Sipping the empty cup still plays the sound, and the empty picture stays.
        Play.Click("Coffee");
        Assert.True(Play.Heard("coffeeSipSound 0.2"));
        Assert.True(Play.Shown("BgCoffeeEmpty"));

        Play.Started();
        // Left alone, the steam holds 0.8 up to 20 s, is about half at 25 s, is hidden near 30 s
        // and does not come back. The cup can still be sipped after that.
        Play.Wait(19.8f);
        Assert.Equal(0.8f, SteamAlpha);
        Play.Wait(5.2f);
        Assert.InRange(SteamAlpha, 0.38f, 0.42f);
        Assert.InRange(Play.Until(() => !Play.Shown("Steam")), 4.9f, 5.1f);
        Play.Wait(30f);
        Assert.False(Play.Shown("Steam"));
        Play.Click("Coffee");
        Assert.True(Play.Heard("coffeeSipSound 0.2"));
    }

    [Fact]
    public void WindowRattles()
    {
        Play.Started();
        Play.Click("Window");
        Assert.True(Play.Heard("windowRattleSound 0.2"));
    }

    [Fact]
    public void HouseAmbienceFadesARandomClipInAndOutAfterPlay()
    {
        Play.Start();
        // Seventy seconds on the start menu bring no ambience. A clip only starts 25 to 60 s after
        // Play.
        Play.Wait(70f);
        Assert.DoesNotContain(EngineHost.Played, sound => sound.StartsWith("ambience"));

        Play.Click("PlayButton");
        Play.Wait(0.3f);
        AudioSource source = Audio.ambienceSource;
        Assert.InRange(Play.Until(() => source.isPlaying, 70f), 24.9f, 60.1f);
        AudioClip clip = source.clip;
        Assert.Contains(clip, Audio.ambienceClips);
        // The clip is logged at volume 0 because it starts silent and fades in.
        Assert.Contains(clip.name + " 0", EngineHost.Played);

        // Fade-in to 0.12 takes about 2 s. The volume then holds and fades out over about 2 s,
        // after which the clip is cleared and the source is stopped at volume 0.
        Assert.InRange(Play.Until(() => source.volume == 0.12f), 1.95f, 2.05f);
        float held = Play.Until(() => source.volume < 0.12f);
        float fading = Play.Until(() => source.clip == null);
        Assert.InRange(fading, 1.95f, 2.05f);
        Assert.False(source.isPlaying);
        Assert.Equal(0f, source.volume);

        // The play time, 3 to 6 s and never past the clip, includes both fades.
        Assert.InRange(held, 0f, Mathf.Max(0f, Mathf.Min(6f, clip.length) - 4f) + 0.05f);
    }

    [Fact]
    public void ClicksOnUiInFrontOfTheLampCoffeeAndWindowDoNothing()
    {
        Play.Started();
        // Escape brings up UI that covers the props. Played is cleared afterwards so that only the
        // three clicks are checked.
        EngineHost.Key(KeyCode.Escape);
        EngineHost.Played.Clear();
        Play.Click("Lamp");
        Play.Click("Coffee");
        Play.Click("Window");

        Assert.Empty(EngineHost.Played);
        Assert.True(Play.Shown("BgLightsShadows"));
        Assert.True(Play.Shown("BgCoffee"));
    }

    [Fact]
    public void TypingLoopDoesNotRestartAndStopsOnStopTyping()
    {
        Play.Started();
        Audio.StartTyping();
        Play.Wait(0.5f);
        // A second StartTyping while the loop runs must not play the clip again.
        Audio.StartTyping();
        Assert.Single(EngineHost.Played, sound => sound.StartsWith("phoneTyping"));
        Assert.True(Audio.typingSource.isPlaying && Audio.typingSource.loop);

        Audio.StopTyping();
        Assert.False(Audio.typingSource.isPlaying);
    }

    [Fact]
    public void RainStartedAgainKeepsPlayingAndFadesOnFromItsVolume()
    {
        Play.Started();
        Audio.StartRain();
        Play.Wait(1.25f);
        float reached = Audio.rainSource.volume;

        // Restarting mid-fade neither replays the clip nor drops the volume, and the fade still
        // ends on 0.18 within 2.5 s more.
        Audio.StartRain();
        EngineHost.Frame(EngineHost.FrameTime);
        Assert.Single(EngineHost.Played, sound => sound.StartsWith("rainLoop"));
        Assert.True(Audio.rainSource.volume >= reached);
        Play.Wait(2.5f);
        Assert.Equal(0.18f, Audio.rainSource.volume);
    }

    [Fact]
    public void SteamFadesOnceWhenTheTimerAndASipBothAsk()
    {
        Play.Started();
        // By 21 s the timer fade is already running, and the sip at this point must not start a
        // second one.
        Play.Wait(21f);
        Play.Click("Coffee");
        Play.Wait(4f);
        // One fade from 20 s: half of 0.8 at 25 s. A second one from 21 s would hold it higher.
        Assert.InRange(SteamAlpha, 0.38f, 0.42f);
    }

    [Fact]
    public void FadeAskedOfHiddenSteamDoesNothing()
    {
        Play.Started();
        var log = new List<string>();
        // Print output is captured so the test can show that nothing gets printed.
        EngineHost.Print = log.Add;
        var steam = Play.Get<SteamController>("Steam");
        // The steam is hidden before StartFadeOutNow, which must then print nothing and leave it
        // hidden.
        steam.gameObject.SetActive(false);
        steam.StartFadeOutNow();
        Play.Wait(1f);
        Assert.Empty(log);
        Assert.False(Play.Shown("Steam"));
    }

    [Fact]
    public void AmbienceTurnWithNoClipIsSkipped()
    {
        Play.Started();
        AudioClip clip = Audio.ambienceClips[1];
        // With a single null clip, every ambience turn in 130 s is skipped without playing.
        Audio.ambienceClips = new AudioClip[] { null };
        Play.Wait(130f);
        Assert.DoesNotContain(EngineHost.Played, sound => sound.StartsWith("ambience"));

        // With a real clip back, a later turn within 61 s plays it.
        Audio.ambienceClips = new[] { clip };
        Play.Until(() => Audio.ambienceSource.isPlaying, 61f);
        Assert.Equal(clip, Audio.ambienceSource.clip);
    }

    [Fact]
    public void EverySoundReturnsSilentlyWithoutItsSourceOrClip()
    {
        Play.Started();
        // Invoking with null arguments works only because these public methods take no parameters.
        MethodInfo[] sounds = typeof(AudioManager).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        EngineHost.Played.Clear();

        foreach (FieldInfo field in typeof(AudioManager).GetFields())
            if (field.FieldType == typeof(AudioClip)) field.SetValue(Audio, null);
        foreach (MethodInfo sound in sounds) sound.Invoke(Audio, null);

        Audio.sfxMain = Audio.sfxBox = Audio.typingSource = Audio.rainSource = Audio.ambienceSource = null;
        foreach (MethodInfo sound in sounds) sound.Invoke(Audio, null);

        Assert.Empty(EngineHost.Played);
    }
}
