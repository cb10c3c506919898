/*
 * Central sound hub reached through the static instance: other scripts call its Play methods,
 * which fire one-shot clips on one of two shared sources, and its Start/Stop methods, which drive
 * looping typing and rain. Every play method returns silently when its source or clip is
 * unassigned, so a scene can leave slots empty. Start mutes rain until StartRain fades it in. It
 * also launches a coroutine that, again and again, waits a random delay, fades a random ambience
 * clip in, holds it and fades it out. The rain fade's coroutine handle is kept so a new fade can
 * cancel an older one.
 */
using UnityEngine;
using System.Collections;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; the calling scripts test it for null before use.
    /// </summary>
    public static AudioManager instance;

    /// <summary>
    /// sfxMain carries phone, button and environment one-shots and sfxBox the box and figure ones;
    /// PlayOneShot lets overlapping clips on the same source layer instead of cutting each other
    /// off.
    /// </summary>
    [Header("Sources")]
    public AudioSource sfxMain;
    public AudioSource sfxBox;

    public AudioSource typingSource;
    public AudioSource rainSource;
    public AudioSource ambienceSource;

    [Header("Clips")]
    public AudioClip phonePing;
    public AudioClip phoneBuzz;
    public AudioClip phoneOpen;
    public AudioClip phoneClose;
    public AudioClip phoneTyping;

    public AudioClip boxTurn;
    public AudioClip boxOpen;
    public AudioClip figureReveal;
    public AudioClip figurePlacedSound;
    public AudioClip figurePackedSound;

    public AudioClip rainLoop;

    [Header("Environment Clips")]
    public AudioClip windowRattleSound;
    public AudioClip lampOnSound;
    public AudioClip lampOffSound;
    public AudioClip coffeeSipSound;

    [Header("Random House Ambience")]
    public AudioClip[] ambienceClips;
    /// <summary>
    /// Seconds of silence before each ambience clip, drawn uniformly from this range every cycle.
    /// </summary>
    public float minAmbienceDelay = 25f;
    public float maxAmbienceDelay = 60f;
    /// <summary>
    /// Requested length of each ambience clip, fades included, capped by the clip's own length.
    /// </summary>
    public float minAmbiencePlayDuration = 3f;
    public float maxAmbiencePlayDuration = 6f;
    /// <summary>
    /// Used for both fade-in and fade-out, so a clip needs more than twice this to get any steady
    /// hold.
    /// </summary>
    public float ambienceFadeDuration = 2f;

    [Header("Volumes")]
    [Range(0f, 1f)] public float ambienceVolume = 0.12f;
    [Range(0f, 1f)] public float rainTargetVolume = 0.18f;
    [Range(0f, 1f)] public float phoneBuzzVolume = 1f;

    [Header("Environment Volumes")]
    [Range(0f, 1f)] public float windowRattleVolume = 0.2f;
    [Range(0f, 1f)] public float lampVolume = 0.2f;
    [Range(0f, 1f)] public float coffeeSipVolume = 0.2f;

    [Header("Rain Fade")]
    public float rainFadeInDuration = 2.5f;

    /// <summary>
    /// Handle of the running rain fade, kept so StartRain can stop it before starting another.
    /// </summary>
    private Coroutine rainFadeCoroutine;
    private Coroutine ambienceRoutine;

    public AudioClip buttonHoverSound;
    public AudioClip buttonPressSound;

    public void PlayButtonHover()
    {
        if (sfxMain == null || buttonHoverSound == null) return;
        sfxMain.PlayOneShot(buttonHoverSound, 0.8f);
    }

    public void PlayButtonPress()
    {
        if (sfxMain == null || buttonPressSound == null) return;
        sfxMain.PlayOneShot(buttonPressSound, 0.9f);
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (ambienceSource != null)
        {
            // Ambience starts silent and non-looping; the random loop plays each clip once with
            // its own fades.
            ambienceSource.volume = 0f;
            ambienceSource.loop = false;
            ambienceRoutine = StartCoroutine(RandomAmbienceLoop());
        }

        if (rainSource != null)
        {
            // Rain stays silent until StartRain fades it in.
            rainSource.volume = 0f;
        }
    }

    /// <summary>
    /// Ping and buzz start together; the ping uses the default volume scale of 1 and the buzz uses
    /// phoneBuzzVolume.
    /// </summary>
    public void PlayPhoneNotificationClosed()
    {
        if (sfxMain == null) return;
        if (phonePing != null) sfxMain.PlayOneShot(phonePing);
        if (phoneBuzz != null) sfxMain.PlayOneShot(phoneBuzz, phoneBuzzVolume);
    }

    public void PlayPhoneNotificationOpen()
    {
        if (sfxMain == null || phoneBuzz == null) return;
        sfxMain.PlayOneShot(phoneBuzz, phoneBuzzVolume);
    }

    public void PlayPhoneOpen()
    {
        if (sfxMain == null || phoneOpen == null) return;
        sfxMain.PlayOneShot(phoneOpen);
    }

    public void PlayPhoneClose()
    {
        if (sfxMain == null || phoneClose == null) return;
        sfxMain.PlayOneShot(phoneClose);
    }

    public void PlayBoxTurn()
    {
        if (sfxBox == null || boxTurn == null) return;
        sfxBox.PlayOneShot(boxTurn);
    }

    public void PlayBoxOpen()
    {
        if (sfxBox == null || boxOpen == null) return;
        sfxBox.PlayOneShot(boxOpen);
    }

    public void PlayReveal()
    {
        if (sfxBox == null || figureReveal == null) return;
        sfxBox.PlayOneShot(figureReveal);
    }

    public void PlayFigurePlaced()
    {
        if (sfxBox == null || figurePlacedSound == null) return;
        sfxBox.PlayOneShot(figurePlacedSound);
    }

    public void PlayFigurePacked()
    {
        if (sfxBox == null || figurePackedSound == null) return;
        sfxBox.PlayOneShot(figurePackedSound);
    }

    public void PlayWindowRattle()
    {
        if (sfxMain == null || windowRattleSound == null) return;
        sfxMain.PlayOneShot(windowRattleSound, windowRattleVolume);
    }

    public void PlayLampOn()
    {
        if (sfxMain == null || lampOnSound == null) return;
        sfxMain.PlayOneShot(lampOnSound, lampVolume);
    }

    public void PlayLampOff()
    {
        if (sfxMain == null || lampOffSound == null) return;
        sfxMain.PlayOneShot(lampOffSound, lampVolume);
    }

    public void PlayCoffeeSip()
    {
        if (sfxMain == null || coffeeSipSound == null) return;
        sfxMain.PlayOneShot(coffeeSipSound, coffeeSipVolume);
    }

    public void StartTyping()
    {
        if (typingSource == null || phoneTyping == null) return;

        // Repeated calls while the loop is already running leave it playing instead of restarting
        // it from the start.
        if (!typingSource.isPlaying)
        {
            typingSource.clip = phoneTyping;
            typingSource.loop = true;
            typingSource.Play();
        }
    }

    public void StopTyping()
    {
        if (typingSource == null) return;
        typingSource.Stop();
    }

    public void StartRain()
    {
        if (rainSource == null || rainLoop == null) return;

        rainSource.clip = rainLoop;
        rainSource.loop = true;

        // Rain already playing is not restarted; the new fade starts from the current volume, so
        // calling StartRain mid-fade carries on toward the target.
        if (!rainSource.isPlaying)
        {
            rainSource.volume = 0f;
            rainSource.Play();
        }

        if (rainFadeCoroutine != null)
        {
            StopCoroutine(rainFadeCoroutine);
        }

        rainFadeCoroutine = StartCoroutine(FadeRainIn());
    }

    /// <summary>
    /// Linear ramp from the current volume (0 on the first start) to rainTargetVolume. With 2.5 s
    /// and a target of 0.18, volume is about 0.09 after 1.25 s. The last line sets the exact target.
    /// </summary>
    private IEnumerator FadeRainIn()
    {
        float elapsed = 0f;
        float startVolume = rainSource != null ? rainSource.volume : 0f;

        while (elapsed < rainFadeInDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / rainFadeInDuration);

            if (rainSource != null)
            {
                rainSource.volume = Mathf.Lerp(startVolume, rainTargetVolume, t);
            }

            yield return null;
        }

        if (rainSource != null)
        {
            rainSource.volume = rainTargetVolume;
        }
    }

    private IEnumerator RandomAmbienceLoop()
    {
        while (true)
        {
            // With no clips or no source it checks again next frame instead of ending, so clips
            // assigned later still get played.
            if (ambienceClips == null || ambienceClips.Length == 0 || ambienceSource == null)
            {
                yield return null;
                continue;
            }

            float waitTime = Random.Range(minAmbienceDelay, maxAmbienceDelay);
            yield return new WaitForSeconds(waitTime);

            // The int overload of Random.Range excludes the upper bound, so any index from 0 to
            // Length - 1 can be chosen.
            AudioClip clip = ambienceClips[Random.Range(0, ambienceClips.Length)];
            // A null entry skips this cycle and goes straight into a fresh random delay.
            if (clip == null)
            {
                continue;
            }

            float requestedPlayDuration = Random.Range(minAmbiencePlayDuration, maxAmbiencePlayDuration);
            float actualPlayDuration = Mathf.Min(requestedPlayDuration, clip.length);

            ambienceSource.clip = clip;
            ambienceSource.loop = false;
            ambienceSource.volume = 0f;
            ambienceSource.Play();

            yield return StartCoroutine(FadeAudioSource(ambienceSource, 0f, ambienceVolume, ambienceFadeDuration));

            // The steady hold is what remains after both fades. Example: a requested 4.5 s, a 10 s
            // clip and 2 s fades give an actual 4.5 s and a 0.5 s hold; a 3 s clip gives a hold of
            // 0, so only the two fades run, 4 s in all, and the clip ends during the fade-out.
            float holdTime = Mathf.Max(0f, actualPlayDuration - (ambienceFadeDuration * 2f));
            if (holdTime > 0f)
            {
                yield return new WaitForSeconds(holdTime);
            }

            // Fades from whatever volume the fade-in left, normally ambienceVolume.
            yield return StartCoroutine(FadeAudioSource(ambienceSource, ambienceSource.volume, 0f, ambienceFadeDuration));

            // Stopping and clearing the clip leaves the source idle through the next delay.
            ambienceSource.Stop();
            ambienceSource.clip = null;
        }
    }

    /// <summary>
    /// Linear fade used by the ambience loop. It sets from first and to at the end, so the final
    /// volume is exact even when a frame overshoots; a zero or negative duration skips the loop and
    /// sets to at once.
    /// </summary>
    private IEnumerator FadeAudioSource(AudioSource source, float from, float to, float duration)
    {
        if (source == null)
        {
            yield break;
        }

        float elapsed = 0f;
        source.volume = from;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            source.volume = Mathf.Lerp(from, to, t);
            yield return null;
        }

        source.volume = to;
    }
}
