/*
 * Hides a looping rain sprite at start and, on the first StartRain call, shows it, starts the rain
 * sound and fades the sprite's alpha from zero up to the alpha it had in the scene. Start caches
 * that alpha before zeroing it, so the fade knows its target.
 */
using UnityEngine;
using System.Collections;

public class RainController : MonoBehaviour
{
    [Header("References")]
    public SpriteRenderer rainRenderer;
    public Animator rainAnimator;

    [Header("Animation")]
    public float animatorSpeed = 1.45f;
    public bool startHidden = true;

    [Header("Fade")]
    public float fadeInDuration = 2.5f;

    private Color originalColor;
    private bool hasStarted;

    void Start()
    {
        if (rainRenderer == null)
            rainRenderer = GetComponent<SpriteRenderer>();

        if (rainAnimator == null)
            rainAnimator = GetComponent<Animator>();

        if (rainRenderer != null)
            originalColor = rainRenderer.color;

        if (rainAnimator != null)
            rainAnimator.speed = animatorSpeed;

        if (startHidden)
        {
            if (rainRenderer != null)
            {
                Color c = rainRenderer.color;
                c.a = 0f;
                rainRenderer.color = c;
            }

            // The object stays inactive until StartRain reactivates it, which must happen before
            // StartCoroutine because a coroutine cannot start on an inactive object.
            gameObject.SetActive(false);
        }
    }

    public void StartRain()
    {
        // Later calls return here, so the rain starts at most once.
        if (hasStarted) return;
        hasStarted = true;

        gameObject.SetActive(true);

        if (rainAnimator != null)
            rainAnimator.speed = animatorSpeed;

        if (AudioManager.instance != null)
            AudioManager.instance.StartRain();

        StartCoroutine(FadeInRain());
    }

    private IEnumerator FadeInRain()
    {
        if (rainRenderer == null) yield break;

        float elapsed = 0f;
        Color c = rainRenderer.color;
        c.a = 0f;
        rainRenderer.color = c;

        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeInDuration;

            // With an original alpha of 0.8 and a 2.5 s fade, alpha is 0.4 at 1.25 s; Lerp clamps
            // t past 1, and the line after the loop sets the exact final alpha.
            c.a = Mathf.Lerp(0f, originalColor.a, t);
            rainRenderer.color = c;

            yield return null;
        }

        c.a = originalColor.a;
        rainRenderer.color = c;
    }
}
