/*
 * Pops a menu into view each time it is enabled, scaling it from zero past full size to the
 * overshoot and then back to 1. It uses unscaled time, so it still animates while timeScale is 0.
 */
using System.Collections;
using UnityEngine;

public class MenuPop : MonoBehaviour
{
    public float duration = 0.2f;

    public float overshootScale = 1.05f;

    private void OnEnable()
    {
        // Re-enabling restarts the pop instead of running two animations over each other.
        StopAllCoroutines();
        StartCoroutine(PopRoutine());
    }

    private IEnumerator PopRoutine()
    {
        Transform t = transform;

        // STEP 1 — FROM 0 → OVERSHOOT
        t.localScale = Vector3.zero;

        // With duration 0.2, it grows for 0.15s to 1.05, then shrinks for 0.05s to 1. With
        // duration 0, both loops are skipped and only the snaps apply.
        float firstPhase = duration * 0.75f;
        float secondPhase = duration * 0.25f;

        float elapsed = 0f;
        while (elapsed < firstPhase)
        {
            elapsed += Time.unscaledDeltaTime;
            float p = Mathf.Clamp01(elapsed / firstPhase);
            float scale = Mathf.Lerp(0f, overshootScale, p);  
            t.localScale = Vector3.one * scale;
            yield return null;
        }

        t.localScale = Vector3.one * overshootScale;

        // STEP 2 — OVERSHOOT → NORMAL
        elapsed = 0f;
        while (elapsed < secondPhase)
        {
            elapsed += Time.unscaledDeltaTime;
            float p = Mathf.Clamp01(elapsed / secondPhase);
            float scale = Mathf.Lerp(overshootScale, 1f, p);
            t.localScale = Vector3.one * scale;
            yield return null;
        }

        t.localScale = Vector3.one;
    }
}
