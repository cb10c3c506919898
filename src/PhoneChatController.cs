/*
 * Runs a scripted phone chat as a Unity component. It shows message bubbles, simulated typing and
 * reply buttons in sequence, and moves the story stage stored on GameManager forward after each
 * exchange. Each reply handler is a coroutine: it hides the choices, types the player's line one
 * character at a time, waits through the sender's typing indicator for every incoming line, then
 * sets the next stage and offers the next choices. Outside events enter through public methods:
 * the phone opening or closing, the box being turned, and the figure being revealed or given away.
 * Each one either continues the current stage right away when the phone is open, or raises a
 * notification and waits. The busy flag, the pending-popup state and openChoicePanel are shared by
 * all these paths, so reopening the phone shows the right popup or panel and never restarts a
 * sequence that is already running.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PhoneChatController : MonoBehaviour
{
    [Header("Phone")]
    public PhoneInteraction phoneInteraction;

    [Header("Popup")]
    public GameObject newMessagePopup;
    /// <summary>
    /// Receives popupDisplayText whenever the popup is shown, either by HandlePhoneOpened or by
    /// TriggerOriginalMimiFinalPopup.
    /// </summary>
    public TextMeshProUGUI popupText;
    /// <summary>
    /// Start rebinds this button to OpenChatFromPopup, which decides which conversation to begin
    /// from the current story stage.
    /// </summary>
    public Button openBtn;

    [Header("Chat UI")]
    public GameObject chatPanel;
    public TextMeshProUGUI usernameText;
    /// <summary>
    /// Parent of every instantiated bubble. ClearChatBubbles destroys all of its children, so it
    /// should hold nothing but chat bubbles.
    /// </summary>
    public Transform content;
    public ScrollRect scrollRect;
    /// <summary>
    /// Cloned for each incoming line by AddMimiBubble. The right-hand template is cloned for the
    /// player's lines by AddPlayerBubble.
    /// </summary>
    public GameObject leftBubbleTemplate;
    public GameObject rightBubbleTemplate;

    [Header("Typing Indicator")]
    public GameObject typingIndicator;
    /// <summary>
    /// Shows the tail of the player's line while it is being typed, trimmed to
    /// maxVisiblePreviewChars characters.
    /// </summary>
    public TextMeshProUGUI typingPreviewText;

    [Header("Choices")]
    public GameObject choicesPanel;
    /// <summary>
    /// The same three buttons are reused for every dialogue step; SetupChoiceButton relabels and
    /// rebinds them each time ShowChoices runs.
    /// </summary>
    public Button choiceButton1;
    public Button choiceButton2;
    public Button choiceButton3;

    [Header("Color Choices")]
    public GameObject colorChoicePanel;
    public Button btnPink;
    public Button btnWhite;
    public Button btnGreen;
    public Button btnOrange;
    public Button btnBlue;
    public Button btnBlack;

    [Header("Box")]
    public BoxInteraction boxInteraction;

    [Header("Atmosphere")]
    public RainController rainController;

    [Header("Player Typing")]
    public float playerTypingSpeed = 0.045f;
    public float playerTypingPauseAfterMessage = 0.25f;
    /// <summary>
    /// When the typed text is longer than this, only its last maxVisiblePreviewChars characters are
    /// shown in the preview.
    /// </summary>
    public int maxVisiblePreviewChars = 28;

    [Header("Mimi Typing Timing")]
    public float mimiBaseTypingDelay = 0.8f;
    public float mimiDelayPerCharacter = 0.03f;
    public float mimiMinTypingDelay = 1.0f;
    public float mimiMaxTypingDelay = 3.2f;
    public float mimiPostTypingPause = 0.15f;

    [Header("Second Mimi Flow")]
    public float originalPopupDelayAfterSecondReply = 1.2f;

    [Header("Intro Timing")]
    public float initialNotificationDelay = 2.2f;

    /// <summary>
    /// Set when the rain is started in HandleSecondFloorChoice so that the rain and the time label
    /// change happen only once.
    /// </summary>
    public bool rainStarted = false;

    /// <summary>
    /// Text the popup shows the next time it appears; the two notification routines and
    /// TriggerOriginalMimiFinalPopup each set it.
    /// </summary>
    private string popupDisplayText = "";
    /// <summary>
    /// While true, opening the phone shows the popup instead of the chat. Only OpenChatFromPopup
    /// clears it.
    /// </summary>
    private bool popupPending = false;
    /// <summary>
    /// True while a scripted sequence is running. ContinueForCurrentStage checks it so reopening
    /// the phone mid-sequence does not start a prompt a second time.
    /// </summary>
    private bool busy = false;
    // The choice panel still waiting for an answer, shown again when the phone is reopened.
    private GameObject openChoicePanel;

    void Start()
    {
        // Every panel starts hidden; nothing appears until the first notification is raised and
        // the phone is opened.
        if (newMessagePopup != null)
            newMessagePopup.SetActive(false);

        if (chatPanel != null)
            chatPanel.SetActive(false);

        if (choicesPanel != null)
            choicesPanel.SetActive(false);

        if (colorChoicePanel != null)
            colorChoicePanel.SetActive(false);

        if (typingIndicator != null)
            typingIndicator.SetActive(false);

        if (typingPreviewText != null)
            typingPreviewText.text = "";

        if (usernameText != null)
            usernameText.text = "@itsmimi";

        if (openBtn != null)
        {
            // Clearing the listeners before adding one keeps the handler from stacking if this
            // setup runs again.
            openBtn.onClick.RemoveAllListeners();
            openBtn.onClick.AddListener(OpenChatFromPopup);
        }

        WireColorButtons();
        // The whole conversation begins from this routine; nothing else starts the first
        // notification.
        StartCoroutine(InitialNotificationRoutine());
        Debug.Log("PhoneChatController Start running");
    }

    /// <summary>
    /// Each lambda captures its own literal colour. ChooseColor still ignores any click that
    /// arrives outside the ColorChoice stage.
    /// </summary>
    void WireColorButtons()
    {
        if (btnPink != null) { btnPink.onClick.RemoveAllListeners(); btnPink.onClick.AddListener(() => ChooseColor("pink")); }
        if (btnWhite != null) { btnWhite.onClick.RemoveAllListeners(); btnWhite.onClick.AddListener(() => ChooseColor("white")); }
        if (btnGreen != null) { btnGreen.onClick.RemoveAllListeners(); btnGreen.onClick.AddListener(() => ChooseColor("green")); }
        if (btnOrange != null) { btnOrange.onClick.RemoveAllListeners(); btnOrange.onClick.AddListener(() => ChooseColor("orange")); }
        if (btnBlue != null) { btnBlue.onClick.RemoveAllListeners(); btnBlue.onClick.AddListener(() => ChooseColor("blue")); }
        if (btnBlack != null) { btnBlack.onClick.RemoveAllListeners(); btnBlack.onClick.AddListener(() => ChooseColor("black")); }
    }

    IEnumerator InitialNotificationRoutine()
    {
        if (phoneInteraction != null)
            phoneInteraction.ShowClosedState();

        yield return new WaitForSeconds(initialNotificationDelay);
        // Sets popupPending so the next HandlePhoneOpened shows the popup, and its button leads
        // into OpenChatFromPopup and the first conversation.
        popupPending = true;
        popupDisplayText = "New message from unknown user";

        if (phoneInteraction != null)
            phoneInteraction.ShowNotificationState();

        if (AudioManager.instance != null)
            AudioManager.instance.PlayPhoneNotificationClosed();
    }

    /// <summary>
    /// Called when the phone is opened. A pending popup takes priority and the chat stays hidden.
    /// Otherwise the chat and any unanswered choice panel are restored, and a stage that was
    /// waiting for the phone is resumed.
    /// </summary>
    public void HandlePhoneOpened()
    {
        if (popupPending)
        {
            if (newMessagePopup != null)
                newMessagePopup.SetActive(true);

            if (chatPanel != null)
                chatPanel.SetActive(false);

            if (popupText != null)
                popupText.text = popupDisplayText;

            // Returns early so the stage is not continued; OpenChatFromPopup does that when the
            // popup button is pressed.
            return;
        }

        if (chatPanel != null)
            chatPanel.SetActive(true);

        // openChoicePanel is left set by HandlePhoneClosed, so an unanswered question comes back
        // exactly as it was.
        if (openChoicePanel != null)
            openChoicePanel.SetActive(true);

        // This only does something for the two prompt stages raised by box events, and nothing
        // while busy.
        ContinueForCurrentStage();
    }

    /// <summary>
    /// Closing hides every panel and stops the typing sound. Coroutines keep running, so messages
    /// can still be added while the phone is closed, and open choices come back on reopening.
    /// </summary>
    public void HandlePhoneClosed()
    {
        if (newMessagePopup != null)
            newMessagePopup.SetActive(false);

        if (chatPanel != null)
            chatPanel.SetActive(false);

        if (choicesPanel != null)
            choicesPanel.SetActive(false);

        if (colorChoicePanel != null)
            colorChoicePanel.SetActive(false);

        if (typingIndicator != null)
            typingIndicator.SetActive(false);

        if (typingPreviewText != null)
            typingPreviewText.text = "";

        // Only the sound is stopped. A player line still being typed keeps revealing characters,
        // and its bubble is still added when it finishes.
        if (AudioManager.instance != null)
            AudioManager.instance.StopTyping();
    }

    /// <summary>
    /// Bound to the popup button. Clearing popupPending first means later phone openings go
    /// straight to the chat. Which conversation starts is chosen from GameManager's flag and stage,
    /// in the order shown.
    /// </summary>
    public void OpenChatFromPopup()
    {
        popupPending = false;

        if (newMessagePopup != null)
            newMessagePopup.SetActive(false);

        if (chatPanel != null)
            chatPanel.SetActive(true);

        if (typingIndicator != null)
            typingIndicator.SetActive(false);

        // firstConversationStarted is checked first, so the intro runs exactly once;
        // BeginFirstConversation sets it to true immediately.
        if (!GameManager.instance.firstConversationStarted)
        {
            StartCoroutine(BeginFirstConversation());
        }
        else if (GameManager.instance.currentStage == StoryStage.SecondMimiPopupPending)
        {
            StartCoroutine(BeginSecondMimiConversation());
        }
        else if (GameManager.instance.currentStage == StoryStage.SecondOriginalPopupPending)
        {
            StartCoroutine(BeginOriginalMimiFinalMessage());
        }
        else
        {
            // For any other stage, this falls back to the same resume logic used when the phone is
            // reopened.
            ContinueForCurrentStage();
            Debug.Log("Popup button clicked!");
        }
    }

    /// <summary>
    /// Only the colour prompt and reveal prompt stages start anything. Every other stage moves
    /// forward through a button click or an outside event, so no case is needed for it.
    /// </summary>
    void ContinueForCurrentStage()
    {
        if (busy) return;

        switch (GameManager.instance.currentStage)
        {
            case StoryStage.ColorPromptPending:
                StartCoroutine(ShowColorPrompt());
                break;

            case StoryStage.RevealPromptPending:
                StartCoroutine(ShowRevealPrompt());
                break;
        }
    }

    /// <summary>
    /// Contains no yield before yield break, so it runs to completion inside StartCoroutine. The
    /// opening bubble appears instantly, without a typing delay, and busy is set and cleared within
    /// the same frame.
    /// </summary>
    IEnumerator BeginFirstConversation()
    {
        busy = true;
        GameManager.instance.firstConversationStarted = true;
        GameManager.instance.currentStage = StoryStage.IntroChoice;

        if (usernameText != null)
            usernameText.text = "@itsmimi";

        AddMimiBubble("Hey, this is Mimi ~ the blonde from yesterday! Remember me?");

        // Each tuple holds a button label, a line and an action. The action passes the player's
        // line and the reply to HandleIntroChoice. The last two options lead to the same reply.
        ShowChoices(
            ("Of course!", "Yeah, of course! We chatted in the kitchen :) What's up?", () => StartCoroutine(HandleIntroChoice("Yeah, of course! We chatted in the kitchen :) What's up?", "Haha amazing! I just woke up ~ we definitely had way too much to drink lol"))),
            ("Remind me again?", "Sorry, remind me again? Last night is a bit of a blur for me.", () => StartCoroutine(HandleIntroChoice("Sorry, remind me again? Last night is a bit of a blur for me.", "We hung out in the kitchen! Aside from drinking wayyy too much we actually talked for quite a while :)"))),
            ("Who?", "Who are you? I don't remember anything lol", () => StartCoroutine(HandleIntroChoice("Who are you? I don't remember anything lol", "We hung out in the kitchen! Aside from drinking wayyy too much we actually talked for quite a while :)")))
        );

        busy = false;
        yield break;
    }

    /// <summary>
    /// The pattern every reply handler follows: hide the choices, type the player's line, send each
    /// incoming line in turn, set the next stage, then show the next choices.
    /// </summary>
    IEnumerator HandleIntroChoice(string playerText, string mimiReply)
    {
        busy = true;
        HideAllChoicePanels();

        // yield return on a nested StartCoroutine waits for it to finish, so bubbles always appear
        // strictly in order.
        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", mimiReply));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "How are you feeling today? Bad hangover?"));

        // The stage is set only after all replies are sent, so it always names the question whose
        // choices are now on screen.
        GameManager.instance.currentStage = StoryStage.HangoverChoice;

        ShowChoices(
            ("I'm good", "I feel pretty good, slept through most of the day which definitely helped!", () => StartCoroutine(HandleHangoverChoice("I feel pretty good, slept through most of the day which definitely helped!"))),
            ("I feel rough", "I feel pretty rough… what a party though", () => StartCoroutine(HandleHangoverChoice("I feel pretty rough… what a party though"))),
            (null, null, null)
        );

        busy = false;
    }

    IEnumerator HandleHangoverChoice(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Sameeee!"));
        // The question that leads the player to the box; the next step ends by enabling
        // interaction with it.
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Did you have a chance to open the box I gave you yet?"));

        GameManager.instance.currentStage = StoryStage.BoxQuestionChoice;

        ShowChoices(
            ("Not yet!", "Not yet! I completely forgot you gave it to me...", () => StartCoroutine(HandleBoxQuestionChoice("Not yet! I completely forgot you gave it to me... I got it right here with me."))),
            ("A box?", "Wait… a box? I was wondering what this thing on my desk was.", () => StartCoroutine(HandleBoxQuestionChoice("Wait… a box? I was wondering what this thing on my desk was."))),
            (null, null, null)
        );

        busy = false;
    }

    /// <summary>
    /// Ends without any choices. The conversation continues only when the box interaction calls
    /// OnBoxTurned.
    /// </summary>
    IEnumerator HandleBoxQuestionChoice(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Yayyy! That means I can witness you open it live >:)"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Like I mentioned yesterday, it's one of those mystery boxes ~ like the charm on my bag you liked!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "First, turn it around and check the back o_o Tell me which colour you want the most!!"));

        GameManager.instance.currentStage = StoryStage.WaitingForBoxTurn;

        // The box stays locked until this point, so it cannot be turned before it comes up in the
        // chat.
        if (boxInteraction != null)
            boxInteraction.canInteract = true;

        busy = false;
    }

    /// <summary>
    /// Entry point for the box interaction once the box has been turned.
    /// </summary>
    public void OnBoxTurned()
    {
        StartCoroutine(BoxTurnedNotificationRoutine());
    }

    /// <summary>
    /// Waits 1.15 s, then marks the colour prompt as pending. If the phone is open, the prompt runs
    /// now; otherwise a closed-phone notification is raised.
    /// </summary>
    IEnumerator BoxTurnedNotificationRoutine()
    {
        yield return new WaitForSeconds(1.15f);

        GameManager.instance.currentStage = StoryStage.ColorPromptPending;

        if (phoneInteraction != null && phoneInteraction.IsPhoneOpen)
        {
            ContinueForCurrentStage();
        }
        else
        {
            // popupPending is not set here, so the next opening goes straight to the chat, and
            // HandlePhoneOpened's ContinueForCurrentStage shows the colour prompt.
            if (phoneInteraction != null)
                phoneInteraction.ShowNotificationState();

            if (AudioManager.instance != null)
                AudioManager.instance.PlayPhoneNotificationClosed();
        }
    }

    /// <summary>
    /// Sends one line, then opens the colour panel rather than the three-button panel. It is
    /// recorded in openChoicePanel so closing and reopening the phone brings it back.
    /// </summary>
    IEnumerator ShowColorPrompt()
    {
        busy = true;

        if (usernameText != null)
            usernameText.text = "@itsmimi";

        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Did you check??"));
        // ChooseColor accepts clicks only from this point on, so a colour cannot be picked while
        // the prompt line is still being typed.
        GameManager.instance.currentStage = StoryStage.ColorChoice;

        if (colorChoicePanel != null)
            colorChoicePanel.SetActive(true);
        openChoicePanel = colorChoicePanel;

        busy = false;
    }

    /// <summary>
    /// Called by every colour button. The stage check drops clicks from any other stage.
    /// </summary>
    public void ChooseColor(string color)
    {
        if (GameManager.instance.currentStage != StoryStage.ColorChoice)
            return;

        StartCoroutine(HandleColorChoice(color));
    }

    /// <summary>
    /// Stores the chosen colour, holds the conversation about it, and then unlocks opening the box.
    /// </summary>
    IEnumerator HandleColorChoice(string color)
    {
        busy = true;

        if (colorChoicePanel != null)
            colorChoicePanel.SetActive(false);
        // Cleared so that reopening the phone does not show the colour panel again after it has
        // been answered.
        openChoicePanel = null;

        // wantedColor is read again later to build the trade offer and the trade choice labels.
        GameManager.instance.wantedColor = color;

        yield return StartCoroutine(TypeAndSendPlayerMessage(
            "I think I like " + color + " the most!"
        ));

        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Omg the " + color + " one is sooo you <3 Let's hope you get it!!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "OH WAIT!!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Actually o_o let's hope you get the secret! It's the question mark and super rare!!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Anyways! Pleaaaaseee open it and let me know which one you got!"));

        // Opening the box is allowed only from here, and the stage now waits for the box
        // interaction to report the reveal.
        GameManager.instance.boxCanBeOpened = true;
        GameManager.instance.currentStage = StoryStage.WaitingForBoxOpen;

        // If the box is still turned around from the earlier step, it is turned back before it is
        // opened.
        if (boxInteraction != null && boxInteraction.isTurned)
            boxInteraction.ReverseBox();

        busy = false;
    }

    /// <summary>
    /// Entry point for the box interaction once the figure inside has been revealed.
    /// </summary>
    public void OnFigureRevealed()
    {
        StartCoroutine(FigureRevealNotificationRoutine());
    }

    /// <summary>
    /// Works the same way as the box-turned routine, with a 1.2 s wait and the reveal prompt as the
    /// pending stage.
    /// </summary>
    IEnumerator FigureRevealNotificationRoutine()
    {
        yield return new WaitForSeconds(1.2f);
        GameManager.instance.currentStage = StoryStage.RevealPromptPending;

        if (phoneInteraction != null && phoneInteraction.IsPhoneOpen)
        {
            ContinueForCurrentStage();
        }
        else
        {
            if (phoneInteraction != null)
                phoneInteraction.ShowNotificationState();

            if (AudioManager.instance != null)
                AudioManager.instance.PlayPhoneNotificationClosed();
        }
    }

    /// <summary>
    /// Asks about the result and offers a single reply built from GameManager.obtainedFigure. The
    /// second and third buttons are hidden.
    /// </summary>
    IEnumerator ShowRevealPrompt()
    {
        busy = true;

        if (usernameText != null)
            usernameText.text = "@itsmimi";

        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "And???"));

        GameManager.instance.currentStage = StoryStage.RevealReactionChoice;

        // Only the label below uses obtainedFigure directly; OnRevealReactionChoice rebuilds this
        // sentence itself when the button is clicked.
        string mixedMessage = "Damnnn, I got the " + GameManager.instance.obtainedFigure + " one... Why do I feel kinda disappointed?";

        ShowChoices(
            ("I got the " + GameManager.instance.obtainedFigure + " one", mixedMessage, OnRevealReactionChoice),
            (null, null, null),
            (null, null, null)
        );

        busy = false;
    }

    /// <summary>
    /// Rebuilds the line from obtainedFigure at click time and starts the next handler.
    /// </summary>
    void OnRevealReactionChoice()
    {
        string mixedMessage = "Damnnn, I got the " + GameManager.instance.obtainedFigure + " one... Why do I feel kinda disappointed?";
        StartCoroutine(HandleRevealReactionChoice(mixedMessage));
    }

    /// <summary>
    /// Sends the trade offer and moves on to the trade reaction, whichever of the three answers is
    /// picked next.
    /// </summary>
    IEnumerator HandleRevealReactionChoice(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Ohhh! I get it, don't worry! I actually don't have that one! If you want, we could trade!"));

        GameManager.instance.currentStage = StoryStage.TradeReactionChoice;

        ShowChoices(
            ("Trade?", "Trade? What do you mean exactly?", () => StartCoroutine(HandleTradeReactionChoice("Trade? What do you mean exactly?"))),
            ("That would be awesome!", "That would be so awesome! What would you wanna trade for?", () => StartCoroutine(HandleTradeReactionChoice("That would be so awesome! What would you wanna trade for?"))),
            ("I am not sure...", "Maybe it will grow on me, so I'm not sure if I would wanna trade it...", () => StartCoroutine(HandleTradeReactionChoice("Maybe it will grow on me, so I'm not sure if I would wanna trade it...")))
        );

        busy = false;
    }

    /// <summary>
    /// All three answers lead here. The two offer lines combine obtainedFigure and wantedColor, so
    /// both must be set by this point.
    /// </summary>
    IEnumerator HandleTradeReactionChoice(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi",
            "Well, I don't have the " + GameManager.instance.obtainedFigure + " one yet, but I do have the " +
            GameManager.instance.wantedColor + " one or two unopened boxes!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi",
            "So if you're interested ~ and since the " + GameManager.instance.obtainedFigure +
            " would mean a lot to me ~ I could give you the " + GameManager.instance.wantedColor +
            " one or two unopened boxes in exchange for yours!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "What would you prefer? :3"));

        GameManager.instance.currentStage = StoryStage.TradePreferenceChoice;

        // Each lambda records GameManager.preferredTrade before starting the handler: the wanted
        // colour in one case, the literal "unopened boxes" in the other.
        ShowChoices(
            ("The " + GameManager.instance.wantedColor + " one!", "The " + GameManager.instance.wantedColor + " one!", () => { GameManager.instance.preferredTrade = GameManager.instance.wantedColor; StartCoroutine(HandleTradePreferenceChoice("The " + GameManager.instance.wantedColor + " one!")); }),
            ("The unopened boxes!", "The unopened boxes!", () => { GameManager.instance.preferredTrade = "unopened boxes"; StartCoroutine(HandleTradePreferenceChoice("The unopened boxes!")); }),
            (null, null, null)
        );

        busy = false;
    }

    /// <summary>
    /// Confirms the trade and asks to meet, then offers the two replies to that.
    /// </summary>
    IEnumerator HandleTradePreferenceChoice(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Awesome!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "If you live close, I could come to yours right away"));

        GameManager.instance.currentStage = StoryStage.AddressChoice;

        ShowChoices(
            ("Sounds good!", "Sounds good, I live at 14 Hollander Street B", () => StartCoroutine(HandleAddressChoice("Sounds good, I live at 14 Hollander Street B"))),
            ("I'd rather not meet up atm", "I'd rather not meet up today, but if you wanna ship it, I live at 14 Hollander Street B", () => StartCoroutine(HandleAddressChoice("I'd rather not meet up today, but if you wanna ship it, I live at 14 Hollander Street B"))),
            (null, null, null)
        );

        busy = false;
    }

    /// <summary>
    /// Sends three lines and then asks which floor, moving to the second-floor question.
    /// </summary>
    IEnumerator HandleAddressChoice(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Oh nice, that's very close to mine!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "I will just leave it at your doorstep if you'd rather not meet up right now >_<"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Second floor right?"));

        GameManager.instance.currentStage = StoryStage.SecondFloorChoice;

        ShowChoices(
            ("Yep!", "Yep! That's correct ~ you must be a mind reader!", () => StartCoroutine(HandleSecondFloorChoice("Yep! That's correct... you must be a mind reader!"))),
            ("How did you know?", "Weird, how did you know that?", () => StartCoroutine(HandleSecondFloorChoice("Weird, how did you know that?"))),
            (null, null, null)
        );

        busy = false;
    }

    /// <summary>
    /// Besides the usual exchange, this step changes the atmosphere. Rain starts after the player's
    /// line and before the reply.
    /// </summary>
    IEnumerator HandleSecondFloorChoice(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));

        // Guarded by rainStarted so it runs once. If rainController is missing, the flag stays
        // false and the time label is not changed either.
        if (!rainStarted && rainController != null)
        {
            rainController.StartRain();
            rainStarted = true;

            if (ProgressUIController.instance != null)
            {
                ProgressUIController.instance.SetTimeLabel("Rainy Evening");
            }
        }

        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Haha! You're silly :3 you told me last night!"));

        GameManager.instance.currentStage = StoryStage.MemoryChoice;

        ShowChoices(
            ("I don't remember that", "I really don't remember telling you. But tbf I did drink a lot...", () => StartCoroutine(HandleMemoryChoice("I really don't remember telling you. But tbf I did drink a lot..."))),
            ("I did not tell you", "I know for a fact I did not tell you that.", () => StartCoroutine(HandleMemoryChoice("I know for a fact I did not tell you that."))),
            (null, null, null)
        );

        busy = false;
    }

    /// <summary>
    /// Ends without choices. Setting figureCanBeGivenAway lets the figure interaction go ahead, and
    /// that interaction calls OnFigureGivenAway to continue the story.
    /// </summary>
    IEnumerator HandleMemoryChoice(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Or maybe I drank too much and imagined things! Then it must've been a lucky guess ;)"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Anyways, I just grabbed my coat and am heading out. I definitely need some fresh air after last night!"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Gonna be at yours in a second! <3"));
        yield return StartCoroutine(SendIncomingMessage("@itsmimi", "Don't worry, you can just leave the figure at your door ~ just put it back in the box for me x"));

        GameManager.instance.currentStage = StoryStage.WaitingForFigureClick;
        GameManager.instance.figureCanBeGivenAway = true;

        busy = false;
    }

    /// <summary>
    /// Entry point once the figure has been given away; this starts the second conversation's
    /// notification.
    /// </summary>
    public void OnFigureGivenAway()
    {
        StartCoroutine(SecondMimiNotificationRoutine());
    }

    /// <summary>
    /// After 0.6 s, raises a new pending popup and hides every chat element. The popup is shown
    /// again only by HandlePhoneOpened, which checks popupPending.
    /// </summary>
    IEnumerator SecondMimiNotificationRoutine()
    {
        yield return new WaitForSeconds(0.6f);

        GameManager.instance.currentStage = StoryStage.SecondMimiPopupPending;
        popupPending = true;
        popupDisplayText = "New message from unknown user";
        // secondPopupShown is only written here; GameManager holds it for any other code that
        // reads it.
        GameManager.instance.secondPopupShown = true;

        if (phoneInteraction != null)
            phoneInteraction.ShowNotificationState();

        if (AudioManager.instance != null)
            AudioManager.instance.PlayPhoneNotificationClosed();

        if (newMessagePopup != null)
            newMessagePopup.SetActive(false);

        if (chatPanel != null)
            chatPanel.SetActive(false);

        if (typingIndicator != null)
            typingIndicator.SetActive(false);
    }

    /// <summary>
    /// Starts a second conversation from an empty chat under a different username. The opening
    /// bubble appears instantly, and the player chooses between two replies.
    /// </summary>
    IEnumerator BeginSecondMimiConversation()
    {
        busy = true;

        // Destroys the first conversation's bubbles so the new thread starts empty.
        ClearChatBubbles();
        HideAllChoicePanels();

        if (typingPreviewText != null)
            typingPreviewText.text = "";

        if (typingIndicator != null)
            typingIndicator.SetActive(false);

        if (usernameText != null)
            usernameText.text = "@m1m1chen";

        AddMimiBubble("Heyy! This is Mimi from Randy's party :) sorry for the late text, I'm SO hungover. How's your head?");

        GameManager.instance.currentStage = StoryStage.SecondMimiReplyChoice;

        ShowChoices(
            ("That's not possible", "That's not possible... If you're Mimi, who was I texting just now?", () => StartCoroutine(HandleSecondMimiReply("That's not possible... If you're Mimi, who was I texting just now?"))),
            ("Wait what?", "Wait what? Were we not messaging all day?", () => StartCoroutine(HandleSecondMimiReply("Wait what? Were we not messaging all day?"))),
            (null, null, null)
        );

        busy = false;
        yield break;
    }

    /// <summary>
    /// Types the reply, waits, and then starts the final popup without waiting for it. No choices
    /// follow, and busy is cleared immediately.
    /// </summary>
    IEnumerator HandleSecondMimiReply(string playerText)
    {
        busy = true;
        HideAllChoicePanels();

        yield return StartCoroutine(TypeAndSendPlayerMessage(playerText));
        yield return new WaitForSeconds(originalPopupDelayAfterSecondReply);

        StartCoroutine(TriggerOriginalMimiFinalPopup());
        busy = false;
    }

    /// <summary>
    /// Unlike the other notifications, this one shows the popup directly while the chat is open and
    /// plays the open-phone sound. Its button leads through OpenChatFromPopup to
    /// BeginOriginalMimiFinalMessage.
    /// </summary>
    IEnumerator TriggerOriginalMimiFinalPopup()
    {
        yield return new WaitForSeconds(0.2f);
        GameManager.instance.currentStage = StoryStage.SecondOriginalPopupPending;
        popupPending = true;
        popupDisplayText = "New message from @itsmimi";

        if (AudioManager.instance != null)
            AudioManager.instance.PlayPhoneNotificationOpen();

        if (chatPanel != null)
            chatPanel.SetActive(false);

        if (newMessagePopup != null)
        {
            newMessagePopup.SetActive(true);
            if (popupText != null)
                popupText.text = popupDisplayText;
        }

        if (typingIndicator != null)
            typingIndicator.SetActive(false);
    }

    /// <summary>
    /// Closes the story. It clears the chat, switches back to the first username, shows one final
    /// line, then shows the end-of-day screen after 1.2 s.
    /// </summary>
    IEnumerator BeginOriginalMimiFinalMessage()
    {
        busy = true;

        ClearChatBubbles();
        HideAllChoicePanels();

        if (typingPreviewText != null)
            typingPreviewText.text = "";

        if (typingIndicator != null)
            typingIndicator.SetActive(false);

        if (usernameText != null)
            usernameText.text = "@itsmimi";

        AddMimiBubble("Almost at your door!");
        // Done matches no case in ContinueForCurrentStage, so reopening the phone afterwards
        // starts nothing more.
        GameManager.instance.currentStage = StoryStage.Done;

        yield return new WaitForSeconds(1.2f);

        if (ProgressUIController.instance != null)
        {
            ProgressUIController.instance.ShowEndOfDay("End of Day 1", "To be continued...");
        }

        busy = false;
    }

    /// <summary>
    /// Makes choicesPanel the open panel so HandlePhoneOpened can show it again, then sets up the
    /// three buttons in order. A (null, null, null) entry hides its button.
    /// </summary>
    void ShowChoices(
        (string text, string message, System.Action action) c1,
        (string text, string message, System.Action action) c2,
        (string text, string message, System.Action action) c3)
    {
        if (choicesPanel != null)
            choicesPanel.SetActive(true);
        openChoicePanel = choicesPanel;

        SetupChoiceButton(choiceButton1, c1.text, c1.action);
        SetupChoiceButton(choiceButton2, c2.text, c2.action);
        SetupChoiceButton(choiceButton3, c3.text, c3.action);
    }

    /// <summary>
    /// Hides the button when it has no label or no action. Otherwise it shows the button, sets its
    /// first child text, and replaces its listener.
    /// </summary>
    void SetupChoiceButton(Button button, string buttonText, System.Action clickAction)
    {
        if (button == null)
            return;

        if (string.IsNullOrEmpty(buttonText) || clickAction == null)
        {
            button.gameObject.SetActive(false);
            return;
        }

        button.gameObject.SetActive(true);

        TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();
        if (label != null)
            label.text = buttonText;

        // Removing the previous step's listener stops an old choice from firing alongside the new
        // one.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => clickAction());
    }

    /// <summary>
    /// Clears openChoicePanel first, so a question that has been answered never comes back when the
    /// phone is reopened.
    /// </summary>
    void HideAllChoicePanels()
    {
        openChoicePanel = null;

        if (choicesPanel != null)
            choicesPanel.SetActive(false);

        if (colorChoicePanel != null)
            colorChoicePanel.SetActive(false);
    }

    /// <summary>
    /// Shows the player's line being typed in the preview, one character per playerTypingSpeed
    /// seconds, with the typing sound on. After a short pause it clears the preview and posts the
    /// full line as a right-hand bubble.
    /// </summary>
    IEnumerator TypeAndSendPlayerMessage(string fullMessage)
    {
        if (typingPreviewText != null)
            typingPreviewText.text = "";

        if (AudioManager.instance != null)
            AudioManager.instance.StartTyping();

        string typedSoFar = "";

        foreach (char c in fullMessage)
        {
            typedSoFar += c;

            if (typingPreviewText != null)
            {
                // With maxVisiblePreviewChars at 28 and 40 characters typed, Substring(12) shows
                // characters 12 to 39, so the preview scrolls along with the typing.
                if (typedSoFar.Length > maxVisiblePreviewChars)
                    typingPreviewText.text = typedSoFar.Substring(typedSoFar.Length - maxVisiblePreviewChars);
                else
                    typingPreviewText.text = typedSoFar;
            }

            yield return new WaitForSeconds(playerTypingSpeed);
        }

        yield return new WaitForSeconds(playerTypingPauseAfterMessage);

        if (typingPreviewText != null)
            typingPreviewText.text = "";

        if (AudioManager.instance != null)
            AudioManager.instance.StopTyping();

        // The bubble is added only after typing ends, so the chat never shows a partial player
        // message.
        AddPlayerBubble(fullMessage);
    }

    /// <summary>
    /// Sets the header to the sender and shows the typing indicator for a delay based on the line's
    /// length. After mimiPostTypingPause it plays the message sound and adds a left-hand bubble.
    /// </summary>
    IEnumerator SendIncomingMessage(string senderUsername, string message)
    {
        if (usernameText != null)
            usernameText.text = senderUsername;

        float typingDelay = mimiBaseTypingDelay + (message.Length * mimiDelayPerCharacter);
        // Clamping keeps very short lines from flashing past and long ones from stalling; see the
        // timing fields for worked values.
        typingDelay = Mathf.Clamp(typingDelay, mimiMinTypingDelay, mimiMaxTypingDelay);

        if (typingIndicator != null)
            typingIndicator.SetActive(true);

        yield return new WaitForSeconds(typingDelay);

        if (typingIndicator != null)
            typingIndicator.SetActive(false);

        yield return new WaitForSeconds(mimiPostTypingPause);

        if (AudioManager.instance != null)
            AudioManager.instance.PlayPhoneNotificationOpen();

        AddMimiBubble(message);
    }

    /// <summary>
    /// Clones the incoming template under content and activates the clone. It sets the text through
    /// ChatBubbleUI if present, otherwise through the first TextMeshProUGUI among its children.
    /// </summary>
    void AddMimiBubble(string message)
    {
        if (leftBubbleTemplate == null || content == null)
            return;

        GameObject bubble = Instantiate(leftBubbleTemplate, content);
        bubble.SetActive(true);

        ChatBubbleUI ui = bubble.GetComponent<ChatBubbleUI>();
        if (ui != null)
        {
            ui.SetText(message);
        }
        else
        {
            TextMeshProUGUI txt = bubble.GetComponentInChildren<TextMeshProUGUI>();
            if (txt != null)
                txt.text = message;
        }

        // Forces the canvas and content layout to update now, so the new bubble's size is counted
        // before ScrollToBottom runs.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(content as RectTransform);
        StartCoroutine(ScrollToBottom());
    }

    /// <summary>
    /// Same steps as AddMimiBubble, but uses the right-hand template for the player's lines.
    /// </summary>
    void AddPlayerBubble(string message)
    {
        if (rightBubbleTemplate == null || content == null)
            return;

        GameObject bubble = Instantiate(rightBubbleTemplate, content);
        bubble.SetActive(true);

        ChatBubbleUI ui = bubble.GetComponent<ChatBubbleUI>();
        if (ui != null)
        {
            ui.SetText(message);
        }
        else
        {
            TextMeshProUGUI txt = bubble.GetComponentInChildren<TextMeshProUGUI>();
            if (txt != null)
                txt.text = message;
        }

        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(content as RectTransform);
        StartCoroutine(ScrollToBottom());
    }

    /// <summary>
    /// Walks the children from last to first, so each index passed to GetChild stays valid while
    /// the loop runs.
    /// </summary>
    void ClearChatBubbles()
    {
        if (content == null) return;

        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Waits two frames for the layout to settle, then sets the vertical position to 0, which is
    /// the bottom of a ScrollRect.
    /// </summary>
    IEnumerator ScrollToBottom()
    {
        yield return null;
        yield return null;

        Canvas.ForceUpdateCanvases();

        if (scrollRect != null)
            scrollRect.verticalNormalizedPosition = 0f;
    }
}
