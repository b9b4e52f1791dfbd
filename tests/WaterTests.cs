/*
 * Water tests that use Lake to build a trigger volume with its top at y = 0, a player whose camera
 * carries an UnderwaterController, and a GameController tied to both. Each test moves bodies or
 * the player in and out of the water, runs time with Host.Run, and checks splashes, buoyancy,
 * currents, air, noise, death and restart. Private state such as the splash pool and the
 * inWaterZone flag is read through Get.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using TMPro;
using Xunit;

public class WaterTests : SceneTest
{
    WaterZone water;
    NewPlayerMovement player;
    UnderwaterController diver;
    GameController game;

    /// <summary>Water whose surface is at y = 0, and the player rig with its underwater controller and game controller.</summary>
    void Lake(Vector3 playerAt, System.Action more = null)
    {
        Host.Load(() =>
        {
            Noise();
            // Center y = -2 with height 4 spans y from -4 to 0.
            water = Box("Water", new Vector3(0f, -2f, 0f), new Vector3(40f, 4f, 40f), trigger: true).gameObject.AddComponent<WaterZone>();
            water.smallSplashClip = Clip("small");
            water.bigSplashClip = Clip("big");
            water.smallSplashPrefab = Host.CreatePrefab("SmallSplash").AddComponent<ParticleSystem>();
            player = Player(playerAt);
            GameObject cam = Cam(player).gameObject;
            diver = cam.AddComponent<UnderwaterController>();
            diver.postProcessVolume = cam.GetComponent<Volume>();
            diver.underwaterLoopSource = cam.AddComponent<AudioSource>();
            diver.underwaterLoopSource.clip = Clip("loop");
            diver.sfxSource = cam.AddComponent<AudioSource>();
            diver.cameraSubmergeClip = Clip("submerge");
            diver.cameraEmergeClip = Clip("emerge");
            diver.drowningSource = cam.AddComponent<AudioSource>();
            // The clip is 30 s long so it is still playing when the test checks isPlaying.
            diver.drowningSource.clip = Clip("drowning", 30f);
            diver.humanNoiseManager = player.gameObject.AddComponent<HumanNoiseManager>();
            game = Obj("GameController", Vector3.zero).AddComponent<GameController>();
            game.audioSource = game.gameObject.AddComponent<AudioSource>();
            game.deathClip = Clip("death");
            game.menuText = game.gameObject.AddComponent<TMP_Text>();
            game.menuScreen = Obj("Menu", Vector3.zero);
            game.menuScreen.SetActive(false);
            game.playerMovement = player;
            game.underwaterController = diver;
            more?.Invoke();
        });
    }

    /// <summary>
    /// The body starts with a downward speed and a damping of 0.1, the value the water is expected
    /// to restore when the body leaves.
    /// </summary>
    static Rigidbody Falling(Vector3 position, float speed)
    {
        Rigidbody rb = Body("Prop", position, gravity: true);
        rb.linearVelocity = Vector3.down * speed;
        rb.linearDamping = 0.1f;
        return rb;
    }

    [Fact]
    public void BodiesSplashAndFloatAndThePlayerSwims()
    {
        Rigidbody crate = null, rock = null;
        // The crate falls at 3 and the rock at 8 from just above the surface, so one makes a small
        // splash and the other a big one.
        Lake(new Vector3(10f, 3f, 10f), () => { crate = Falling(Vector3.up * 0.2f, 3f); rock = Falling(new Vector3(5f, 0.2f, 0f), 8f); });
        Host.Run(0.2f);
        object[] pool = Get<System.Array>(water, "fxPool").Cast<object>().ToArray();
        AudioSource[] splashes = pool.Select(fx => Get<AudioSource>(fx, "audioSource")).ToArray();
        // Names are sorted so the check does not depend on which pool slot took which splash.
        Assert.Equal(new[] { "big", "small" }, splashes.SelectMany(s => s.played).Select(c => c.name).OrderBy(n => n));
        Assert.InRange(splashes.Single(s => s.clip?.name == "small").volume, 0.24f, 0.3f);
        Assert.Contains(pool, fx => Get<ParticleSystem>(fx, "smallSplash").isPlaying);

        Host.Run(8f);
        // Lift balances weight at a depth of maxBuoyancyDepth / buoyancyFactor, about 1.07.
        Assert.InRange(crate.transform.position.y, -1.25f, -0.9f);
        // In the water the crate's damping is raised to 3.5–4, and it returns to 0.1 once the
        // crate is lifted out.
        Assert.InRange(crate.linearDamping, 3.5f, 4f);
        crate.transform.position = Vector3.up * 5f;
        Host.Run(0.1f);
        Assert.Equal(0.1f, crate.linearDamping);

        player.transform.position = new Vector3(0f, -1f, 0f);
        Host.Run(0.1f);
        // Inside the water the player is expected in the climbing state, and in the walking state
        // again once clear of it.
        Assert.Equal(NewPlayerMovement.State.climbing, player.state);
        Assert.True(Get<bool>(diver, "inWaterZone"));
        player.transform.position = new Vector3(0f, 3f, 0f);
        Host.Run(0.1f);
        Assert.Equal(NewPlayerMovement.State.walking, player.state);
        Assert.False(Get<bool>(diver, "inWaterZone"));
    }

    [Fact]
    public void CurrentsPushTheWaterRisesAndTheFollowerTracksThePlayerInTheRiver()
    {
        Rigidbody raft = null;
        Transform surface = null, follower = null;
        Lake(new Vector3(0f, 20f, 0f), () =>
        {
            var current = Box("Current", new Vector3(50f, 0f, 0f), new Vector3(10f, 4f, 10f), trigger: true).gameObject.AddComponent<WaterCurrent>();
            // Flow length 2 with flowForce 5 as acceleration: after 1 s the raft moves at about 5,
            // not 10, so the direction is expected to be used at unit length.
            current.flowDirection = new Vector3(0f, 0f, 2f);
            current.flowForce = 5f;
            current.forceMode = ForceMode.Acceleration;
            current.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            raft = Body("Raft", new Vector3(50f, 0f, 0f));

            surface = Obj("Surface", new Vector3(0f, -3f, 0f)).transform;
            var riser = surface.gameObject.AddComponent<WaterRiserProxy>();
            Set(riser, "waterTransform", surface);
            Set(riser, "riseOffset", 2f);
            Set(riser, "riseSpeed", 1f);

            var river = Box("River", new Vector3(0f, 20f, 100f), new Vector3(4f, 4f, 30f), trigger: true).gameObject.AddComponent<TriggerZoneFollower>();
            follower = river.followerTransform = Obj("Follower", Vector3.zero).transform;
        });
        Host.Run(1f);
        // The local flow (0, 0, 2) turned 90 degrees about y points along +x.
        Assert.InRange(raft.linearVelocity.x, 4.5f, 5.5f);
        // Starting at -3 and rising at 1 per second, the surface is at -2 after 1 s. By 3 s it
        // stops at -1, the start plus riseOffset 2.
        Assert.InRange(surface.position.y, -2.1f, -1.9f);
        // The follower does not move while the player is outside the river.
        Assert.True(follower.position == Vector3.zero);

        player.transform.position = new Vector3(1f, 20f, 110f);
        Host.Run(0.1f);
        // The river spans z from 85 to 115. A player at x = 1, z = 110 puts the follower on the
        // river's center line, x = 0, at z = 110.
        Assert.True(Vector3.Distance(follower.position, new Vector3(0f, 20f, 110f)) < 0.01f);
        player.transform.position = new Vector3(1f, 20f, 140f);
        Host.Run(0.1f);
        // At z = 140 the player is past the river's end, and the follower is held at the end, z =
        // 115.
        Assert.True(Vector3.Distance(follower.position, new Vector3(0f, 20f, 115f)) < 0.01f);
        Host.Run(2f);
        Assert.Equal(-1f, surface.position.y, 3);
    }

    [Fact]
    public void UnderwaterTheAirRunsOutTheLookDarkensThePlayerIsHeardAndDies()
    {
        // At y = -2 the camera starts underwater.
        Lake(new Vector3(0f, -2f, 0f));
        Vignette vignette = null;
        diver.postProcessVolume.profile.TryGet(out vignette);
        Host.Run(0.5f);
        Assert.Equal(new[] { "submerge" }, diver.sfxSource.played.Select(c => c.name));
        // Half a second under: the submerge sound, a 350 Hz low pass and the full loop volume.
        Assert.Equal(350f, diver.GetComponent<AudioLowPassFilter>().cutoffFrequency);
        Assert.Equal(1f, diver.underwaterLoopSource.volume);

        // At 5 s under, drowning has begun, the vignette has darkened, exhaustion is rising, and a
        // loud noise event (over 8) has been raised at the player.
        Host.Run(4.5f);
        Assert.True(diver.drowningSource.isPlaying);
        Assert.InRange(vignette.intensity.value, 0.35f, 0.4f);
        Assert.InRange(diver.humanNoiseManager.currentExhaustion, 11f, 12.5f);
        Assert.Contains(NoiseManager.Singleton.noiseEvents, n => n.intensity > 8f && Vector3.Distance(n.location, player.transform.position) < 0.5f);

        // At about 10 s under, the player dies and the menu shows.
        Host.Run(5.1f);
        Assert.True(game.menuScreen.activeSelf);
        Assert.Equal("You died.", game.menuText.text);
        Assert.True(player.Paused);
    }

    [Fact]
    public void SurfacingPlaysTheEmergeSoundAndRecoversAirAndBreath()
    {
        Lake(new Vector3(0f, -2f, 0f));
        Host.Run(5f);
        // At y = -0.1 the camera is above the surface, which counts as surfacing after 5 s under.
        player.transform.position = new Vector3(0f, -0.1f, 0f);
        Host.Run(0.1f);
        Assert.Equal("emerge", diver.sfxSource.played.Last().name);
        Assert.False(diver.drowningSource.isPlaying);
        Host.Run(8f);
        diver.postProcessVolume.profile.TryGet(out Vignette vignette);
        Assert.Equal(0f, vignette.intensity.value);
        Assert.Equal(0f, diver.humanNoiseManager.currentExhaustion);
        Assert.NotEmpty(NoiseManager.Singleton.noiseEvents);
        // The last noise event is over 3 s old, so surfacing stops the loud breathing.
        Assert.True(Time.time - NoiseManager.Singleton.GetLastNoiseEvent().timestamp > 3f);
        Assert.False(game.menuScreen.activeSelf);
    }

    [Fact]
    public void DeathShowsTheMenuAndRestartResetsTheLevelThePlayerAndTheWater()
    {
        ScreenEffectManager effects = null;
        Transform start = null;
        Lake(new Vector3(0f, -0.3f, 0f), () =>
        {
            Box("Floor", new Vector3(30f, -0.5f, 0f), new Vector3(10f, 1f, 10f));
            effects = Cam(player).gameObject.AddComponent<ScreenEffectManager>();
            var quake = Obj("Quake", Vector3.zero).AddComponent<CameraShakeSource>();
            quake.useDistance = false;
            // The shake runs from load, giving the restart something to clear.
            quake.playOnAwake = true;
            var elevator = Obj("Elevator", Vector3.zero).AddComponent<ElevatorSceneManager>();
            elevator.currentLevelScene = "Level1";
            start = elevator.levelStartPoint = Obj("Start", new Vector3(30f, 1.1f, 0f)).transform;
            start.rotation = Quaternion.Euler(0f, 90f, 0f);
            // The spikes at z = 4 are ahead of the player, who starts in the water at y = -0.3.
            Box("Spikes", new Vector3(0f, 0f, 4f), new Vector3(4f, 4f, 1f), trigger: true).gameObject.AddComponent<PlayerDeath>();
        });
        Cursor.lockState = CursorLockMode.Locked;
        // Holding forward walks the player into the spikes.
        Action("Move").SetValue(new Vector2(0f, 1f));
        Host.Run(1.5f);
        Assert.True(game.menuScreen.activeSelf);
        Assert.Equal("You died.", game.menuText.text);
        Assert.Equal("death", game.audioSource.played.Single().name);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(player.Paused);
        // The player died in the water, so the water flag is still set when restart runs.
        Assert.True(Get<bool>(diver, "inWaterZone"));
        Assert.NotEmpty(Get<System.Collections.IDictionary>(effects, "shakeSources"));

        Action("Move").SetValue(Vector2.zero);
        // Movement input is cleared first, so the player does not walk off the start point after
        // restart.
        game.Restart();
        Assert.False(game.menuScreen.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Empty(Get<System.Collections.IDictionary>(effects, "shakeSources"));
        // The level scene is unloaded and then loaded again as additive, in that order.
        Assert.Equal(new[] { "unload Level1", "load additive Level1" }, UnityEngine.SceneManagement.SceneManager.log);
        Assert.True(player.transform.position == start.position);
        Assert.Equal(0f, Quaternion.Angle(start.rotation, player.transform.rotation), 2);
        Assert.False(player.Paused);
        Assert.Equal(NewPlayerMovement.State.walking, player.state);
        Assert.True(player.GetComponent<Rigidbody>().linearVelocity == Vector3.zero);
        // Restart clears the water flag even though the player was in the water at death.
        Assert.False(Get<bool>(diver, "inWaterZone"));
        Host.Run(1f);
        // The floor box at x = 30 has its top at y = 0, so the player, placed at 1.1, lands and
        // stays within 0.1 of the start.
        Assert.True(player.grounded);
        Assert.True(Vector3.Distance(player.transform.position, start.position) < 0.1f);
    }
}
