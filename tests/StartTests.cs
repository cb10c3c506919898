/*
 * Checks that the game waits frozen at time scale 0 behind the start menu until Play. After 0.3 s
 * it hides the menu, shows the day label and the 0/7 counter, and lets time run.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void PlayStartsTheFrozenGameAfterItsDelay()
    {
        Play.Start();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Play.Shown("StartMenu"));

        Play.Click("PlayButton");
        Play.Wait(0.3f);

        Assert.False(Play.Shown("StartMenu"));
        Assert.Equal("Day 1 · Late Afternoon", Play.Text("DayLabel"));
        Assert.Equal("0/7", Play.Text("Counter"));
        Assert.Equal(1f, Time.timeScale);
    }
}
