/*
 * Tracks noises as timed, located events and keeps a threat level that each noise raises and that
 * falls back toward zero over time. RegisterNoise records an event, tells listeners through
 * OnNoiseRegistered and raises threat by half the intensity, capped at maxThreatLevel. Each frame,
 * Update lowers threat, may play one warning clip, and drops events older than noiseDecayTime.
 * Other code reaches the single instance through Singleton to query recent noises.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoiseManager : MonoBehaviour
{
	public static NoiseManager Singleton { get; private set; }

	public float startDelay = 1f;
	public float maxThreatLevel = 100f;
	public float decayRate = 0.1f;
	public float currentThreatLevel = 0f;

	public float noiseDecayTime = 10f;

	public AudioClip[] highThreatWarningClips;

	public List<NoiseEvent> noiseEvents = new List<NoiseEvent>();

	private float startTime = 0f;

	public struct NoiseEvent
	{
		public Vector3 location;
		public float intensity;
		public float timestamp;
	}

	public static event System.Action<NoiseEvent> OnNoiseRegistered;

	/// <summary>
	/// Lets the warning play once per rise, so it does not repeat every frame while threat stays
	/// high.
	/// </summary>
	private bool hasPlayedWarningThisCycle = false;

	private void Awake()
	{
		if (Singleton != null && Singleton != this)
		{
			// Destroys only this component on a second instance, leaving the first as Singleton.
			Destroy(this);
		}
		else
		{
			Singleton = this;
		}
		// Measured from Awake, so startDelay counts from this object's creation, not from scene
		// load.
		startTime = Time.time;
	}

	private void Update()
	{
		//decay threat level over time
		currentThreatLevel -= decayRate * Time.deltaTime;
		// Linear decay: with decayRate 0.1, threat drops 1 point every 10 seconds, and never below
		// zero.
		currentThreatLevel = Mathf.Max(0, currentThreatLevel);
		PlayHighThreatWarning();

		//delete old noise event
		noiseEvents.RemoveAll(noise => Time.time - noise.timestamp > noiseDecayTime);
	}

	private void PlayHighThreatWarning()
	{
		// The 80 and 30 thresholds are absolute, not fractions of maxThreatLevel; the gap between
		// them means threat must fall below 30 before another warning can play.
		if (currentThreatLevel >= 80f && !hasPlayedWarningThisCycle)
		{
			AmbientSoundManager.Singleton.PlayAmbientSound(highThreatWarningClips[UnityEngine.Random.Range(0, highThreatWarningClips.Length)]);
			hasPlayedWarningThisCycle = true;
		}

		if (currentThreatLevel < 30f && hasPlayedWarningThisCycle)
		{
			hasPlayedWarningThisCycle = false;
		}
	}

	public void RegisterNoise(Vector3 location, float intensity)
	{
		// Calls in the first startDelay seconds are dropped entirely: no event, no listener call
		// and no threat change.
		if (Time.time - startTime < startDelay) return; //don't register noises in the beginning
		NoiseEvent noise = new NoiseEvent{ location = location, intensity = intensity, timestamp = Time.time };
		noiseEvents.Add(noise);
		Debug.Log("Noise : " + intensity + " at " + location);
		OnNoiseRegistered?.Invoke(noise);
		// Example: intensity 40 adds 20 threat; with threat at 90 and maxThreatLevel 100, the
		// result is capped at 100.
		currentThreatLevel += intensity * 0.5f;
		currentThreatLevel = Mathf.Min(currentThreatLevel, maxThreatLevel);
	}

	public NoiseEvent GetLastNoiseEvent()
    {
		if (noiseEvents.Count > 0)
		{
			return noiseEvents[noiseEvents.Count - 1];
		}
		// With no events, returns a default struct: zero location, zero intensity and timestamp 0,
		// which callers cannot tell from a real noise at the origin.
		return new NoiseEvent();
    }

	public List<NoiseEvent> GetNoisesInRadius(Vector3 position, float radius)
	{
		List<NoiseEvent> noisesInRadius = new List<NoiseEvent>();
		foreach (var noise in noiseEvents)
		{
			// The boundary is inclusive, so a noise exactly radius away is returned.
			if (Vector3.Distance(noise.location, position) <= radius)
			{
				noisesInRadius.Add(noise);
			}
		}
		return noisesInRadius;
	}
}
