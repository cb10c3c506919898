/*
 * Walks the day's phone story through clicks and timed waits, checking stage changes, chat
 * bubbles, sounds and UI. Step clicks a button and waits for GameManager to reach the given
 * StoryStage. ToChat, ToBoxTurn, ToBoxOpen, ToReveal and ToSecondFloor build on one another, so a
 * test can begin at a later point of the story. Tests read the game through GameManager.instance
 * fields, the chat component and Play's bubble texts. Some tests set those fields directly to
 * reach cases the clicks don't reach.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoryTests
{
    static GameManager Game => GameManager.instance;
    static PhoneChatController Chat => Play.Get<PhoneChatController>("PhoneChat");
    /// <summary>
    /// One desk object per reward colour. Tests expect only the obtained figure among them to show.
    /// </summary>
    static readonly string[] DeskFigures = { "PinkFigure", "WhiteFigure", "GreenFigure", "BlueFigure", "OrangeFigure", "BlackFigure" };
    /// <summary>
    /// Turns obtainedFigure into its object name, so green becomes GreenFigure. It needs a
    /// non-empty value.
    /// </summary>
    static string Figure => char.ToUpper(Game.obtainedFigure[0]) + Game.obtainedFigure.Substring(1) + "Figure";

    static void Step(string click, StoryStage stage)
    {
        Play.Click(click);
        // The stage changes only after the reply has been typed, so the helper waits for it rather
        // than checking at once.
        Play.Until(() => Game.currentStage == stage);
    }

    static void ToChat()
    {
        Play.Started();
        // 2.3 s covers the notification, which appears between 2.1 and 2.25 s after start.
        Play.Wait(2.3f);
        Play.Click("Phone");
        Play.Click("OpenButton");
    }

    static void ToBoxTurn()
    {
        ToChat();
        // The first choice at each of three steps takes the chat to WaitingForBoxTurn, where the
        // box takes clicks.
        Step("Choice1", StoryStage.HangoverChoice);
        Step("Choice1", StoryStage.BoxQuestionChoice);
        Step("Choice1", StoryStage.WaitingForBoxTurn);
    }

    static void ToBoxOpen(string colorButton = "BlueButton")
    {
        ToBoxTurn();
        Play.Click("BoxIdle");
        // Turning the box brings the colour prompt about 1.1 s later.
        Play.Wait(1.2f);
        Play.Click("Phone");
        Play.Until(() => Game.currentStage == StoryStage.ColorChoice);
        Step(colorButton, StoryStage.WaitingForBoxOpen);
        // After the colour choice, 0.6 s lets the box turn back, which takes about 0.5 s, so it
        // can then be opened.
        Play.Wait(0.6f);
    }

    static void ToReveal()
    {
        ToBoxOpen();
        Play.Click("BoxIdle");
        // The open box only takes a click about 0.8 s after opening.
        Play.Wait(0.85f);
        Play.Click("BoxOpen");
    }

    static void ToSecondFloor()
    {
        ToReveal();
        Play.Click("CloseButton");
        // Closing the reveal brings the next notification about 1.2 s later.
        Play.Wait(1.25f);
        Play.Click("Phone");
        Play.Until(() => Game.currentStage == StoryStage.RevealReactionChoice);
        Step("Choice1", StoryStage.TradeReactionChoice);
        Step("Choice1", StoryStage.TradePreferenceChoice);
        Step("Choice1", StoryStage.AddressChoice);
        Step("Choice1", StoryStage.SecondFloorChoice);
    }

    [Fact]
    public void PhoneNotifiesThenOpensToThePopup()
    {
        Play.Started();
        Play.Click("Phone");
        // A click before the notification does not open the phone.
        Assert.False(Play.Shown("PhoneCloseup"));

        Play.Wait(2.1f);
        Assert.False(Play.Shown("PhoneNotification"));
        Play.Wait(0.15f);
        Assert.True(Play.Shown("PhoneNotification"));
        // Ping and then buzz are the last two sounds when the notification shows.
        Assert.Equal(new[] { "phonePing 1", "phoneBuzz 1" }, EngineHost.Played.TakeLast(2));

        // The phone opens to the popup, and the chat stays hidden until OpenButton is clicked.
        Play.Click("Phone");
        Assert.True(Play.Heard("phoneOpen 1"));
        Assert.True(Play.Shown("NewMessagePopup"));
        Assert.False(Play.Shown("ChatPanel"));
        Assert.Equal("New message from unknown user", Play.Text("PopupText"));

        // A click on the close-up itself keeps the phone open. A click elsewhere, here the lamp,
        // closes it with its sound.
        Play.Click("PhoneCloseup");
        Play.Click("OpenButton");
        Assert.True(Play.Shown("PhoneCloseup"));

        Play.Click("Lamp");
        Assert.True(Play.Heard("phoneClose 1"));
        Assert.False(Play.Shown("ChatPanel"));
        Assert.True(Play.Shown("PhoneClosed"));
    }

    [Fact]
    public void FirstConversationTypesTheChoiceThenMimiReplies()
    {
        ToChat();
        Assert.Equal("@itsmimi", Play.Text("Username"));
        Assert.Equal(new[] { "Hey, this is Mimi ~ the blonde from yesterday! Remember me?" }, Play.Bubbles());
        Assert.True(Play.Shown("Choice3"));
        // Closed and opened again, the phone still offers the choices.
        Play.Click("Lamp");
        Play.Click("Phone");
        Assert.True(Play.Shown("Choice3"));

        string line = "Yeah, of course! We chatted in the kitchen :) What's up?";
        // The choice is typed into a preview with the typing loop playing. The preview holds at
        // most 28 characters, so late in the line it shows the tail.
        Play.Click("Choice1");
        Assert.False(Play.Shown("ChoicesPanel"));
        Assert.True(Play.Get<AudioSource>("TypingSource").isPlaying);
        Play.Until(() => Play.Text("TypingPreview").Length == 10);
        Assert.Equal(line.Substring(0, 10), Play.Text("TypingPreview"));
        Play.Until(() => Play.Text("TypingPreview").Length == 28 && Play.Text("TypingPreview").EndsWith("?"));
        Assert.Equal(line.Substring(line.Length - 28), Play.Text("TypingPreview"));

        // The last letter's 0.045 s, then 0.25 s.
        Assert.InRange(Play.Until(() => Play.Bubbles().Length == 2), 0.28f, 0.32f);
        Assert.Equal(line, Play.Bubbles()[1]);
        // The player's line is placed as a right-hand bubble and is the second child of Content.
        Assert.Equal("RightBubble(Clone)", Play.Get("Content").transform.GetChild(1).gameObject.name);
        Assert.False(Play.Get<AudioSource>("TypingSource").isPlaying);

        // 75 characters: 0.8 + 2.25 s of typing indicator, then 0.15 s.
        EngineHost.Played.Clear();
        Assert.InRange(Play.Until(() => !Play.Shown("TypingIndicator")), 3.02f, 3.09f);
        Assert.InRange(Play.Until(() => Play.Bubbles().Length == 3), 0.13f, 0.18f);
        Assert.True(Play.Heard("phoneBuzz 1"));

        Play.Until(() => Game.currentStage == StoryStage.HangoverChoice);
        // Only the opening question offers a third choice.
        Assert.False(Play.Shown("Choice3"));
        Step("Choice2", StoryStage.BoxQuestionChoice);
        // The box takes clicks only once WaitingForBoxTurn is reached.
        Assert.False(Play.Get<BoxInteraction>("Box").canInteract);
        Step("Choice2", StoryStage.WaitingForBoxTurn);
        Assert.True(Play.Get<BoxInteraction>("Box").canInteract);
    }

    [Fact]
    public void TurnedBoxShowsTheColourPromptAndTurnsBackAfterTheChoice()
    {
        Play.Started();
        Play.Click("BoxIdle");
        // Before its stage the box ignores clicks.
        Assert.False(Play.Shown("BoxTurn"));

        ToBoxTurn();
        EngineHost.Played.Clear();
        Play.Click("BoxIdle");
        Assert.True(Play.Heard("boxTurn 1"));
        Assert.True(Play.Shown("BoxTurn"));
        // The turn keeps the phone shut.
        Assert.False(Play.Shown("PhoneCloseup"));
        Assert.InRange(Play.Until(() => Play.Shown("PhoneNotification")), 1.1f, 1.2f);

        Play.Click("Phone");
        Play.Until(() => Play.Shown("ColorChoicePanel"));
        Assert.Equal("Did you check??", Play.Bubbles().Last());
        // The colour panel survives closing and reopening the phone.
        Play.Click("Lamp");
        Play.Click("Phone");
        Assert.True(Play.Shown("ColorChoicePanel"));

        Step("BlueButton", StoryStage.WaitingForBoxOpen);
        // The chosen colour's line is fifth from the end, and wantedColor is stored in lower case.
        Assert.Equal("I think I like blue the most!", Play.Bubbles()[^5]);
        Assert.Equal("Anyways! Pleaaaaseee open it and let me know which one you got!", Play.Bubbles().Last());
        Assert.Equal("blue", Game.wantedColor);
        Assert.True(Play.Shown("BoxTurnBack"));
        // The box turns back over about 0.5 s, after which it can be opened.
        Assert.InRange(Play.Until(() => Play.Shown("BoxIdle")), 0.48f, 0.52f);
        Assert.False(Play.Shown("BoxTurnBack"));
        Assert.True(Game.boxCanBeOpened);
    }

    [Fact]
    public void OpenedBoxRevealsAFigureOtherThanTheWantedOne()
    {
        ToBoxOpen();
        EngineHost.Played.Clear();
        Play.Click("BoxIdle");
        Assert.True(Play.Heard("boxOpen 1"));
        Assert.True(Play.Shown("BoxOpen"));
        // Blue was wanted, so the figure is one of the other five.
        Assert.Contains(Game.obtainedFigure, new[] { "pink", "white", "green", "orange", "black" });

        // The reveal needs about 0.8 s after the open: a click at 0.75 s is too early and one at
        // 0.8 s works.
        Play.Wait(0.75f);
        Play.Click("BoxOpen");
        Assert.False(Play.Shown("RevealPanel"));
        Play.Wait(0.05f);
        Play.Click("BoxOpen");
        Assert.True(Play.Shown("RevealPanel"));
        Assert.True(Play.Heard("figureReveal 1"));
        Assert.Equal(Game.obtainedFigure + "FigureSprite", Play.Get<Image>("FigureImage").sprite.name);
        // The message names the obtained colour with its first letter capitalized, and the counter
        // rises to 1/7.
        Assert.Equal("You unboxed a <color=#FF8FB1>" + Figure.Replace("Figure", "") + "</color> BunBun!", Play.Text("FigureName"));
        Assert.Equal("1/7", Play.Text("Counter"));

        Transform image = Play.Get("FigureImage").transform;
        // The figure image pops: its scale reaches 1.08 in about 0.18 s and settles back to 1
        // about 0.06 s later.
        Assert.InRange(Play.Until(() => image.localScale.x >= 1.08f), 0.16f, 0.2f);
        Assert.InRange(Play.Until(() => image.localScale.x == 1f), 0.05f, 0.08f);

        Play.Click("CloseButton");
        Assert.False(Play.Shown("RevealPanel"));
        // Closing places exactly the obtained figure on the desk.
        Assert.Equal(new[] { Figure }, DeskFigures.Where(Play.Shown));
        Assert.True(Play.Heard("figurePlacedSound 1"));
        // The open box no longer reopens the panel, and the next notification comes about 1.2 s
        // later.
        Play.Click("BoxOpen");
        Assert.False(Play.Shown("RevealPanel"));
        Assert.InRange(Play.Until(() => Play.Shown("PhoneNotification")), 1.15f, 1.25f);
    }

    [Fact]
    public void RevealTalkLeadsToTheTradeAndTheRain()
    {
        ToReveal();
        Play.Click("CloseButton");
        Play.Wait(1.25f);
        Play.Click("Phone");
        Play.Until(() => Game.currentStage == StoryStage.RevealReactionChoice);
        string figure = Game.obtainedFigure;
        Assert.Equal("And???", Play.Bubbles().Last());
        // The only choice offered names the obtained figure.
        Assert.Equal("I got the " + figure + " one", Play.Get("Choice1").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.False(Play.Shown("Choice2"));

        Step("Choice1", StoryStage.TradeReactionChoice);
        Assert.Equal("Damnnn, I got the " + figure + " one... Why do I feel kinda disappointed?", Play.Bubbles()[^2]);
        Step("Choice3", StoryStage.TradePreferenceChoice);
        Assert.StartsWith("Well, I don't have the " + figure + " one yet, but I do have the blue one", Play.Bubbles()[^3]);
        Step("Choice2", StoryStage.AddressChoice);
        // The second trade choice records unopened boxes as preferredTrade.
        Assert.Equal("unopened boxes", Game.preferredTrade);
        Assert.Equal("The unopened boxes!", Play.Bubbles()[^3]);
        Step("Choice2", StoryStage.SecondFloorChoice);

        // This choice starts the rain and switches the day label to the evening.
        Play.Click("Choice2");
        Play.Until(() => Play.Shown("Rain"));
        Assert.Equal("Weird, how did you know that?", Play.Bubbles().Last());
        Assert.Equal("Day 1 · Rainy Evening", Play.Text("DayLabel"));
        Assert.True(Play.Heard("rainLoop 0"));
        var renderer = Play.Get<SpriteRenderer>("Rain");
        var rainSource = Play.Get<AudioSource>("RainSource");
        // Rain fades in over about 2.5 s. At 1.25 s it is about halfway, alpha 0.3 and volume
        // 0.09, and by 2.55 s it stands at 0.6 and 0.18 and loops.
        Assert.True(renderer.color.a < 0.01f);
        Play.Wait(1.25f);
        Assert.InRange(renderer.color.a, 0.28f, 0.32f);
        Assert.InRange(rainSource.volume, 0.085f, 0.095f);
        Play.Wait(1.3f);
        Assert.Equal(0.6f, renderer.color.a);
        Assert.Equal(0.18f, rainSource.volume);
        Assert.True(rainSource.isPlaying && rainSource.loop);

        Play.Until(() => Game.currentStage == StoryStage.MemoryChoice);
        Step("Choice2", StoryStage.WaitingForFigureClick);
        Assert.Equal("Don't worry, you can just leave the figure at your door ~ just put it back in the box for me x", Play.Bubbles().Last());
        // The figure can now be given away.
        Assert.True(Game.figureCanBeGivenAway);
    }

    [Fact]
    public void GivenAwayFigureLeadsToTheSecondMimiAndTheEndOfTheDay()
    {
        ToSecondFloor();
        Step("Choice1", StoryStage.MemoryChoice);
        Step("Choice1", StoryStage.WaitingForFigureClick);

        // The pause menu in front of the figure takes the click.
        EngineHost.Key(KeyCode.Escape);
        // The pause menu is opened and closed again around this click, and the figure must stay in
        // place.
        Play.Click(Figure);
        Assert.True(Play.Shown(Figure));
        EngineHost.Key(KeyCode.Escape);

        EngineHost.Played.Clear();
        // Packing the figure hides it and brings a notification about 0.6 s later without opening
        // the phone.
        Play.Click(Figure);
        Assert.True(Play.Heard("figurePackedSound 1"));
        Assert.False(Play.Shown(Figure));
        Assert.False(Play.Shown("PhoneCloseup"));
        Assert.InRange(Play.Until(() => Play.Shown("PhoneNotification")), 0.58f, 0.63f);

        Play.Click("Phone");
        Assert.True(Play.Shown("NewMessagePopup"));
        Play.Click("OpenButton");
        Play.Wait(0.05f);
        // A different username and greeting show that this is a new conversation, with only two
        // choices.
        Assert.Equal("@m1m1chen", Play.Text("Username"));
        Assert.Equal(new[] { "Heyy! This is Mimi from Randy's party :) sorry for the late text, I'm SO hungover. How's your head?" }, Play.Bubbles());
        Assert.False(Play.Shown("Choice3"));

        Play.Click("Choice1");
        Play.Until(() => Play.Bubbles().Length == 2);
        EngineHost.Played.Clear();
        // After the reply, the first contact writes again. The message shows as a popup with the
        // chat closed, 1.38 to 1.45 s later.
        Assert.InRange(Play.Until(() => Play.Shown("NewMessagePopup")), 1.38f, 1.45f);
        Assert.True(Play.Heard("phoneBuzz 1"));
        Assert.False(Play.Shown("ChatPanel"));
        Assert.Equal("New message from @itsmimi", Play.Text("PopupText"));

        Play.Click("OpenButton");
        Play.Wait(0.05f);
        Assert.Equal(new[] { "Almost at your door!" }, Play.Bubbles());
        Assert.Equal("@itsmimi", Play.Text("Username"));

        // After the last bubble the end panel appears 1.1 to 1.2 s later and fades in over about
        // 1.2 s. The title follows 0.5 to 0.6 s later.
        Assert.InRange(Play.Until(() => Play.Shown("EndDayPanel")), 1.1f, 1.2f);
        var fade = Play.Get<CanvasGroup>("EndDayPanel");
        Assert.InRange(Play.Until(() => fade.alpha == 1f), 1.15f, 1.25f);
        Assert.InRange(Play.Until(() => Play.Text("EndDayTitle") == "End of Day 1"), 0.5f, 0.6f);
        Assert.True(Play.Get<AudioSource>("TypingSource").isPlaying);
        // The subtitle is typed letter by letter with the typing loop playing, and the loop stops
        // when the text is complete. The stage is then Done.
        Assert.InRange(Play.Until(() => Play.Text("EndDaySubtitle") == "T"), 0.43f, 0.5f);
        Play.Until(() => Play.Text("EndDaySubtitle") == "To be continued...");
        Play.Wait(0.05f);
        Assert.False(Play.Get<AudioSource>("TypingSource").isPlaying);
        Assert.Equal(StoryStage.Done, Game.currentStage);
    }

    [Fact]
    public void BubblesAreSizedToTheirTextAndScrolledIntoView()
    {
        ToChat();
        var first = Play.Get("Content").transform.GetChild(0).GetComponent<ChatBubbleUI>();
        // Glyphs of 5 units wrap at 111 units, 22 a line: four lines of 12, the widest of 19.
        Assert.Equal(119f, first.bubbleBg.sizeDelta.x, 3);
        Assert.Equal(64f, first.bubbleBg.sizeDelta.y, 3);
        Assert.Equal(74f, first.rowLayoutElement.preferredHeight, 3);
        Assert.Equal(74f, first.rowLayoutElement.minHeight, 3);

        first.SetText("And???");
        // With the same padding, six glyphs give 30 + 24 = 54 wide and one line gives 12 + 16 = 28
        // high. Two glyphs give 10 + 24 = 34.
        Assert.Equal(54f, first.bubbleBg.sizeDelta.x, 3);
        Assert.Equal(28f, first.bubbleBg.sizeDelta.y, 3);
        first.SetText("ok");
        Assert.Equal(34f, first.bubbleBg.sizeDelta.x, 3);

        var scroll = Play.Get<ScrollRect>("ScrollView");
        Play.Click("Choice1");
        Play.Until(() => Play.Bubbles().Length == 2);
        // Scrolled to the top, the view holds there for one frame and is moved to the bottom on
        // the next.
        scroll.verticalNormalizedPosition = 1f;
        EngineHost.Frame(EngineHost.FrameTime);
        Assert.Equal(1f, scroll.verticalNormalizedPosition);
        EngineHost.Frame(EngineHost.FrameTime);
        Assert.Equal(0f, scroll.verticalNormalizedPosition);
    }

    [Fact]
    public void ReplyDelayIsClampedAtBothEnds()
    {
        ToChat();
        // The first reply, 75 characters, would show the indicator 3.05 s; the next, 40, 2 s.
        Chat.mimiMaxTypingDelay = 1.5f;
        Play.Click("Choice1");
        Play.Until(() => Play.Shown("TypingIndicator"));
        // The maximum cuts the first wait to 1.5 s, and the minimum raises the second from 2 s to
        // 2.5 s.
        Assert.InRange(Play.Until(() => !Play.Shown("TypingIndicator")), 1.48f, 1.53f);

        Chat.mimiMinTypingDelay = 2.5f;
        Play.Until(() => Play.Shown("TypingIndicator"));
        Assert.InRange(Play.Until(() => !Play.Shown("TypingIndicator")), 2.48f, 2.53f);
    }

    [Fact]
    public void ColourIsChosenOnlyInItsStep()
    {
        ToChat();
        // Outside ColorChoice the call is ignored. wantedColor stays empty before the prompt and
        // stays green after the green choice, with no pink line added.
        Chat.ChooseColor("pink");
        Play.Wait(1f);
        Assert.Equal("", Game.wantedColor);

        ToBoxOpen("GreenButton");
        Chat.ChooseColor("pink");
        Play.Wait(5f);
        Assert.Equal("green", Game.wantedColor);
        Assert.DoesNotContain(Play.Bubbles(), bubble => bubble.Contains("pink"));
    }

    [Fact]
    public void RewardIsNeverTheWantedColourAndAnEmptyOneRemovesNone()
    {
        var rewards = new System.Collections.Generic.HashSet<string>();
        // A capitalized wanted colour still rules out blue. With an empty one, thirty seeds reach
        // all six colours.
        foreach (string wanted in new[] { "Blue", "" })
            for (int seed = 1; seed <= 30; seed++)
            {
                Play.Started(seed);
                Game.wantedColor = wanted;
                Game.boxCanBeOpened = true;
                Play.Click("BoxIdle");
                if (wanted == "") rewards.Add(Game.obtainedFigure);
                else Assert.NotEqual("blue", Game.obtainedFigure);
            }
        Assert.Equal(6, rewards.Count);
    }

    [Fact]
    public void IdleClickChecksOpenedThenOpenableThenAllowedAndNotTurned()
    {
        Play.Started();
        var box = Play.Get<BoxInteraction>("Box");
        // An opened box stays idle even when it is allowed to open.
        Game.boxOpened = Game.boxCanBeOpened = box.canInteract = true;
        Play.Click("BoxIdle");
        Assert.True(Play.Shown("BoxIdle"));

        Game.boxOpened = false;
        // An openable, unopened box opens even when it is turned.
        box.isTurned = true;
        Play.Click("BoxIdle");
        Assert.True(Play.Shown("BoxOpen"));

        Play.Started();
        box = Play.Get<BoxInteraction>("Box");
        // Otherwise a turned box ignores the click and an unturned one turns.
        box.canInteract = box.isTurned = true;
        Play.Click("BoxIdle");
        Assert.True(Play.Shown("BoxIdle"));
        box.isTurned = false;
        Play.Click("BoxIdle");
        Assert.True(Play.Shown("BoxTurn"));
    }

    [Fact]
    public void BoxIsCountedOnceAndTheCounterStaysWithinItsTotal()
    {
        Play.Started();
        Game.boxCanBeOpened = true;
        Play.Click("BoxIdle");
        Play.Wait(0.85f);
        Play.Click("BoxOpen");
        Play.Click("CloseButton");
        // Clearing rewardShown lets the panel show again without counting the box a second time.
        Game.rewardShown = false;
        Play.Click("BoxOpen");
        Assert.True(Play.Shown("RevealPanel"));
        Assert.Equal("1/7", Play.Text("Counter"));

        // The counter is held between 0 and 7.
        ProgressUIController.instance.AddCollectedBunbun(10);
        Assert.Equal("7/7", Play.Text("Counter"));
        ProgressUIController.instance.AddCollectedBunbun(-20);
        Assert.Equal("0/7", Play.Text("Counter"));
    }

    [Fact]
    public void UnknownColourShowsPinkAndPlacesNoFigureAndAnEmptyOneIsAMystery()
    {
        Play.Started();
        var reveal = Play.Get<RevealController>("Reveal");
        // An unknown colour falls back to the pink sprite and places no figure.
        reveal.ShowReward("purple");
        Assert.Equal("pinkFigureSprite", Play.Get<Image>("FigureImage").sprite.name);

        Game.obtainedFigure = "purple";
        reveal.CloseReveal();
        Assert.DoesNotContain(DeskFigures, Play.Shown);

        // Empty and null names both read as Mystery.
        reveal.ShowReward("");
        Assert.Equal("You unboxed a <color=#FF8FB1>Mystery</color> BunBun!", Play.Text("FigureName"));

        reveal.ShowReward(null);
        Assert.Equal("You unboxed a <color=#FF8FB1>Mystery</color> BunBun!", Play.Text("FigureName"));
        Assert.Equal("pinkFigureSprite", Play.Get<Image>("FigureImage").sprite.name);
        Game.obtainedFigure = null;
        reveal.CloseReveal();
        Assert.DoesNotContain(DeskFigures, Play.Shown);
    }

    [Fact]
    public void PromptPlaysAtOnceWhenThePhoneIsAlreadyOpen()
    {
        ToBoxTurn();
        // The phone is already open when the prompt comes due, so it plays in the chat with no
        // ping and no notification.
        Play.Click("BoxIdle");
        Play.Click("Phone");
        EngineHost.Played.Clear();
        Play.Until(() => Game.currentStage == StoryStage.ColorChoice);
        Assert.False(Play.Heard("phonePing 1"));
        Assert.False(Play.Shown("PhoneNotification"));
        Assert.Equal("Did you check??", Play.Bubbles().Last());
    }

    [Fact]
    public void RainStartsOnce()
    {
        Play.Started();
        var rain = Play.Get<RainController>("Rain");
        // A second StartRain neither replays the loop nor resets the fade.
        rain.StartRain();
        Play.Wait(1.25f);
        rain.StartRain();
        EngineHost.Frame(EngineHost.FrameTime);
        Assert.Single(EngineHost.Played, sound => sound.StartsWith("rainLoop"));
        Assert.True(Play.Get<SpriteRenderer>("Rain").color.a > 0.25f);
    }

    [Fact]
    public void SiblingPhoneGetsTheOpenStateAndCanOpenPhone()
    {
        Play.Started();
        // Active and sharing the close-up, its Update runs after the phone's.
        var other = new GameObject("OtherPhone").AddComponent<PhoneInteraction>();
        other.phoneOpenCloseup = Play.Get("PhoneCloseup");
        // The phone passes its open state and canOpenPhone on to otherPhoneInteraction.
        Play.Get<PhoneInteraction>("Phone").otherPhoneInteraction = other;

        Play.Wait(2.3f);
        Assert.True(other.canOpenPhone);
        Play.Click("Phone");
        Assert.True(other.IsPhoneOpen);
        Assert.True(Play.Shown("PhoneCloseup"));
        Play.Click("Lamp");
        Assert.False(other.IsPhoneOpen);
    }

    [Fact]
    public void EndOfDayShownAgainStartsOver()
    {
        Play.Started();
        var progress = ProgressUIController.instance;
        progress.ShowEndOfDay();
        Play.Wait(1.5f);
        Assert.NotEqual("", Play.Text("EndDayTitle"));

        // A second ShowEndOfDay mid-sequence restarts from a cleared panel and finishes within 4
        // s.
        progress.ShowEndOfDay();
        Assert.True(Play.Get<CanvasGroup>("EndDayPanel").alpha < 0.05f);
        Assert.Equal("", Play.Text("EndDayTitle"));
        Play.Wait(4f);
        Assert.Equal("End of Day 1", Play.Text("EndDayTitle"));
        Assert.Equal("To be continued...", Play.Text("EndDaySubtitle"));
    }
}
