/*
 * Runs one menu in two modes chosen by isInGameScene. In the title scene it fades in from black
 * while raising the master volume, and Play fades to black and silence before loading the game
 * scene. In the game scene the menu starts hidden, Tab toggles it, and opening it frees the cursor
 * and pauses the player. Both modes fill the resolution dropdown and fullscreen toggle from Screen
 * and tie the volume slider to a mixer parameter saved in PlayerPrefs, while isTransitioning
 * blocks Play during a fade.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class Menu : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject menuVisuals;
    [SerializeField] private NewPlayerMovement playerMovement;

    [Header("Transition Settings")]
    [Tooltip("CanvasGroup of the solid black overlay panel used for fading")]
    [SerializeField] private CanvasGroup fadeOverlay;

    [Header("Scene Settings")]
    [SerializeField] private string gameSceneName = "PlayerScene";
    [SerializeField] private float fadeDuration = 3f;
    /// <summary>
    /// The fade-out lasts fadeDuration and is followed by a fixed 3 s wait, while fadeInDuration
    /// sets only the title fade-in.
    /// </summary>
    [SerializeField] private float fadeInDuration = 6f;

    [Header("Audio Settings")]
    [SerializeField] private AudioMixer masterAudioMixer;
    [SerializeField] private Slider masterVolumeSlider;
    /// <summary>
    /// Must name a parameter exposed on the mixer. The PlayerPrefs key stays "MasterVolume"
    /// whatever this field is set to.
    /// </summary>
    [SerializeField] private string volumeParamName = "MasterVolume";

    [Header("Graphics Settings")]
    [SerializeField] private TMP_Dropdown resolutionDropdown;
    [SerializeField] private Toggle fullscreenToggle;

    [Header("Graphics Settings")]
    [SerializeField] private bool isInGameScene;

    /// <summary>
    /// After setup this holds one entry per distinct size, in the dropdown's order, so a dropdown
    /// index selects the matching entry.
    /// </summary>
    private Resolution[] availableResolutions;
    private bool isTransitioning = false;

    private void Awake()
    {
        menuVisuals.SetActive(!isInGameScene);
        // Starting fully opaque keeps the first frame black until FadeIn lowers the overlay.
        if (fadeOverlay != null) fadeOverlay.alpha = 1f;
    }

    private void Start()
    {
        if (!isInGameScene) StartCoroutine(FadeIn());

        InitializeGraphicsSettings();
        InitializeAudioSettings();
    }

    private void Update()
    {
        // Keyboard.current is null when no keyboard is present, and the Tab toggle works only in
        // the game scene.
        if (isInGameScene && Keyboard.current != null && Keyboard.current.tabKey.wasPressedThisFrame) ToggleMenu();
    }

    public void OnPlayButtonPressed()
    {
        if (isTransitioning) return;

        // In the game scene Play only closes the menu.
        if (!isInGameScene) StartCoroutine(FadeAndLoadRoutine());
        else SetMenuState(false);
    }

    private IEnumerator FadeIn()
    {
        isTransitioning = true;
        fadeOverlay.alpha = 1f;
        // The cursor stays locked for the fade and is freed at the end so that the menu can be
        // clicked.
        Cursor.lockState = CursorLockMode.Locked;

        float elapsed = 0f;
        float targetVolume = PlayerPrefs.GetFloat("MasterVolume", 1.0f);
        // 0.0001 is the smallest level ApplyAudioMixerVolume allows and maps to -80 dB, so audio
        // starts silent.
        ApplyAudioMixerVolume(0.0001f);

        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeInDuration;
            // On the last frame t can pass 1, but SmoothStep clamps it, and the values are set
            // exactly after the loop.
            float smoothT = Mathf.SmoothStep(0f, 1f, t);

            if (fadeOverlay != null) fadeOverlay.alpha = Mathf.Lerp(1f, 0f, smoothT);
            // The ramp is in linear amplitude and becomes decibels only in ApplyAudioMixerVolume,
            // so half-way at 0.5 sounds about 6 dB down.
            ApplyAudioMixerVolume(Mathf.Lerp(0.0001f, targetVolume, smoothT));
            yield return null;
        }

        fadeOverlay.alpha = 0f;
        ApplyAudioMixerVolume(targetVolume);
        Cursor.lockState = CursorLockMode.None;

        isTransitioning = false;
    }

    private IEnumerator FadeAndLoadRoutine()
    {
        isTransitioning = true;
        Cursor.lockState = CursorLockMode.Locked;
        // Blocking raycasts stops clicks from reaching the buttons under the overlay while it
        // fades.
        fadeOverlay.blocksRaycasts = true;

        float elapsed = 0f;
        float startVolume = PlayerPrefs.GetFloat("MasterVolume", 1.0f);

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeDuration;

            fadeOverlay.alpha = t;
            ApplyAudioMixerVolume(Mathf.Lerp(startVolume, 0.0001f, t));
            yield return null;
        }

        fadeOverlay.alpha = 1f;
        // The screen stays black and silent for 3 s before the load, and isTransitioning stays set
        // until the scene changes.
        yield return new WaitForSeconds(3f);
        SceneManager.LoadScene(gameSceneName);
    }

    public void OnQuitButtonPressed()
    {
        Application.Quit();
    }

    public void ToggleMenu()
    {
        SetMenuState(!menuVisuals.activeSelf);
    }

    private void SetMenuState(bool open)
    {
        menuVisuals.SetActive(open);
        Cursor.lockState = open ? CursorLockMode.None : CursorLockMode.Locked;
        // The menu pauses the player while open and resumes play when closed.
        if (playerMovement != null) playerMovement.Paused = open;
    }

    private void InitializeAudioSettings()
    {
        if (masterVolumeSlider == null) return;

        // A minimum above zero keeps Log10 finite; the bottom of the slider is -80 dB.
        masterVolumeSlider.minValue = 0.0001f;
        masterVolumeSlider.maxValue = 1f;

        float savedVolume = PlayerPrefs.GetFloat("MasterVolume", 1.0f);
        masterVolumeSlider.value = savedVolume;

        ApplyAudioMixerVolume(savedVolume);
        // Assigning the saved value before the listener is added keeps it from being saved again
        // or applied twice.
        masterVolumeSlider.onValueChanged.AddListener(SetMasterVolume);
    }

    public void SetMasterVolume(float volume)
    {
        ApplyAudioMixerVolume(volume);
        PlayerPrefs.SetFloat("MasterVolume", volume);
    }

    private void ApplyAudioMixerVolume(float volume)
    {
        if (masterAudioMixer == null) return;

        volume = Mathf.Clamp(volume, 0.0001f, 1f);
        // 1 gives 0 dB, 0.5 about -6 dB and 0.0001 gives -80 dB.
        float dbValue = Mathf.Log10(volume) * 20f;
        masterAudioMixer.SetFloat(volumeParamName, dbValue);
    }

    private void InitializeGraphicsSettings()
    {
        if (fullscreenToggle != null)
        {
            fullscreenToggle.isOn = Screen.fullScreen;
            // The toggle is synced to the screen before the listener is added, so the sync does
            // not call SetFullscreen.
            fullscreenToggle.onValueChanged.AddListener(SetFullscreen);
        }

        if (resolutionDropdown != null)
        {
            availableResolutions = Screen.resolutions;
            resolutionDropdown.ClearOptions();

            var uniqueResolutions = new List<string>();
            var keptResolutions = new List<Resolution>();
            int currentResIndex = 0;

            for (int i = 0; i < availableResolutions.Length; i++)
            {
                string option = string.Format("{0} x {1}", availableResolutions[i].width, availableResolutions[i].height);
                // Screen.resolutions can list the same size at several refresh rates. Only the
                // first occurrence of each size is kept, as an option and in availableResolutions,
                // so the dropdown's index picks the size it shows.
                if (!uniqueResolutions.Contains(option))
                {
                    uniqueResolutions.Add(option);
                    keptResolutions.Add(availableResolutions[i]);
                }

                if (availableResolutions[i].width == Screen.currentResolution.width &&
                    availableResolutions[i].height == Screen.currentResolution.height)
                {
                    currentResIndex = uniqueResolutions.Count - 1;
                }
            }

            availableResolutions = keptResolutions.ToArray();
            resolutionDropdown.AddOptions(uniqueResolutions);
            // Setting the index before the listener is added keeps startup from calling
            // SetResolution.
            resolutionDropdown.value = currentResIndex;
            resolutionDropdown.RefreshShownValue();
            resolutionDropdown.onValueChanged.AddListener(SetResolution);
        }
    }

    public void SetResolution(int resolutionIndex)
    {
        if (availableResolutions == null || resolutionIndex >= availableResolutions.Length) return;

        Resolution resolution = availableResolutions[resolutionIndex];
        // Keeps the current fullscreen mode and changes only the size.
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
    }

    public void SetFullscreen(bool isFullscreen)
    {
        Screen.fullScreen = isFullscreen;
    }
}
