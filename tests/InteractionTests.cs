/*
 * Drives the player's interaction, gravity gun, interactable button, fuse box and blast doors
 * through a simulated scene and checks what each one does. Rig and FuseScene build a scene inside
 * Host.Load and step one frame, so the crosshair already reflects what lies ahead when they
 * return. Tests then press input actions, step or run the host, and assert on crosshair sprites,
 * the held body, door panel positions and recorded sounds. Door wires a door's fields by name, and
 * Panel and Played read them back the same way. FuseScene stores the fuse box and lights in fields
 * that its callers assert on.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InteractionTests : SceneTest
{
    /// <summary>
    /// Four separate instances, so Assert.Same can tell which crosshair state was picked.
    /// </summary>
    readonly Sprite normal = new Sprite(), use = new Sprite(), grabbable = new Sprite(), grabbed = new Sprite();

    /// <summary>The player on a floor, its camera at (0, 1.7, 0) looking along +z, with the crosshair and the gun.</summary>
    PlayerInteraction Rig(System.Action more = null)
    {
        PlayerInteraction interaction = null;
        Host.Load(() =>
        {
            Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(50f, 1f, 50f));
            GameObject cam = Cam(Player(new Vector3(0f, 1.1f, 0f))).gameObject;
            var gun = cam.AddComponent<NEWGravityGun>();
            gun.cam = cam.GetComponent<Camera>();
            interaction = cam.AddComponent<PlayerInteraction>();
            interaction.cam = gun.cam;
            interaction.gravityGun = gun;
            interaction.Crosshair = cam.AddComponent<Image>();
            interaction.CrosshairDefault = normal;
            interaction.CrosshairUse = use;
            interaction.CrosshairGrabbable = grabbable;
            interaction.CrosshairGrabbed = grabbed;
            // Runs inside the same load callback, so the extra objects exist before the first
            // frame is stepped.
            more?.Invoke();
        });
        Host.Frame(1f / 60f);
        return interaction;
    }

    /// <summary>
    /// Presses for one frame and then releases, so the action is up again before the next Click
    /// presses it.
    /// </summary>
    static void Click(string action)
    {
        Action(action).Press();
        Host.Frame(1f / 60f);
        Action(action).Release();
    }

    /// <summary>
    /// The panel is a child of the frame at the same position, so its local position is (0, 3, 0)
    /// when open and zero when closed. Each kind of sound gets its own single source, so Played can
    /// count opens and slams separately.
    /// </summary>
    static BlastDoor Door(Vector3 position)
    {
        GameObject frame = Obj("BlastDoor", position);
        var door = frame.AddComponent<BlastDoor>();
        GameObject panel = Obj("Panel", position, frame.transform);
        Set(door, "doorPanel", panel.transform);
        Set(door, "doorCollider", panel.AddComponent<BoxCollider>());
        Set(door, "openLocalPos", new Vector3(0f, 3f, 0f));
        Set(door, "closedLocalPos", Vector3.zero);
        var open = frame.AddComponent<AudioSource>();
        open.clip = Clip("open");
        var slam = frame.AddComponent<AudioSource>();
        slam.clip = Clip("slam");
        Set(door, "openAudioSources", new[] { open });
        Set(door, "slamAudioSources", new[] { slam });
        return door;
    }

    static Transform Panel(BlastDoor door) => Get<Transform>(door, "doorPanel");
    /// <summary>
    /// Counts the clips recorded as played on the first source of the named array.
    /// </summary>
    static int Played(BlastDoor door, string sources) => Get<AudioSource[]>(door, sources)[0].played.Count;

    /// <summary>
    /// A button 2 m ahead at eye height gives the use sprite. One click calls both listeners, and
    /// one second of running is enough for the door panel to reach its open position. Moved to 20
    /// m, the button is expected to be out of reach. A body on the Grabbable layer at the old spot
    /// then gives the grabbable sprite.
    /// </summary>
    [Fact]
    public void CrosshairShowsWhatIsAheadAndAClickUsesIt()
    {
        BlastDoor door = null;
        BoxCollider button = null;
        int uses = 0;
        PlayerInteraction interaction = Rig(() =>
        {
            door = Door(new Vector3(5f, 0f, 5f));
            button = Box("Button", new Vector3(0f, 1.7f, 2f), Vector3.one * 0.5f);
            var interactable = button.gameObject.AddComponent<Interactable>();
            interactable.onInteract.AddListener(door.OpenDoor);
            interactable.onInteract.AddListener(() => uses++);
        });
        Assert.Same(use, interaction.Crosshair.sprite);

        Click("LeftAction");
        Host.Run(1f);
        Assert.Equal(1, uses);
        Assert.Equal(new Vector3(0f, 3f, 0f), Panel(door).localPosition);

        button.transform.position = new Vector3(0f, 1.7f, 20f);
        Host.Frame(1f / 60f);
        Assert.Same(normal, interaction.Crosshair.sprite);

        Body("Crate", new Vector3(0f, 1.7f, 2f), Grabbable);
        Host.Frame(1f / 60f);
        Assert.Same(grabbable, interaction.Crosshair.sprite);
    }

    /// <summary>
    /// The grabbed crate loses gravity and after half a second sits 1.5 m ahead of the camera, at
    /// (0, 1.7, 1.5). A one-frame look input of 9000 on x is expected to turn the view to face +x,
    /// carrying the crate to (1.5, 1.7, 0). Dropping the crate restores gravity, and it falls below
    /// y 1. A third click, now facing the wall body made without the Grabbable layer, grabs nothing
    /// and leaves it unmoved.
    /// </summary>
    [Fact]
    public void GravityGunCarriesDropsAndSkipsOtherLayers()
    {
        Rigidbody crate = null, wall = null;
        PlayerInteraction interaction = Rig(() =>
        {
            crate = Body("Crate", new Vector3(0f, 1.7f, 2f), Grabbable);
            wall = Body("Other", new Vector3(2.5f, 1.7f, 0f));
        });
        NEWGravityGun gun = interaction.gravityGun;
        Click("LeftAction");
        Assert.Same(crate, gun.grabbedRB);
        Assert.False(crate.useGravity);
        Host.Run(0.5f);
        Assert.Same(grabbed, interaction.Crosshair.sprite);
        Assert.True(Vector3.Distance(crate.transform.position, new Vector3(0f, 1.7f, 1.5f)) < 0.05f);

        Action("Look").SetValue(new Vector2(9000f, 0f));
        Host.Frame(1f / 60f);
        Action("Look").SetValue(Vector2.zero);
        Host.Run(0.5f);
        Assert.True(Vector3.Distance(crate.transform.position, new Vector3(1.5f, 1.7f, 0f)) < 0.05f);

        Click("LeftAction");
        Assert.Null(gun.grabbedRB);
        Assert.True(crate.useGravity);
        Host.Run(0.5f);
        Assert.True(crate.transform.position.y < 1f);

        Click("LeftAction");
        Assert.Null(gun.grabbedRB);
        Assert.True(wall.transform.position == new Vector3(2.5f, 1.7f, 0f));
    }

    /// <summary>
    /// After the crate is held for half a second, the right action releases it with gravity back
    /// on. 0.1 s later it moves at more than 9 m/s along +z, the direction the camera faces.
    /// </summary>
    [Fact]
    public void GravityGunThrowsAlongTheView()
    {
        Rigidbody crate = null;
        NEWGravityGun gun = Rig(() => crate = Body("Crate", new Vector3(0f, 1.7f, 2f), Grabbable)).gravityGun;
        Click("LeftAction");
        Host.Run(0.5f);
        Click("RightAction");
        Host.Run(0.1f);
        Assert.Null(gun.grabbedRB);
        Assert.True(crate.useGravity);
        Assert.True(crate.linearVelocity.z > 9f);
    }

    /// <summary>
    /// Set by FuseScene and read by the fuse tests.
    /// </summary>
    FuseBox fuseBox;
    GameObject lights;

    /// <summary>A fuse box in reach of the camera that opens one door and closes another.</summary>
    void FuseScene(out BlastDoor toOpen, out BlastDoor toClose, out Rigidbody fuse, string tag = "Fuse", int layer = Grabbable)
    {
        // Out parameters cannot be used inside a lambda, so the load callback fills these locals
        // and the tuple assignment copies them out afterwards.
        BlastDoor open = null, close = null;
        Rigidbody f = null;
        Rig(() =>
        {
            open = Door(new Vector3(5f, 0f, 5f));
            close = Door(new Vector3(-5f, 0f, 5f));
            // The fuse made below has its centre inside this 0.4 m trigger box: (0.1, 1.75, 2.75)
            // lies within 0.2 m of (0, 1.7, 2.8) on every axis.
            BoxCollider box = Box("FuseBox", new Vector3(0f, 1.7f, 2.8f), Vector3.one * 0.4f, trigger: true);
            fuseBox = box.gameObject.AddComponent<FuseBox>();
            fuseBox.insertPoint = Obj("Insert", new Vector3(0f, 1.7f, 2.8f), box.transform).transform;
            fuseBox.insertPoint.rotation = Quaternion.Euler(0f, 0f, 90f);
            fuseBox.audioSource = box.gameObject.AddComponent<AudioSource>();
            fuseBox.sparksSounds = new[] { Clip("sparks") };
            fuseBox.SparksParticles = box.gameObject.AddComponent<ParticleSystem>();
            fuseBox.activateContainer = lights = Obj("Lights", Vector3.zero);
            fuseBox.doorsToOpenOnFuse = new[] { open };
            fuseBox.doorsToCloseOnFuse = new[] { close };
            f = Body("Fuse", new Vector3(0.1f, 1.75f, 2.75f), layer);
            f.gameObject.tag = tag;
        });
        // Opened after loading, so the door meant to be closed starts open and the fuse has
        // something to slam.
        close.OpenDoor();
        (toOpen, toClose, fuse) = (open, close, f);
    }

    /// <summary>
    /// Within a second the fuse is made kinematic and snapped to the insert point with its 90° z
    /// rotation. One sparks clip plays, the lights come on, one door opens with its collider off,
    /// and the other slams with its collider on. Clicking on the fuse pulls it out: physics
    /// returns, a second clip plays, the lights go off and both doors reverse.
    /// </summary>
    [Fact]
    public void FuseOpensAndClosesTheDoorsUntilPulledOut()
    {
        FuseScene(out BlastDoor toOpen, out BlastDoor toClose, out Rigidbody fuse);
        Host.Run(1f);
        Assert.True(fuse.isKinematic);
        Assert.True(fuse.transform.position == fuseBox.insertPoint.position);
        Assert.InRange(fuse.transform.eulerAngles.z, 89.9f, 90.1f);
        Assert.Single(fuseBox.audioSource.played);
        Assert.True(fuseBox.SparksParticles.isPlaying);
        Assert.True(lights.activeSelf);
        Assert.Equal(new Vector3(0f, 3f, 0f), Panel(toOpen).localPosition);
        Assert.False(Get<Collider>(toOpen, "doorCollider").enabled);
        Assert.Equal(1, Played(toOpen, "openAudioSources"));
        Assert.Equal(Vector3.zero, Panel(toClose).localPosition);
        Assert.True(Get<Collider>(toClose, "doorCollider").enabled);
        Assert.Equal(1, Played(toClose, "slamAudioSources"));

        Click("LeftAction");
        Host.Run(1f);
        Assert.False(fuse.isKinematic);
        Assert.Equal(2, fuseBox.audioSource.played.Count);
        Assert.False(lights.activeSelf);
        Assert.Equal(Vector3.zero, Panel(toOpen).localPosition);
        Assert.Equal(1, Played(toOpen, "slamAudioSources"));
        Assert.Equal(new Vector3(0f, 3f, 0f), Panel(toClose).localPosition);
    }

    [Fact]
    public void FuseBoxTakesOnlyATaggedFuseOnLayer10()
    {
        // Each case misses one condition: first the right layer without the Fuse tag, then the tag
        // on layer 0. In both cases the fuse stays dynamic, no sound plays and the door stays
        // shut.
        foreach (var (tag, layer) in new[] { ("Untagged", Grabbable), ("Fuse", 0) })
        {
            Begin();
            FuseScene(out BlastDoor toOpen, out _, out Rigidbody fuse, tag, layer);
            Host.Run(0.5f);
            Assert.False(fuse.isKinematic);
            Assert.Empty(fuseBox.audioSource.played);
            Assert.Equal(Vector3.zero, Panel(toOpen).localPosition);
        }
    }

    /// <summary>
    /// A second OpenDoor 0.2 s into opening replays no sound. Opening again one frame after
    /// CloseDoor cuts the close short: no slam is heard, the open sound plays a second time, and
    /// the panel ends fully up.
    /// </summary>
    [Fact]
    public void BlastDoorIgnoresRepeatsAndAnInterruptedCloseNeverSlams()
    {
        BlastDoor door = null;
        Host.Load(() => door = Door(Vector3.zero));
        door.OpenDoor();
        Host.Run(0.2f);
        door.OpenDoor();
        Host.Run(0.5f);
        Assert.Equal(1, Played(door, "openAudioSources"));
        Assert.Equal(new Vector3(0f, 3f, 0f), Panel(door).localPosition);

        door.CloseDoor();
        Host.Frame(1f / 60f);
        door.OpenDoor();
        Host.Run(0.5f);
        Assert.Equal(0, Played(door, "slamAudioSources"));
        Assert.Equal(2, Played(door, "openAudioSources"));
        Assert.Equal(new Vector3(0f, 3f, 0f), Panel(door).localPosition);
    }
}
