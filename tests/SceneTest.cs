using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine with the game's input actions loaded, and builds its scene
/// from the game's components as a scene file would join them.
/// </summary>
public abstract class SceneTest
{
    protected const int PlayerLayer = 3, Grabbable = 10;

    protected SceneTest() => Begin();

    protected static void Begin()
    {
        Host.Reset();
        InputSystem.actions = InputActionAsset.FromJson(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.inputactions")));
    }

    protected static InputAction Action(string name) => InputSystem.actions.FindAction(name);

    protected static GameObject Obj(string name, Vector3 position, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    protected static BoxCollider Box(string name, Vector3 position, Vector3 size, int layer = 0, bool trigger = false)
    {
        GameObject go = Obj(name, position);
        go.layer = layer;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    protected static Rigidbody Body(string name, Vector3 position, int layer = 0, bool gravity = false)
    {
        Rigidbody rb = Box(name, position, Vector3.one * 0.2f, layer).gameObject.AddComponent<Rigidbody>();
        rb.useGravity = gravity;
        return rb;
    }

    /// <summary>The NoiseManager with the AmbientSoundManager that plays its warning.</summary>
    protected static NoiseManager Noise(float startDelay = 0f)
    {
        GameObject go = Obj("NoiseManager", Vector3.zero);
        var noise = go.AddComponent<NoiseManager>();
        noise.startDelay = startDelay;
        noise.highThreatWarningClips = new[] { Clip("warning") };
        go.AddComponent<AmbientSoundManager>().audioSource = go.AddComponent<AudioSource>();
        return noise;
    }

    protected static AudioClip Clip(string name, float length = 1f) => AudioClip.Create(name, length);

    /// <summary>Sets a field as the inspector would, private [SerializeField] ones included.</summary>
    protected static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    protected static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// The player rig: a body on the player layer with NewPlayerMovement, an orientation, and a
    /// camera container holding the camera with the screen effects volume.
    /// </summary>
    protected static NewPlayerMovement Player(Vector3 position)
    {
        GameObject root = Obj("Player", position);
        root.tag = "Player";
        root.layer = PlayerLayer;
        var move = root.AddComponent<NewPlayerMovement>();
        move.groundMask = ~(1 << PlayerLayer);
        // Long enough to reach the floor from the height the hover spring settles at.
        move.groundCheckDistance = 0.3f;
        move.orientation = Obj("Orientation", position, root.transform).transform;
        move.cameraContainer = Obj("CameraContainer", position + Vector3.up * 0.6f, root.transform);
        GameObject cam = Obj("Camera", position + Vector3.up * 0.6f, move.cameraContainer.transform);
        cam.AddComponent<Camera>();
        VolumeProfile profile = cam.AddComponent<Volume>().profile;
        profile.Add<ChromaticAberration>();
        profile.Add<MotionBlur>();
        profile.Add<Vignette>();
        profile.Add<ColorAdjustments>();
        return move;
    }

    protected static Camera Cam(NewPlayerMovement player) => player.GetComponentInChildren<Camera>();
}
