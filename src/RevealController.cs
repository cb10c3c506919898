/*
 * Shows a reward panel for an unboxed figure colour: it picks the matching sprite, builds a
 * caption and pops the image in with an overshoot scale. CloseReveal hides the panel, shows only
 * the desk figure named by GameManager.instance.obtainedFigure, plays a sound and notifies the
 * chat controller. The colour given to ShowReward and the one read on close are separate values,
 * so they can name different figures. Colours match six names regardless of case.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RevealController : MonoBehaviour
{
    [Header("Main UI")]
    public GameObject revealPanel;
    public Image rewardFigureImage;
    public TextMeshProUGUI figureNameText;
    public Animator bgAnimator;

    [Header("Animation")]
    public float sparkleSpeed = 0.6f;
    public float popDuration = 0.25f;
    public float popOvershootScale = 1.08f;

    [Header("Reward Sprites")]
    public Sprite whiteFigureSprite;
    public Sprite pinkFigureSprite;
    public Sprite greenFigureSprite;
    public Sprite blueFigureSprite;
    public Sprite orangeFigureSprite;
    public Sprite blackFigureSprite;

    [Header("Desk Figures")]
    public GameObject whiteDeskFigure;
    public GameObject pinkDeskFigure;
    public GameObject greenDeskFigure;
    public GameObject blueDeskFigure;
    public GameObject orangeDeskFigure;
    public GameObject blackDeskFigure;

    [Header("References")]
    public PhoneChatController chatController;

    void Start()
    {
        if (bgAnimator != null)
            bgAnimator.speed = sparkleSpeed;

        if (rewardFigureImage != null)
            rewardFigureImage.transform.localScale = Vector3.one;
    }

    public void ShowReward(string figureColor)
    {
        if (revealPanel != null)
            revealPanel.SetActive(true);

        if (bgAnimator != null)
        {
            bgAnimator.speed = sparkleSpeed;
            // Restarts layer 0 at normalized time 0 each time the panel opens.
            bgAnimator.Play(0, 0, 0f);
        }

        if (rewardFigureImage != null)
            rewardFigureImage.sprite = GetSpriteForColor(figureColor);

        if (figureNameText != null)
        {
            // Only the first letter is raised: "blue" becomes "Blue" and "bLUE" becomes "BLUE". A
            // null or empty colour gives "Mystery", while the sprite falls back to pink.
            string prettyName = string.IsNullOrEmpty(figureColor)
                ? "Mystery"
                : char.ToUpper(figureColor[0]) + figureColor.Substring(1);

            figureNameText.text = "You unboxed a <color=#FF8FB1>" + prettyName + "</color> BunBun!";
        }

        if (rewardFigureImage != null)
        {
            // Ends any unfinished pop first, so two pops never fight over the image's scale.
            StopAllCoroutines();
            StartCoroutine(PopInReward());
        }

        if (AudioManager.instance != null)
            AudioManager.instance.PlayReveal();
    }

    public void CloseReveal()
    {
        if (revealPanel != null)
            revealPanel.SetActive(false);

        if (rewardFigureImage != null)
            rewardFigureImage.transform.localScale = Vector3.one;

        // Clearing all six first leaves at most one desk figure active afterward.
        SetAllDeskFiguresInactive();
        // The figure shown comes from GameManager, not from the colour passed to ShowReward.
        ActivateDeskFigure(GameManager.instance.obtainedFigure);

        if (AudioManager.instance != null)
            AudioManager.instance.PlayFigurePlaced();

        if (chatController != null)
            chatController.OnFigureRevealed();
    }

    /// <summary>
    /// Matching ignores case. An unrecognised or null colour falls back to the pink sprite.
    /// </summary>
    private Sprite GetSpriteForColor(string color)
    {
        switch (color?.ToLower())
        {
            case "pink": return pinkFigureSprite;
            case "white": return whiteFigureSprite;
            case "green": return greenFigureSprite;
            case "blue": return blueFigureSprite;
            case "orange": return orangeFigureSprite;
            case "black": return blackFigureSprite;
            default: return pinkFigureSprite;
        }
    }

    private void SetAllDeskFiguresInactive()
    {
        if (whiteDeskFigure != null) whiteDeskFigure.SetActive(false);
        if (pinkDeskFigure != null) pinkDeskFigure.SetActive(false);
        if (greenDeskFigure != null) greenDeskFigure.SetActive(false);
        if (blueDeskFigure != null) blueDeskFigure.SetActive(false);
        if (orangeDeskFigure != null) orangeDeskFigure.SetActive(false);
        if (blackDeskFigure != null) blackDeskFigure.SetActive(false);
    }

    private void ActivateDeskFigure(string color)
    {
        // An unrecognised or null colour activates nothing, so the desk stays empty.
        switch (color?.ToLower())
        {
            case "pink":
                if (pinkDeskFigure != null) pinkDeskFigure.SetActive(true);
                break;
            case "white":
                if (whiteDeskFigure != null) whiteDeskFigure.SetActive(true);
                break;
            case "green":
                if (greenDeskFigure != null) greenDeskFigure.SetActive(true);
                break;
            case "blue":
                if (blueDeskFigure != null) blueDeskFigure.SetActive(true);
                break;
            case "orange":
                if (orangeDeskFigure != null) orangeDeskFigure.SetActive(true);
                break;
            case "black":
                if (blackDeskFigure != null) blackDeskFigure.SetActive(true);
                break;
        }
    }

    private IEnumerator PopInReward()
    {
        rewardFigureImage.transform.localScale = Vector3.zero;

        float elapsed = 0f;
        // Three quarters of popDuration grow the image from zero to popOvershootScale, and the
        // last quarter settles it back to 1. With 0.25 s and 1.08, that is about 0.19 s up to 1.08
        // and 0.06 s down.
        float firstPhaseDuration = popDuration * 0.75f;
        float secondPhaseDuration = popDuration * 0.25f;

        while (elapsed < firstPhaseDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / firstPhaseDuration);
            float scale = Mathf.Lerp(0f, popOvershootScale, t);
            rewardFigureImage.transform.localScale = Vector3.one * scale;
            yield return null;
        }

        // Sets the peak exactly, which also covers a zero duration where the loop never runs.
        rewardFigureImage.transform.localScale = Vector3.one * popOvershootScale;

        elapsed = 0f;
        while (elapsed < secondPhaseDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / secondPhaseDuration);
            float scale = Mathf.Lerp(popOvershootScale, 1f, t);
            rewardFigureImage.transform.localScale = Vector3.one * scale;
            yield return null;
        }

        // Ends at exactly unit scale whatever the last frame's time step was.
        rewardFigureImage.transform.localScale = Vector3.one;
    }
}
