/*
 * Checks the game's noise handling. Props break on hard hits from the grabbable layer,
 * CollisionSound plays a clip and registers a noise on impact, and NoiseManager tracks threat,
 * expires events, broadcasts new ones and warns at high threat. Each test creates the noise
 * manager with Noise, adds the objects that make noise, runs the scene, and reads
 * NoiseManager.Singleton's events and the clips each AudioSource played.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NoiseTests : SceneTest
{
    /// <summary>
    /// Body turns gravity off, so a thrown body keeps its velocity in a straight line until it hits
    /// something.
    /// </summary>
    static Rigidbody Thrown(Vector3 position, Vector3 velocity, int layer)
    {
        Rigidbody rb = Body("Thrown", position, layer);
        rb.linearVelocity = velocity;
        return rb;
    }

    static BreakableProp Vase(Vector3 position)
    {
        // The broken version is a prefab that destroys itself after 1 s. The vase holds it in
        // brokenVersion.
        GameObject broken = Host.CreatePrefab("BrokenVase");
        var brokenProp = broken.AddComponent<BrokenProp>();
        brokenProp.breakSound = broken.AddComponent<AudioSource>();
        brokenProp.breakSound.clip = Clip("shatter");
        brokenProp.timeToDestroy = 1f;
        var prop = Box("Vase", position, Vector3.one * 0.5f).gameObject.AddComponent<BreakableProp>();
        prop.brokenVersion = broken;
        return prop;
    }

    [Fact]
    public void HardHitFromLayer10BreaksThePropAndIsHeard()
    {
        BreakableProp vase = null;
        Host.Load(() =>
        {
            Noise();
            vase = Vase(new Vector3(0f, 1f, 2f));
            // Thrown from y 1 at 5 m/s toward the vase 2 m ahead, on layer 10.
            Thrown(Vector3.up, new Vector3(0f, 0f, 5f), Grabbable);
        });
        Host.Run(0.5f);
        // The vase is gone, and the broken copy sits exactly where it stood. It plays shatter once
        // at a pitch of 0.8–1.2, and the recorded noise has intensity 10.
        Assert.True(vase == null);
        var broken = Object.FindFirstObjectByType<BrokenProp>();
        Assert.True(broken.transform.position == new Vector3(0f, 1f, 2f));
        Assert.Equal("shatter", broken.breakSound.played.Single().name);
        Assert.InRange(broken.breakSound.pitch, 0.8f, 1.2f);
        Assert.Equal(10f, NoiseManager.Singleton.GetLastNoiseEvent().intensity);
        // One more second passes timeToDestroy, and the broken copy is gone.
        Host.Run(1f);
        Assert.True(broken == null);
    }

    [Fact]
    public void SoftHitsAndOtherLayersLeaveThePropWhole()
    {
        BreakableProp vase = null;
        Host.Load(() =>
        {
            Noise();
            vase = Vase(new Vector3(0f, 1f, 2f));
            // A 2 m/s hit from layer 10 is too soft, and a 9 m/s hit from layer 0 comes from the
            // wrong layer. Neither breaks the vase or registers any noise.
            Thrown(Vector3.up, new Vector3(0f, 0f, 2f), Grabbable);
            Thrown(new Vector3(0f, 1f, 4f), new Vector3(0f, 0f, -9f), 0);
        });
        Host.Run(1f);
        Assert.True(vase != null);
        Assert.Empty(NoiseManager.Singleton.noiseEvents);
    }

    [Fact]
    public void CollisionsAboveMinVelocityPlayAClipAndMakeANoise()
    {
        CollisionSound crate = null, touched = null;
        AudioClip[] clips = { Clip("thud1"), Clip("thud2") };
        Host.Load(() =>
        {
            Noise();
            Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(10f, 1f, 10f));
            // The crate drops at 3 m/s onto the floor, and the other body touches it at 0.3 m/s.
            // Only the crate plays a clip and registers a noise, of intensity 3–3.1.
            crate = Thrown(new Vector3(0f, 0.2f, 0f), new Vector3(0f, -3f, 0f), 0).gameObject.AddComponent<CollisionSound>();
            touched = Thrown(new Vector3(2f, 0.12f, 0f), new Vector3(0f, -0.3f, 0f), 0).gameObject.AddComponent<CollisionSound>();
            crate.collisionSounds = touched.collisionSounds = clips;
        });
        Host.Run(0.2f);
        Assert.Contains(crate.GetComponent<AudioSource>().played.Single(), clips);
        Assert.Empty(touched.GetComponent<AudioSource>().played);
        NoiseManager.NoiseEvent noise = NoiseManager.Singleton.noiseEvents.Single();
        Assert.InRange(noise.intensity, 3f, 3.1f);
    }

    [Fact]
    public void NoisesRaiseThreatAreBroadcastAndExpireAndHighThreatWarnsOnce()
    {
        NoiseManager noise = null;
        Host.Load(() => noise = Noise(startDelay: 1f));
        // Threat decays by 10 per second, and events are kept for 2 s.
        noise.decayRate = 10f;
        noise.noiseDecayTime = 2f;
        var heard = new List<NoiseManager.NoiseEvent>();
        System.Action<NoiseManager.NoiseEvent> listener = heard.Add;
        // The listener is removed in finally, so later tests do not keep adding to this list.
        NoiseManager.OnNoiseRegistered += listener;
        try
        {
            Host.Run(0.5f);
            noise.RegisterNoise(Vector3.zero, 40f);
            // At 0.5 s the 1 s start delay has not passed, so the noise is dropped.
            Assert.Empty(noise.noiseEvents);

            Host.Run(0.6f);
            noise.RegisterNoise(new Vector3(5f, 0f, 0f), 40f);
            noise.RegisterNoise(new Vector3(20f, 0f, 0f), 100f);
            Assert.Equal(2, heard.Count);
            // Noises of 40 and 100 leave the threat at exactly 70.
            Assert.Equal(70f, noise.currentThreatLevel);
            Assert.Equal(100f, noise.GetLastNoiseEvent().intensity);
            // A radius of 5 from the origin includes the noise at exactly x 5 but not the one at x
            // 20, so the edge counts as inside.
            Assert.Equal(40f, noise.GetNoisesInRadius(Vector3.zero, 5f).Single().intensity);

            Host.Run(1f);
            // One second at decay 10 takes 70 to about 60.
            Assert.InRange(noise.currentThreatLevel, 59.5f, 60.5f);
            AudioSource ambient = AmbientSoundManager.Singleton.audioSource;
            noise.RegisterNoise(Vector3.zero, 60f);
            Host.Run(0.5f);
            noise.RegisterNoise(Vector3.zero, 60f);
            Host.Run(0.5f);
            // Two 60-intensity noises half a second apart produce only one warning clip.
            Assert.Single(ambient.played);

            Host.Run(1.2f);
            // At 4.3 s only the noise from 2.6 s is under 2 s old. Six seconds later none is left,
            // and the threat is below 30.
            Assert.Single(noise.noiseEvents);
            Host.Run(6f);
            Assert.Empty(noise.noiseEvents);
            Assert.True(noise.currentThreatLevel < 30f);
            noise.RegisterNoise(Vector3.zero, 200f);
            Host.Frame(1f / 60f);
            // A 200 noise leaves the threat at 100, not higher. A second warning now plays,
            // because the threat had dropped in between.
            Assert.Equal(100f, noise.currentThreatLevel, 0);
            Assert.Equal(2, ambient.played.Count);
        }
        finally
        {
            NoiseManager.OnNoiseRegistered -= listener;
        }
    }
}
