/*
 * Holds the shared story, box and trade state that the box, figure and cursor scripts read and
 * write through the static instance; Awake keeps the first instance and destroys the object of any
 * later one.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    [Header("Story Progress")]
    public StoryStage currentStage = StoryStage.IntroConversation;
    public bool firstConversationStarted = false;
    public bool secondPopupShown = false;

    [Header("Box State")]
    public bool boxCanBeOpened = false;
    public bool boxOpened = false;
    public bool boxFinishedOpening = false;
    public bool rewardShown = false;

    [Header("Figure / Trade State")]
    public bool figureCanBeGivenAway = false;

    public string wantedColor = "";
    public string obtainedFigure = "";
    public string preferredTrade = "";

    public int totalBunbuns = 7;
    [Header("Progression")]
    public int bunbunsCollected = 0;

    public int currentDay = 1;
    public string currentTimeLabel = "Late Afternoon";

    /// <summary>
    /// Cleared when a box opens and set when its reward is shown, so a box is counted only once.
    /// </summary>
    [Header("Progression Flags")]
    public bool currentBoxAlreadyCounted = false;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }
}
