/*
 * Keeps a day label and a collected counter in step with GameManager and plays an end-of-day
 * panel. Other code reaches it through a static instance. Writers such as SetTimeLabel and
 * AddCollectedBunbun change GameManager fields and then call RefreshUI, which redraws both labels.
 * ShowEndOfDay starts a coroutine that fades the panel in, types the title, waits and then types
 * the subtitle, turning the typing sound on and off around each text.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class ProgressUIController : MonoBehaviour
{
    public static ProgressUIController instance;

    [Header("Top Left")]
    public TextMeshProUGUI dayLabelText;

    [Header("Top Right")]
    public TextMeshProUGUI counterText;

    [Header("End Of Day")]
    public GameObject endDayPanel;
    public CanvasGroup endDayCanvasGroup;
    public TextMeshProUGUI endDayTitleText;
    public TextMeshProUGUI endDaySubtitleText;

    [Header("End Of Day Animation")]
    public float fadeDuration = 1.2f;
    public float titleTypingSpeed = 0.05f;
    public float subtitleTypingSpeed = 0.035f;
    public float delayBeforeSubtitle = 0.4f;

    private Coroutine endDayRoutine;

    void Awake()
    {
        // Each Awake overwrites the static reference, so the last instance to wake is the one
        // others reach.
        instance = this;
    }

    void Start()
    {
        if (endDayPanel != null)
            endDayPanel.SetActive(false);

        if (endDayCanvasGroup != null)
            endDayCanvasGroup.alpha = 0f;

        if (endDayTitleText != null)
            endDayTitleText.text = "";

        if (endDaySubtitleText != null)
            endDaySubtitleText.text = "";

        // RefreshUI leaves both labels untouched if GameManager.instance is still null at this
        // point.
        RefreshUI();
    }

    public void RefreshUI()
    {
        if (GameManager.instance == null) return;

        if (dayLabelText != null)
        {
            // For example, day 1 with the time label "Night" shows "Day 1 · Night".
            dayLabelText.text = $"Day {GameManager.instance.currentDay} · {GameManager.instance.currentTimeLabel}";
        }

        if (counterText != null)
        {
            counterText.text = $"{GameManager.instance.bunbunsCollected}/{GameManager.instance.totalBunbuns}";
        }
    }

    public void SetTimeLabel(string newLabel)
    {
        if (GameManager.instance == null) return;

        GameManager.instance.currentTimeLabel = newLabel;
        RefreshUI();
    }

    public void AddCollectedBunbun(int amount = 1)
    {
        if (GameManager.instance == null) return;

        GameManager.instance.bunbunsCollected += amount;
        // The count is clamped to 0..totalBunbuns. With 5 of 6 collected, adding 3 gives 6, and a
        // negative amount can lower the count but never below zero.
        GameManager.instance.bunbunsCollected = Mathf.Clamp(
            GameManager.instance.bunbunsCollected,
            0,
            GameManager.instance.totalBunbuns
        );

        RefreshUI();
    }

    public void ShowEndOfDay(string title = "End of Day 1", string subtitle = "To be continued...")
    {
        // Stop a running sequence and its typing first, so two routines never type into the same
        // labels at once and the typing sound does not run on through the new fade.
        if (endDayRoutine != null)
        {
            // StopAllCoroutines also ends any TypeText run in progress, so the typing sound is
            // stopped by hand. The endDayRoutine field is never reset, so after the first call
            // this branch runs on every call.
            StopAllCoroutines();
            if (AudioManager.instance != null)
                AudioManager.instance.StopTyping();
        }

        endDayRoutine = StartCoroutine(ShowEndOfDayRoutine(title, subtitle));
    }

    private IEnumerator ShowEndOfDayRoutine(string title, string subtitle)
    {
        if (endDayPanel != null)
            endDayPanel.SetActive(true);

        if (endDayCanvasGroup != null)
            endDayCanvasGroup.alpha = 0f;

        if (endDayTitleText != null)
            endDayTitleText.text = "";

        if (endDaySubtitleText != null)
            endDaySubtitleText.text = "";

        float elapsed = 0f;

        // With fadeDuration 1.2 at 60 fps, alpha rises by about 0.014 per frame. A zero duration
        // skips the loop, and the line after it sets alpha to 1.
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / fadeDuration);

            if (endDayCanvasGroup != null)
                endDayCanvasGroup.alpha = t;

            yield return null;
        }

        if (endDayCanvasGroup != null)
            endDayCanvasGroup.alpha = 1f;

        // A missing title label skips its typing, but the delay before the subtitle still applies.
        if (endDayTitleText != null)
            yield return StartCoroutine(TypeText(endDayTitleText, title, titleTypingSpeed));

        yield return new WaitForSeconds(delayBeforeSubtitle);

        if (endDaySubtitleText != null)
            yield return StartCoroutine(TypeText(endDaySubtitleText, subtitle, subtitleTypingSpeed));
    }

    private IEnumerator TypeText(TextMeshProUGUI targetText, string fullText, float charDelay)
    {
        if (targetText == null) yield break;

        targetText.text = "";

        if (AudioManager.instance != null)
            AudioManager.instance.StartTyping();

        // Each character is followed by a wait of charDelay, so a 12-character title at 0.05 s
        // takes about 0.6 s.
        for (int i = 0; i < fullText.Length; i++)
        {
            targetText.text += fullText[i];
            yield return new WaitForSeconds(charDelay);
        }

        if (AudioManager.instance != null)
            AudioManager.instance.StopTyping();
    }
}
