// The start: does the engine's part. Builds a small level in code from the game's own components,
// joined as a scene joins them, then runs the frame loop with scripted input and prints what happens.
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

InputSystem.actions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.inputactions")));
// Layer 3 holds the player body. The groundMask set below is every layer but this one: 1 << 3 is
// 8, and ~8 clears only that bit.
const int playerLayer = 3;
// These three are assigned inside the Load callback and read later by the frame loop.
NewPlayerMovement player = null;
Transform doorPanel = null;
MonsterSpawnerController spawner = null;

// Position is set after SetParent, so it is the world position the object ends up at, not an
// offset from the parent.
GameObject Make(string name, Vector3 position, Transform parent = null)
{
    var go = new GameObject(name);
    if (parent != null) go.transform.SetParent(parent);
    go.transform.position = position;
    return go;
}

// Writes a field by name through reflection, public or not, for fields a component does not
// expose. A misspelled name makes GetField give null, and the call then throws a
// NullReferenceException.
T Set<T>(T target, string field, object value)
{
    target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
        System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    return target;
}

// Everything in this callback is wired before any Awake or OnEnable runs, since Host.Load sends
// those only after the callback returns. So the order of the assignments inside does not matter to
// the components.
Host.Load(() =>
{
    // A 40 by 40 slab one unit thick centred at y -0.5, so its top face lies at y 0.
    Make("Floor", new Vector3(0f, -0.5f, 0f)).AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);

    // The player rig.
    GameObject body = Make("Player", new Vector3(0f, 1.1f, 0f));
    body.tag = "Player";
    body.layer = playerLayer;
    player = body.AddComponent<NewPlayerMovement>();
    player.groundMask = ~(1 << playerLayer);
    player.groundCheckDistance = 0.3f;
    player.orientation = Make("Orientation", body.transform.position, body.transform).transform;
    player.cameraContainer = Make("CameraContainer", new Vector3(0f, 1.7f, 0f), body.transform);
    GameObject cam = Make("Camera", new Vector3(0f, 1.7f, 0f), player.cameraContainer.transform);
    VolumeProfile profile = cam.AddComponent<Volume>().profile;
    profile.Add<ChromaticAberration>(); profile.Add<MotionBlur>(); profile.Add<Vignette>(); profile.Add<ColorAdjustments>();
    cam.AddComponent<ScreenEffectManager>();
    var underwater = cam.AddComponent<UnderwaterController>();
    underwater.postProcessVolume = cam.GetComponent<Volume>();
    underwater.drowningSource = cam.AddComponent<AudioSource>();
    underwater.humanNoiseManager = body.AddComponent<HumanNoiseManager>();
    var gun = cam.AddComponent<NEWGravityGun>();
    // Only one Camera is made here. The gravity gun and PlayerInteraction both get that same
    // camera.
    gun.cam = cam.AddComponent<Camera>();
    var interaction = cam.AddComponent<PlayerInteraction>();
    interaction.cam = gun.cam;
    interaction.gravityGun = gun;
    interaction.Crosshair = cam.AddComponent<Image>();
    var steps = body.AddComponent<FootstepSoundPlayer>();
    steps.playerMovement = player;
    steps.audioSource = body.AddComponent<AudioSource>();
    steps.footstepSounds = new[] { AudioClip.Create("step1", 0.3f), AudioClip.Create("step2", 0.3f) };

    // Managers.
    var game = Make("GameController", Vector3.zero).AddComponent<GameController>();
    game.audioSource = game.gameObject.AddComponent<AudioSource>();
    game.menuText = game.gameObject.AddComponent<TMP_Text>();
    game.menuScreen = Make("Menu", Vector3.zero);
    game.menuScreen.SetActive(false);
    game.playerMovement = player;
    game.underwaterController = underwater;
    var noise = Make("NoiseManager", Vector3.zero).AddComponent<NoiseManager>();
    noise.highThreatWarningClips = new[] { AudioClip.Create("warning", 2f) };
    var ambient = noise.gameObject.AddComponent<AmbientSoundManager>();
    ambient.audioSource = noise.gameObject.AddComponent<AudioSource>();
    var elevator = Make("Elevator", Vector3.zero).AddComponent<ElevatorSceneManager>();
    elevator.currentLevelScene = "Level1";
    elevator.levelStartPoint = Make("Start", new Vector3(0f, 1.1f, 0f)).transform;

    // A blast door opened by a fuse box whose fuse sits in it.
    GameObject doorFrame = Make("BlastDoor", new Vector3(0f, 0f, 8f));
    var door = doorFrame.AddComponent<BlastDoor>();
    GameObject panel = Make("Panel", new Vector3(0f, 1.5f, 8f), doorFrame.transform);
    // Kept for the printout. Its local y tells whether the door has opened.
    doorPanel = panel.transform;
    Set(door, "doorPanel", panel.transform);
    Set(door, "doorCollider", panel.AddComponent<BoxCollider>());
    // The panel starts at local y 1.5 (world 1.5 under a frame at y 0), matching closedLocalPos.
    // The printout counts the door as open once y passes 4, which lies between 1.5 and 4.5.
    Set(door, "closedLocalPos", new Vector3(0f, 1.5f, 0f));
    Set(door, "openLocalPos", new Vector3(0f, 4.5f, 0f));
    GameObject boxObject = Make("FuseBox", new Vector3(2f, 1.2f, 6f));
    boxObject.AddComponent<BoxCollider>().isTrigger = true;
    var fuseBox = boxObject.AddComponent<FuseBox>();
    fuseBox.insertPoint = boxObject.transform;
    fuseBox.audioSource = boxObject.AddComponent<AudioSource>();
    fuseBox.sparksSounds = new[] { AudioClip.Create("sparks", 0.5f) };
    fuseBox.SparksParticles = boxObject.AddComponent<ParticleSystem>();
    fuseBox.doorsToOpenOnFuse = new[] { door };
    fuseBox.doorsToCloseOnFuse = new BlastDoor[0];
    // The fuse starts inside the fuse box's trigger. Layer 10 is NEWGravityGun's default
    // grabbableLayer. With gravity off, the fuse stays put until grabbed, and grabbing makes it
    // non-kinematic.
    GameObject fuse = Make("Fuse", new Vector3(2f, 1.2f, 6f));
    fuse.tag = "Fuse";
    fuse.layer = 10;
    fuse.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
    fuse.AddComponent<Rigidbody>().useGravity = false;

    // A crate that falls on the floor and is heard.
    GameObject crate = Make("Crate", new Vector3(-3f, 10f, 4f));
    crate.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
    crate.AddComponent<Rigidbody>();
    crate.AddComponent<CollisionSound>().collisionSounds = new[] { AudioClip.Create("thud", 0.4f) };

    // A monster spawner with one spawn point and the monster prefab.
    GameObject prefab = Host.CreatePrefab("BreadMonster");
    prefab.AddComponent<SphereCollider>();
    var monster = prefab.AddComponent<BreadMonsterAI>();
    monster.sfxSource = prefab.AddComponent<AudioSource>();
    monster.DetectedClip = AudioClip.Create("detected", 1f);
    monster.chaseGrowls = new[] { AudioClip.Create("growl", 1f) };
    // 1 << 0 is 1, a mask of layer 0 only.
    monster.visionMask = 1 << 0;
    monster.surfaceMask = 1 << 0;
    spawner = Make("Spawner", Vector3.zero).AddComponent<MonsterSpawnerController>();
    spawner.monsterPrefab = prefab;
    spawner.minSpawnDelay = 2f;
    spawner.maxSpawnDelay = 3f;
    GameObject point = Make("SpawnPoint", new Vector3(6f, 1f, 10f));
    point.AddComponent<SphereCollider>().isTrigger = true;
    var spawnPoint = point.AddComponent<MonsterSpawnPoint>();
    spawnPoint.footstepClips = new[] { AudioClip.Create("crawl", 0.2f) };
    spawnPoint.emergeCue = AudioClip.Create("emerge", 1f);
    spawnPoint.crawlDuration = 2f;
    spawnPoint.audioSourceContainer = Make("CrawlAudio", point.transform.position, point.transform);
    spawnPoint.audioSourceSFX = spawnPoint.audioSourceContainer.AddComponent<AudioSource>();
    spawnPoint.audioSourceRattle = Make("Rattle", point.transform.position, point.transform).AddComponent<AudioSource>();
    spawner.spawnPoints.Add(spawnPoint);
});

// Scripted input: walk forward for a second and a half, turning a little, then stand still.
InputAction move = InputSystem.actions.FindAction("Move"), look = InputSystem.actions.FindAction("Look");
// 600 frames of 1/60 s make ten seconds of game time. Input is set before each Host.Frame so that
// the frame reads it.
for (int frame = 1; frame <= 60 * 10; frame++)
{
    // Frames 1 to 90 cover the first 1.5 seconds.
    move.SetValue(frame <= 90 ? new Vector2(0f, 1f) : Vector2.zero);
    look.SetValue(frame <= 90 ? new Vector2(2f, 0f) : Vector2.zero);
    Host.Frame(1f / 60f);
    // Prints at frames 60, 120, ... 600, so ten lines, one per game second. Time.time then sits on
    // whole seconds and F0 shows 1 to 10.
    if (frame % 60 != 0) continue;
    // The bool test on a UnityEngine.Object is false for null, so the line shows none while no
    // monster is found.
    var monster = UnityEngine.Object.FindFirstObjectByType<BreadMonsterAI>();
    Console.WriteLine($"t={Time.time:F0}s player {player.transform.position} grounded={player.grounded} " +
        $"threat={NoiseManager.Singleton.currentThreatLevel:F1} door open={doorPanel.localPosition.y > 4f} " +
        $"monster={(monster ? monster.currentState.ToString() : "none")}");
}
