/*
 * Runs the box on the desk by showing one of four state sprites at a time and reading box progress
 * flags from GameManager. A click on the idle box closes the phone and then either opens the box,
 * when GameManager allows it, or turns it and notifies the chat. Opening picks the reward, then
 * marks opening finished after openAnimationDuration. Only after that does a click on the open box
 * count it once in the progress UI and pass the figure to the reveal. isAnimating blocks clicks,
 * and any new open or reverse, while a timed routine runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class BoxInteraction : MonoBehaviour
{
    [Header("Box States")]
    public GameObject boxIdle;
    public GameObject boxTurn;
    public GameObject boxTurnBack;
    public GameObject boxOpen;

    [Header("References")]
    public PhoneInteraction phoneInteraction;
    public PhoneChatController chatController;
    public RevealController revealController;

    [Header("Timing")]
    public float openAnimationDuration = 0.8f;
    public float turnBackAnimationDuration = 0.5f;

    /// <summary>
    /// canInteract gates only turning, since opening depends on GameManager.boxCanBeOpened alone;
    /// isTurned blocks a second turn until the box is reversed or reset.
    /// </summary>
    public bool canInteract = false;
    public bool isTurned = false;
    private bool isAnimating = false;

    /// <summary>
    /// Six reward colours in lower case, compared against the lower-cased wanted colour in
    /// DetermineReward.
    /// </summary>
    private readonly List<string> allFigureColors = new List<string>
    {
        "pink",
        "white",
        "green",
        "blue",
        "orange",
        "black"
    };

    void Update()
    {
        if (isAnimating) return;
        if (!Input.GetMouseButtonDown(0)) return;
        // Clicks that land on UI are ignored so they do not reach the box sprites underneath.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;

        // Colliders on inactive state objects are not detected, so only the sprite currently shown
        // can be hit.
        Collider2D hit = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        if (hit == null) return;

        if (hit.gameObject == boxIdle)
        {
            HandleIdleClick();
            return;
        }

        if (hit.gameObject == boxOpen)
        {
            HandleOpenClick();
            return;
        }
    }

    void HandleIdleClick()
    {
        if (GameManager.instance.boxOpened) return;

        // Opening takes priority over turning, so once the box can be opened a click never turns
        // it.
        if (GameManager.instance.boxCanBeOpened)
        {
            OpenBox();
            return;
        }

        if (!canInteract || isTurned) return;
        StartBoxTurn();
    }

    void HandleOpenClick()
    {
        if (GameManager.instance.rewardShown) return;

        if (GameManager.instance.boxOpened && GameManager.instance.boxFinishedOpening)
        {
            ShowReward();
        }
    }

    void StartBoxTurn()
    {
        if (phoneInteraction != null)
            phoneInteraction.ClosePhone();

        if (AudioManager.instance != null)
            AudioManager.instance.PlayBoxTurn();

        boxIdle.SetActive(false);
        boxTurn.SetActive(true);
        boxTurnBack.SetActive(false);
        boxOpen.SetActive(false);

        isTurned = true;

        if (chatController != null)
            chatController.OnBoxTurned();
    }

    public void ReverseBox()
    {
        // Ignored unless the box is turned and no timed routine is running, so reverses cannot
        // overlap.
        if (!isTurned || isAnimating) return;
        StartCoroutine(ReverseBoxRoutine());
    }

    IEnumerator ReverseBoxRoutine()
    {
        isAnimating = true;

        if (AudioManager.instance != null)
            AudioManager.instance.PlayBoxTurn();

        boxIdle.SetActive(false);
        boxTurn.SetActive(false);
        boxTurnBack.SetActive(true);
        boxOpen.SetActive(false);

        yield return new WaitForSeconds(turnBackAnimationDuration);

        ResetToIdle();
        isTurned = false;
        isAnimating = false;
    }

    public void ResetToIdle()
    {
        boxIdle.SetActive(true);
        boxTurn.SetActive(false);
        boxTurnBack.SetActive(false);
        boxOpen.SetActive(false);
        isTurned = false;
    }

    void OpenBox()
    {
        if (isAnimating) return;

        if (phoneInteraction != null)
            phoneInteraction.ClosePhone();

        if (AudioManager.instance != null)
            AudioManager.instance.PlayBoxOpen();

        // These flags are set before the sprite swap, so the idle-click and cursor checks treat
        // the box as opened at once, and the reward stays unclickable until
        // FinishOpeningAfterDelay runs.
        GameManager.instance.boxOpened = true;
        GameManager.instance.boxFinishedOpening = false;
        GameManager.instance.currentBoxAlreadyCounted = false;

        // The reward is fixed when the box opens, before any reveal is requested.
        DetermineReward();

        boxIdle.SetActive(false);
        boxTurn.SetActive(false);
        boxTurnBack.SetActive(false);
        boxOpen.SetActive(true);

        StartCoroutine(FinishOpeningAfterDelay(openAnimationDuration));
    }

    IEnumerator FinishOpeningAfterDelay(float delay)
    {
        isAnimating = true;
        yield return new WaitForSeconds(delay);
        GameManager.instance.boxFinishedOpening = true;
        isAnimating = false;
    }

    void ShowReward()
    {
        if (GameManager.instance.rewardShown) return;

        GameManager.instance.rewardShown = true;

        // currentBoxAlreadyCounted is cleared in OpenBox and set here, so each opened box adds at
        // most one to the collected count.
        if (!GameManager.instance.currentBoxAlreadyCounted)
        {
            GameManager.instance.currentBoxAlreadyCounted = true;

            if (ProgressUIController.instance != null)
            {
                ProgressUIController.instance.AddCollectedBunbun(1);
            }
        }

        if (revealController != null)
            revealController.ShowReward(GameManager.instance.obtainedFigure);
    }

    void DetermineReward()
    {
        // Example: a wanted colour of "Blue" becomes "blue" and is removed, leaving five
        // candidates; a value not in the list removes nothing and all six stay possible. Remove
        // drops only the first match.
        string blockedColor = GameManager.instance.wantedColor.ToLower();

        List<string> possibleRewards = new List<string>(allFigureColors);
        possibleRewards.Remove(blockedColor);

        if (possibleRewards.Count == 0)
        {
            Debug.LogWarning("No possible reward colours left. Falling back to pink.");
            GameManager.instance.obtainedFigure = "pink";
            return;
        }

        int index = Random.Range(0, possibleRewards.Count);
        GameManager.instance.obtainedFigure = possibleRewards[index];
    }
}
