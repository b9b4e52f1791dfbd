/*
 * Checks the menu in its main-menu and in-game forms. Build adds a Menu and sets its fields by
 * name to a fresh mixer, slider, dropdown, toggle and fade overlay, with one-second fades. Tests
 * then step the host and read back fade alpha, mixer decibels, dropdown options, screen settings,
 * the scene-load log, the cursor lock and the player's pause state.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Xunit;

public class MenuTests : SceneTest
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own mixer, which
    /// Decibels reads.
    /// </summary>
    readonly AudioMixer mixer = new AudioMixer();

    Menu Build(bool inGame, NewPlayerMovement player = null)
    {
        var menu = Obj("Menu", Vector3.zero).AddComponent<Menu>();
        Set(menu, "menuVisuals", Obj("Visuals", Vector3.zero));
        Set(menu, "playerMovement", player);
        Set(menu, "isInGameScene", inGame);
        Set(menu, "fadeOverlay", menu.gameObject.AddComponent<CanvasGroup>());
        // Both fades last 1 s, so Host.Run(1.1f) steps just past a fade.
        Set(menu, "fadeDuration", 1f);
        Set(menu, "fadeInDuration", 1f);
        Set(menu, "masterAudioMixer", mixer);
        Set(menu, "masterVolumeSlider", menu.gameObject.AddComponent<Slider>());
        Set(menu, "resolutionDropdown", menu.gameObject.AddComponent<TMP_Dropdown>());
        Set(menu, "fullscreenToggle", menu.gameObject.AddComponent<Toggle>());
        return menu;
    }

    float Decibels { get { mixer.GetFloat("MasterVolume", out float db); return db; } }
    static GameObject Visuals(Menu menu) => Get<GameObject>(menu, "menuVisuals");

    /// <summary>
    /// Four resolutions with two duplicates become two options, with the second one selected. The
    /// stored volume 0.5 reads as 20·log10(0.5) ≈ -6.02 dB once the fade-in ends, and 0.1 reads as
    /// -20 dB. During the fade-in the overlay is near opaque and the level is below -40 dB. A
    /// second Play press adds nothing: after the fade-out the level is -80 dB, and exactly one
    /// scene load appears within the following 3 s.
    /// </summary>
    [Fact]
    public void MainMenuFadesInAppliesSettingsAndPlayLoadsTheGame()
    {
        Screen.resolutions = new[]
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 }, new Resolution { width = 1920, height = 1080 },
        };
        PlayerPrefs.SetFloat("MasterVolume", 0.5f);
        Menu menu = null;
        Host.Load(() => menu = Build(inGame: false));
        Host.Frame(1f / 60f);
        Host.Frame(1f / 60f);
        var overlay = menu.GetComponent<CanvasGroup>();
        var dropdown = menu.GetComponent<TMP_Dropdown>();
        Assert.True(Visuals(menu).activeSelf);
        Assert.Equal(new[] { "1280 x 720", "1920 x 1080" }, dropdown.options);
        Assert.Equal(1, dropdown.value);
        Assert.True(overlay.alpha > 0.99f && Decibels < -40f);

        Host.Run(1.1f);
        Assert.Equal(0f, overlay.alpha);
        Assert.Equal(-6.02f, Decibels, 1);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        menu.GetComponent<Slider>().value = 0.1f;
        Assert.Equal(-20f, Decibels, 1);
        Assert.Equal(0.1f, PlayerPrefs.GetFloat("MasterVolume", 1f));
        dropdown.value = 0;
        Assert.Equal(1280, Screen.currentResolution.width);
        dropdown.value = 1;
        Assert.Equal(1080, Screen.currentResolution.height);
        menu.GetComponent<Toggle>().isOn = false;
        Assert.False(Screen.fullScreen);

        menu.OnPlayButtonPressed();
        menu.OnPlayButtonPressed();
        Host.Run(1.1f);
        Assert.Equal(1f, overlay.alpha);
        Assert.Equal(-80f, Decibels, 1);
        Assert.Empty(SceneManager.log);
        Host.Run(3f);
        Assert.Equal(new[] { "load PlayerScene" }, SceneManager.log);
        menu.OnQuitButtonPressed();
        Assert.True(Application.quitRequested);
    }

    /// <summary>
    /// In game the menu starts hidden with the cursor locked. Tab shows the menu, pauses the player
    /// and frees the cursor, and another frame with Tab still down keeps it open. Play hides it,
    /// resumes the player and relocks the cursor, and a later Tab opens it again.
    /// </summary>
    [Fact]
    public void InGameTabTogglesThePauseMenuAndPlayCloses()
    {
        Menu menu = null;
        NewPlayerMovement player = null;
        Host.Load(() =>
        {
            Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(50f, 1f, 50f));
            player = Player(new Vector3(0f, 1.1f, 0f));
            menu = Build(inGame: true, player);
        });
        Host.Frame(1f / 60f);
        Assert.False(Visuals(menu).activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        UnityEngine.InputSystem.Keyboard.current.tabKey.Press();
        Host.Frame(1f / 60f);
        Assert.True(Visuals(menu).activeSelf);
        Assert.True(player.Paused);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Host.Frame(1f / 60f);
        Assert.True(Visuals(menu).activeSelf);

        menu.OnPlayButtonPressed();
        Assert.False(Visuals(menu).activeSelf);
        Assert.False(player.Paused);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        UnityEngine.InputSystem.Keyboard.current.tabKey.Press();
        Host.Frame(1f / 60f);
        Assert.True(Visuals(menu).activeSelf);
    }
}
