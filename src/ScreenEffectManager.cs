/*
 * Combines per-source intensities into three camera effects: chromatic aberration and motion blur
 * from the attached Volume's profile, plus a positional camera shake. Sources call the Register
 * methods with their current intensity; a positive value stores or replaces that source's entry,
 * and zero or less removes it. Each LateUpdate sums the stored values per effect, clamps the sum
 * to 0–1 and applies it, so several sources add up but never exceed full strength. The single
 * instance is kept as Singleton and treats its own object as the player camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Volume))]
public class ScreenEffectManager : MonoBehaviour
{
    public static ScreenEffectManager Singleton { get; private set; }

    [HideInInspector] public GameObject playerCam;

    private Volume screenEffectsVolume;
    private ChromaticAberration chromaticAberration;
    private MotionBlur motionBlur;
    
    // We capture the camera's default position in local space
    private Vector3 originalCamPos; 

    private Dictionary<ChromaticAberrationSource, float> chromaSources = new Dictionary<ChromaticAberrationSource, float>();
    private Dictionary<CameraShakeSource, float> shakeSources = new Dictionary<CameraShakeSource, float>();
    private Dictionary<MotionBlurSource, float> blurSources = new Dictionary<MotionBlurSource, float>();

    /// <summary>
    /// Drops every registered contribution at once; any source that keeps calling Register adds
    /// itself back on its next update.
    /// </summary>
    public void ResetManager()
    {
        chromaSources.Clear();
        shakeSources.Clear();
        blurSources.Clear();
    }

    private void Awake()
    {
        // --- SINGLETON BOUNCER ---
        // If a Manager already exists, and it isn't THIS exact object, destroy this new one.
        if (Singleton != null && Singleton != this)
        {
            Destroy(gameObject);
            return; // Stop execution so we don't overwrite variables
        }
        
        Singleton = this;

        // --- INITIALIZATION ---
        playerCam = gameObject;
        // The local position at startup is the rest point that shake offsets are added to and that
        // the camera returns to when no shake is active.
        originalCamPos = playerCam.transform.localPosition;
        screenEffectsVolume = GetComponent<Volume>();
        
        if (screenEffectsVolume.profile.TryGet(out ChromaticAberration chroma))
            chromaticAberration = chroma;
        else
            Debug.LogError("ChromaticAberration not found in Volume Profile.");

        if (screenEffectsVolume.profile.TryGet(out MotionBlur blur))
            motionBlur = blur;
        else
            Debug.LogError("MotionBlur not found in Volume Profile.");
    }

    void LateUpdate()
    {
        ApplyChromaticAberration();
        ApplyCameraShake();
        ApplyMotionBlur();
    }

    public void RegisterChromaticAberrationSource(ChromaticAberrationSource source, float intensity)
    {
        // Entries are keyed by source, so repeated calls from one source replace its value rather
        // than stacking.
        if (intensity > 0) chromaSources[source] = intensity;
        else chromaSources.Remove(source);
    }

    public void RegisterCameraShakeSource(CameraShakeSource source, float intensity)
    {
        if (intensity > 0) shakeSources[source] = intensity;
        else shakeSources.Remove(source);
    }

    public void RegisterMotionBlurSource(MotionBlurSource source, float intensity)
    {
        if (intensity > 0) blurSources[source] = intensity;
        else blurSources.Remove(source);
    }

    private void ApplyChromaticAberration()
    {
        // Skips when the profile lacked this override, which Awake logged as an error.
        if (chromaticAberration == null) return;
        float finalIntensity = 0f;
        foreach (var kvp in chromaSources) finalIntensity += kvp.Value;
        chromaticAberration.intensity.value = Mathf.Clamp01(finalIntensity);
    }

    private void ApplyCameraShake()
    {
        float totalShakeIntensity = 0f;
        foreach (var kvp in shakeSources) totalShakeIntensity += kvp.Value;
        
        totalShakeIntensity = Mathf.Clamp01(totalShakeIntensity);

        if (totalShakeIntensity > 0f)
        {
            // Using local position ensures this shake is applied
            // safely on top of whatever global position the player is currently in.
            float shakeX = Random.Range(-0.5f, 0.5f) * totalShakeIntensity; 
            float shakeY = Random.Range(-0.5f, 0.5f) * totalShakeIntensity; 
            float shakeZ = Random.Range(-0.5f, 0.5f) * totalShakeIntensity;

            playerCam.transform.localPosition = originalCamPos + new Vector3(shakeX, shakeY, shakeZ);
        }
        else
        {
            playerCam.transform.localPosition = originalCamPos;
        }
    }

    private void ApplyMotionBlur()
    {
        if (motionBlur == null) return;
        float finalIntensity = 0f;
        foreach (var kvp in blurSources) finalIntensity += kvp.Value;
        motionBlur.intensity.value = Mathf.Clamp01(finalIntensity);
    }
}
