/*
 * Scenery tests that build a small level through Host.Load, run it frame by frame with Host.Frame
 * and Host.Run, and assert on what the components leave behind. Level creates the floor, the
 * player and a ScreenEffectManager on the player's camera, then calls each test's own setup. Blur
 * and Shakes let the tests read the camera volume's summed motion blur and the manager's private
 * shake table. Sources built by Effect or Sound are put together inside the Load callback; their
 * results are read after the frames run, often from the played list on each AudioSource.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class SceneryTests : SceneTest
{
    /// <summary>
    /// Filled in by Level inside the Load callback, so it is only usable after Level returns.
    /// </summary>
    NewPlayerMovement player;
    ScreenEffectManager effects;

    /// <summary>The player on a floor at the origin with the screen effects on its camera.</summary>
    void Level(System.Action more)
    {
        // The callback runs while the scene loads, so every object and reference a test needs
        // exists before the first frame.
        Host.Load(() =>
        {
            Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(50f, 1f, 50f));
            player = Player(new Vector3(0f, 1.1f, 0f));
            effects = Cam(player).gameObject.AddComponent<ScreenEffectManager>();
            // Runs last, after the floor, player and effect manager exist, so test setup can point
            // its components at them.
            more();
        });
    }

    /// <summary>
    /// Motion blur intensity read straight from the camera's volume profile, which is where the
    /// effect sources' summed result is expected to land.
    /// </summary>
    float Blur { get { Cam(player).GetComponent<Volume>().profile.TryGet(out MotionBlur b); return b.intensity.value; } }
    /// <summary>
    /// Read through the private field so tests can see which shake sources are still registered
    /// with the manager.
    /// </summary>
    IDictionary Shakes => Get<IDictionary>(effects, "shakeSources");

    /// <summary>
    /// Creates a bare object named after the source type. With useDistance left false, the
    /// magnitude is expected to apply no matter how far the camera is.
    /// </summary>
    static T Effect<T>(Vector3 position, float magnitude, bool useDistance = false) where T : ScreenEffectSource
    {
        var source = Obj(typeof(T).Name, position).AddComponent<T>();
        source.magnitude = magnitude;
        source.useDistance = useDistance;
        return source;
    }

    static AudioSource Sound(GameObject go, string clip, float length = 1f)
    {
        var source = go.AddComponent<AudioSource>();
        source.clip = Clip(clip, length);
        return source;
    }

    /// <summary>
    /// Steps in 1/60 s frames until the clock reaches time. The 1e-4 slack keeps float drift from
    /// adding a frame: sixty steps may sum to 0.99999 rather than 1.
    /// </summary>
    static void Until(float time) { while (Time.time < time - 1e-4f) Host.Frame(1f / 60f); }

    [Fact]
    public void EffectSourcesAddUpByDistanceMagnitudeAndRampsUntilStopped()
    {
        ChromaticAberrationSource chroma = null;
        MotionBlurSource blurA = null, blurB = null;
        CameraShakeSource shake = null;
        Level(() =>
        {
            chroma = Effect<ChromaticAberrationSource>(new Vector3(0f, 1.7f, 5.5f), 1f, useDistance: true);
            blurA = Effect<MotionBlurSource>(Vector3.zero, 0.7f);
            blurB = Effect<MotionBlurSource>(Vector3.zero, 0.4f);
            blurB.rampDown = true;
            shake = Effect<CameraShakeSource>(Vector3.zero, 1f);
            shake.rampUp = true;
        });
        Transform cam = effects.transform;
        // All four start together, so at 0.5 s the ramp-up shake is partway in while the others
        // are at full strength.
        foreach (ScreenEffectSource s in new ScreenEffectSource[] { chroma, blurA, blurB, shake }) s.Play();
        Host.Run(0.5f);
        cam.GetComponent<Volume>().profile.TryGet(out ChromaticAberration aberration);
        // Half strength halfway between minDistance and maxDistance; the shake moves the camera a little.
        Assert.InRange(aberration.intensity.value, 0.45f, 0.55f);
        // The two blur sources add up to 0.7 + 0.4 = 1.1, but the expected value is 1, so the
        // total is expected to be capped at full intensity.
        Assert.Equal(1f, Blur);
        float offset = cam.localPosition.magnitude;
        // The upper bound works out to 0.45.
        Assert.InRange(offset, 0.001f, 0.5f * 0.5f * 1.8f);

        blurA.Stop();
        blurB.Stop();
        chroma.Stop();
        shake.Stop();
        Host.Frame(1f / 60f);
        // Stopping takes effect within one frame for sources without rampDown.
        Assert.Equal(0f, aberration.intensity.value);
        // Only blurB, which has rampDown, still adds blur, and one frame into its fall it sits
        // just below its 0.4 magnitude.
        Assert.InRange(Blur, 0.01f, 0.4f);
        Assert.True(cam.localPosition == Vector3.zero);
        // Halfway through rampDownTime the ease-out curve stands at half.
        Host.Run(29f / 60f);
        // Half of blurB's 0.4 magnitude is 0.2.
        Assert.InRange(Blur, 0.18f, 0.22f);
        Host.Run(0.6f);
        // By about 1.1 s after Stop the ramp has ended and nothing adds blur.
        Assert.Equal(0f, Blur);
    }

    [Fact]
    public void CinematicsLightUpSpeakAndMoveTheElevators()
    {
        IntroCinematic intro = null;
        AutoDoorCinematic door = null;
        AudioClip[] lines = { Clip("line1"), Clip("line2") };
        Level(() =>
        {
            GameObject go = Obj("Intro", Vector3.zero);
            intro = go.AddComponent<IntroCinematic>();
            intro.lightSource = Obj("Light", Vector3.zero);
            intro.lightSource.SetActive(false);
            intro.lightAudioSource = Sound(go, "hum");
            intro.cameraShakeSource = Effect<CameraShakeSource>(Vector3.zero, 0.5f);
            intro.motionBlurSource = Effect<MotionBlurSource>(Vector3.zero, 0.5f);
            intro.voiceClips = lines;
            intro.voiceSource = go.AddComponent<AudioSource>();
            intro.goodLuckSource = Sound(go, "good luck");
            intro.elevatorSource = Sound(go, "elevator");
            intro.elevator = Obj("Elevator", Vector3.zero);
            intro.targetPosition = new Vector3(0f, -10f, 0f);
            intro.moveDuration = 2f;

            BoxCollider trigger = Box("Door", new Vector3(0f, 1f, 10f), Vector3.one * 2f, trigger: true);
            door = trigger.gameObject.AddComponent<AutoDoorCinematic>();
            door.voiceClips = lines;
            door.voiceSource = trigger.gameObject.AddComponent<AudioSource>();
            door.elevatorSource = Sound(trigger.gameObject, "lift");
            door.elevator = Obj("Lift", Vector3.zero);
            door.targetPosition = new Vector3(0f, 5f, 0f);
            door.moveDuration = 1f;
        });
        // Up to 4.9 s the intro light is still off, which shows the intro waits on the clock.
        Until(4.9f);
        Assert.False(intro.lightSource.activeSelf);
        // Puts the player inside the door trigger at z = 10 so the door cinematic starts alongside
        // the intro.
        player.transform.position = new Vector3(0f, 1.1f, 10f);
        Until(5.1f);
        Assert.True(intro.lightSource.activeSelf);
        Assert.Single(intro.lightAudioSource.played);
        Until(8.1f);
        // By 8.1 s the door has played both lines but the intro only its first, so the two run on
        // separate timelines from the same clips.
        Assert.Equal(new[] { lines[0] }, intro.voiceSource.played);
        Assert.Equal(lines, door.voiceSource.played);
        Until(10.1f);
        Assert.Equal(lines, intro.voiceSource.played);
        Assert.True(door.elevatorSource.isPlaying);
        // At 10.1 s the door's elevator sound plays while the lift has not moved yet.
        Assert.True(door.elevator.transform.position == Vector3.zero);
        Until(12.1f);
        Assert.Single(intro.elevatorSource.played);
        Assert.Empty(intro.goodLuckSource.played);
        // By 13.9 s the good-luck line has played, the intro blur is off, and the door's lift has
        // reached its target with its sound stopped.
        Until(13.9f);
        Assert.Single(intro.goodLuckSource.played);
        Assert.Equal(0f, Blur);
        Assert.False(door.elevatorSource.isPlaying);
        Assert.True(door.elevator.transform.position == door.targetPosition);
        Until(16f);
        // By 16 s the intro's 0.5 blur source is on and its elevator is still at the start.
        Assert.Equal(0.5f, Blur);
        Assert.True(intro.elevator.transform.position == Vector3.zero);
        Until(17.8f);
        // A y near -5 is half of the -10 target, so with moveDuration 2 the intro elevator is
        // partway through its move.
        Assert.InRange(intro.elevator.transform.position.y, -6f, -4f);
        Until(19f);
        Assert.True(intro.elevator.transform.position == intro.targetPosition);
    }

    [Fact]
    public void JumpscaresPlayOnceWhenThePlayerEnters()
    {
        MimicJumpscare mimic = null;
        FallingPropJumpscare fall = null;
        Level(() =>
        {
            // The trigger sits at x = 10 and the falling-prop trigger at x = -10, so the player
            // can visit each one alone.
            GameObject a = Box("Mimic", new Vector3(10f, 1f, 0f), Vector3.one * 2f, trigger: true).gameObject;
            mimic = a.AddComponent<MimicJumpscare>();
            mimic.movingGO = Obj("Mover", new Vector3(10f, 1f, 5f));
            mimic.mimicModel = Obj("Model", Vector3.zero, mimic.movingGO.transform);
            mimic.mimicModel.SetActive(false);
            mimic.targetPosition = Obj("Target", new Vector3(10f, 1f, 1f));
            mimic.moveDuration = 1f;
            mimic.screamAudioSource = Sound(a, "scream");
            mimic.objectAudioSource = Sound(a, "scrape");

            GameObject b = Box("Falling", new Vector3(-10f, 1f, 0f), Vector3.one * 2f, trigger: true).gameObject;
            fall = b.AddComponent<FallingPropJumpscare>();
            fall.propRB = Body("Chandelier", new Vector3(-10f, 4f, 0f), gravity: true);
            fall.propRB.isKinematic = true;
            fall.impactShakeSource = Effect<CameraShakeSource>(Vector3.zero, 1f);
            fall.loopShakeSource = Effect<CameraShakeSource>(Vector3.zero, 0.2f);
            fall.loopBlurSource = Effect<MotionBlurSource>(Vector3.zero, 0.3f);
            fall.scareAudioSource = Sound(b, "sting");
            fall.objectAudioSource = Sound(b, "crash");
        });
        player.transform.position = new Vector3(10f, 1.1f, 0f);
        // Two frames pass before the scream is checked, giving the trigger entry time to register.
        Host.Frame(1f / 60f);
        Host.Frame(1f / 60f);
        Assert.Single(mimic.screamAudioSource.played);
        // The scrape is not heard yet, while the scream already is.
        Assert.Empty(mimic.objectAudioSource.played);
        Host.Run(0.6f);
        Assert.True(mimic.mimicModel.activeSelf);
        // The mover starts at z = 5 and heads for the target at z = 1 over 1 s, so after 0.6 s it
        // should be between 2 and 4 with the model showing.
        Assert.InRange(mimic.movingGO.transform.position.z, 2f, 4f);
        Host.Run(0.6f);
        Assert.False(mimic.mimicModel.activeSelf);
        // Once the move is done, the model is hidden and the mover stays on the target.
        Assert.True(mimic.movingGO.transform.position == new Vector3(10f, 1f, 1f));

        player.transform.position = new Vector3(-10f, 1.1f, 0f);
        Host.Run(0.2f);
        Assert.Single(fall.scareAudioSource.played);
        Assert.Single(fall.objectAudioSource.played);
        // Entering the trigger turns off kinematic, so gravity drops the prop from y = 4.
        Assert.False(fall.propRB.isKinematic);
        Host.Run(0.5f);
        Assert.True(fall.propRB.transform.position.y < 3.5f);
        // Only the loop shake is still registered, so the impact shake has already ended while the
        // loop keeps going.
        Assert.Equal(new[] { fall.loopShakeSource }, Shakes.Keys.Cast<object>());
        Assert.Equal(0.3f, Blur);

        // Visits both triggers again and the empty space between them; the scare sounds still
        // count one play each, so each jumpscare fires only once.
        foreach (float x in new[] { 10f, 0f, 10f, -10f })
        {
            player.transform.position = new Vector3(x, 1.1f, 0f);
            Host.Run(0.2f);
        }
        Assert.Single(mimic.screamAudioSource.played);
        Assert.Single(fall.scareAudioSource.played);
    }

    [Fact]
    public void AmbientLightsDripsAndDoorsSoundWhereTheyShould()
    {
        NeonLightFlicker neon = null;
        OptimizedDripAudio drip = null;
        SimpleDoorCreak creak = null;
        GameObject floor = null;
        Level(() =>
        {
            GameObject lamp = Obj("Lamp", new Vector3(20f, 2f, 0f));
            lamp.AddComponent<Light>().intensity = 10f;
            // The sphere trigger, radius 3 around (20, 2, 0), is the area in which the player is
            // expected to hear and see the flicker.
            lamp.AddComponent<SphereCollider>().isTrigger = true;
            lamp.GetComponent<SphereCollider>().radius = 3f;
            neon = lamp.AddComponent<NeonLightFlicker>();
            neon.audioSource = Sound(lamp, "buzz");
            neon.audioSource.loop = true;
            neon.flickerClips = new[] { Clip("flick") };
            neon.model = Obj("Tube", lamp.transform.position, lamp.transform).AddComponent<Renderer>();
            neon.minFlickerInterval = 0.2f;
            neon.maxFlickerInterval = 0.3f;
            neon.minFlickerDuration = neon.maxFlickerDuration = 0.1f;

            GameObject drops = Obj("Drips", new Vector3(-20f, 3f, 0f));
            drops.AddComponent<ParticleSystem>();
            drip = drops.AddComponent<OptimizedDripAudio>();
            drip.floorDripClip = Clip("tap");
            drip.waterDripClip = Clip("plop");
            drip.poolSize = 2;
            floor = Object.FindFirstObjectByType<BoxCollider>().gameObject;

            GameObject hinge = Obj("Door", new Vector3(0f, 1f, -20f));
            hinge.AddComponent<Rigidbody>().useGravity = false;
            creak = hinge.AddComponent<SimpleDoorCreak>();
            Set(creak, "audioSource", Sound(hinge, "creak"));
            Set(creak, "creakSteamAudioSource", hinge.AddComponent<SteamAudio.SteamAudioSource>());
        });
        Light light = neon.GetComponent<Light>();
        Host.Run(0.5f);
        // At the origin the player is outside the lamp's radius, so its buzz stays disabled and
        // silent.
        Assert.False(neon.audioSource.enabled);
        Assert.Empty(neon.audioSource.played);

        player.transform.position = new Vector3(20f, 1.1f, 0f);
        float dimmest = 10f;
        bool hidden = false;
        // Records the lowest intensity and whether the tube renderer was ever hidden over one
        // second of frames, because the flicker times are random within 0.2–0.3 s.
        for (int i = 0; i < 60; i++)
        {
            Host.Frame(1f / 60f);
            dimmest = Mathf.Min(dimmest, light.intensity);
            hidden |= !neon.model.enabled;
        }
        Assert.True(neon.audioSource.isPlaying);
        Assert.Contains(neon.audioSource.played, c => c.name == "flick");
        // A dip takes the light from 10 down to 1.
        Assert.Equal(1f, dimmest, 3);
        Assert.True(hidden);
        player.transform.position = Vector3.up;
        Host.Run(0.5f);
        // Counted after leaving, so the check below can show that no flicker clip plays once the
        // player is out of range.
        int played = neon.audioSource.played.Count;
        Host.Run(1f);
        Assert.False(neon.audioSource.isPlaying || neon.audioSource.enabled);
        Assert.Equal(played, neon.audioSource.played.Count);
        Assert.Equal(10f, light.intensity);

        // Leaving during a dip brings the light and the tube back.
        player.transform.position = new Vector3(20f, 1.1f, 0f);
        // Waits up to 120 frames for a dip to start, so the exit below happens in the middle of
        // one.
        for (int i = 0; i < 120 && light.intensity == 10f; i++) Host.Frame(1f / 60f);
        Assert.Equal(1f, light.intensity, 3);
        player.transform.position = Vector3.up;
        Host.Run(0.5f);
        Assert.Equal(10f, light.intensity);
        Assert.True(neon.model.enabled);

        ParticleSystem particles = drip.GetComponent<ParticleSystem>();
        Assert.Equal(ParticleSystemSimulationSpace.World, particles.main.simulationSpace);
        // Two floor hits at x = 1 and x = 2 fill both slots of the pool of two. The water entry at
        // x = 3 then reuses slot 0, so slot 0 last played "plop" at 3 and slot 1 "tap" at 2.
        particles.Collide(floor, new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f));
        particles.Enter(new Vector3(3f, 0f, 0f));
        AudioSource[] pool = Get<AudioSource[]>(drip, "audioPool");
        Assert.Equal(new[] { "plop", "tap" }, pool.Select(s => s.played.Last().name));
        Assert.Equal(new[] { 3f, 2f }, pool.Select(s => s.transform.position.x));
        // Each drip's pitch is expected to vary within ±15 %.
        Assert.All(pool, s => Assert.InRange(s.pitch, 0.85f, 1.15f));

        var door = creak.GetComponent<Rigidbody>();
        var steam = Get<SteamAudio.SteamAudioSource>(creak, "creakSteamAudioSource");
        // Reset to 0 first, so any mix level seen later comes from the creak component.
        steam.directMixLevel = 0f;
        // With zero damping the door keeps the set angular velocity for the whole run.
        door.angularDamping = 0f;
        door.angularVelocity = new Vector3(0f, 0.8f, 0f);
        Host.Run(1f);
        // A slow swing of 0.8 rad/s gives a strong direct mix and a pitch just under 0.9.
        Assert.InRange(steam.directMixLevel, 0.8f, 0.85f);
        Assert.InRange(creak.GetComponent<AudioSource>().pitch, 0.87f, 0.9f);
        door.angularVelocity = new Vector3(0f, 5f, 0f);
        Host.Run(1f);
        // A fast swing of 5 rad/s gives a much lower mix than the slow one.
        Assert.InRange(steam.directMixLevel, 0.16f, 0.18f);
        door.angularVelocity = Vector3.zero;
        Host.Run(1f);
        // When the door stops the mix falls to near zero, while the AudioSource itself keeps
        // playing.
        Assert.InRange(steam.directMixLevel, 0f, 0.01f);
        Assert.True(creak.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void FpsCounterShowsTheSmoothedFrameRate()
    {
        TMP_Text text = null;
        Host.Load(() => text = Obj("FPS", Vector3.zero).AddComponent<FPSDisplay>().GetComponent<TMP_Text>());
        // Twenty seconds of 1/50 s frames is 50 frames per second, enough for the smoothed count
        // to settle at 50 or 51.
        Host.Run(20f, 1f / 50f);
        Assert.InRange(int.Parse(text.text), 50, 51);
    }
}
