/*
 * Drives the start and pause menu flow by switching panels and Time.timeScale. Start freezes the
 * game at timeScale 0 with only the start menu shown. PlayGame, which nothing in this class calls
 * itself, runs a coroutine that waits in real time, then hides the menus, shows the progress UI
 * and sets timeScale to 1. Escape toggles PauseGame and ResumeGame only after that start has
 * finished. The static instance keeps the first MenuManager, and later copies destroy their own
 * GameObject.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;

    [Header("Panels")]
    public GameObject startMenuPanel;
    public GameObject pauseMenuPanel;

    [Header("UI")]
    public Slider volumeSlider;
    public GameObject progressUIRoot;

    [Header("Timing")]
    public float playStartDelay = 0.25f;

    private bool isPaused = false;
    private bool gameStarted = false;
    /// <summary>
    /// True only during the start delay, so that PlayGame cannot launch a second coroutine and
    /// Escape is ignored meanwhile.
    /// </summary>
    private bool isStartingGame = false;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    private void Start()
    {
        Time.timeScale = 0f;

        if (startMenuPanel != null)
            startMenuPanel.SetActive(true);

        if (pauseMenuPanel != null)
            pauseMenuPanel.SetActive(false);

        if (progressUIRoot != null)
            progressUIRoot.SetActive(false);

        if (volumeSlider != null)
        {
            // The listener is added only afterwards, so SetVolume is called directly to apply the
            // initial 0.5 to AudioListener.volume.
            volumeSlider.value = 0.5f;
            SetVolume(0.5f);
            volumeSlider.onValueChanged.AddListener(SetVolume);
        }
    }

    private void Update()
    {
        // Escape does nothing on the start menu or while the start delay is still running.
        if (!gameStarted || isStartingGame) return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isPaused)
                ResumeGame();
            else
                PauseGame();
        }
    }

    public void PlayGame()
    {
        if (isStartingGame || gameStarted) return;
        StartCoroutine(PlayGameRoutine());
    }

    private IEnumerator PlayGameRoutine()
    {
        isStartingGame = true;

        // tiny delay so click feels satisfying (unscaled because timeScale is 0)
        yield return new WaitForSecondsRealtime(playStartDelay);

        gameStarted = true;
        isPaused = false;

        if (startMenuPanel != null)
            startMenuPanel.SetActive(false);

        if (pauseMenuPanel != null)
            pauseMenuPanel.SetActive(false);

        if (progressUIRoot != null)
            progressUIRoot.SetActive(true);

        Time.timeScale = 1f;
        // Cleared last, so Escape stays ignored until the panels and timeScale are already set for
        // play.
        isStartingGame = false;
    }

    public void PauseGame()
    {
        isPaused = true;

        if (pauseMenuPanel != null)
            pauseMenuPanel.SetActive(true);

        if (progressUIRoot != null)
            progressUIRoot.SetActive(false);

        Time.timeScale = 0f;
    }

    public void ResumeGame()
    {
        isPaused = false;

        if (pauseMenuPanel != null)
            pauseMenuPanel.SetActive(false);

        if (progressUIRoot != null)
            progressUIRoot.SetActive(true);

        Time.timeScale = 1f;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void SetVolume(float value)
    {
        AudioListener.volume = value;
    }
}
