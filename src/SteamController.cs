/*
 * Plays a looping steam animation from the start and keeps it fully visible for visibleDuration
 * seconds. It then fades the alpha to zero over fadeDuration and deactivates the object.
 * StartFadeOutNow lets other code begin the fade early; the fadeStarted flag lets only the first
 * fade run, and that fade stops the timed routine.
 */
using System.Collections;
using UnityEngine;

public class SteamController : MonoBehaviour
{
    [Header("References")]
    public SpriteRenderer steamRenderer;
    public Animator steamAnimator;

    [Header("Timing")]
    public float animatorSpeed = 0.45f;
    public float visibleDuration = 20f;
    public float fadeDuration = 10f;

    private Color startColor;
    private Coroutine fadeRoutine;
    private bool fadeStarted = false;

    void Start()
    {
        if (steamRenderer == null)
            steamRenderer = GetComponent<SpriteRenderer>();

        if (steamAnimator == null)
            steamAnimator = GetComponent<Animator>();

        if (steamRenderer != null)
            startColor = steamRenderer.color;

        if (steamAnimator != null)
            steamAnimator.speed = animatorSpeed;

        fadeRoutine = StartCoroutine(FadeOutRoutine());
    }

    private IEnumerator FadeOutRoutine()
    {
        yield return new WaitForSeconds(visibleDuration);
        yield return StartCoroutine(FadeOutNow());
    }

    public IEnumerator FadeOutNow()
    {
        if (fadeStarted) yield break;
        fadeStarted = true;

        if (fadeRoutine != null)
        {
            // When the fade is started early, this cancels the pending timed fade so it cannot
            // begin later.
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }

        if (steamRenderer == null)
            yield break;

        float elapsed = 0f;
        Color c = steamRenderer.color;

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            // With a start alpha of 1 and fadeDuration 10, alpha is 0.5 after 5 s.
            float t = elapsed / fadeDuration;
            // Lerps from the alpha cached in Start, so the steam thins evenly over fadeDuration.
            // The final assignment lands on zero.
            c.a = Mathf.Lerp(startColor.a, 0f, t);
            steamRenderer.color = c;
            yield return null;
        }

        c.a = 0f;
        steamRenderer.color = c;
        gameObject.SetActive(false);
    }

    public void StartFadeOutNow()
    {
        // A coroutine cannot start on an inactive object, so steam that has already faded out and
        // been deactivated ignores the call.
        if (!gameObject.activeInHierarchy) return;
        StartCoroutine(FadeOutNow());
    }
}
