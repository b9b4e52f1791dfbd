/*
 * Drives both player controllers through input and checks where the body ends up.
 * NewPlayerMovement reads the named input actions, and the legacy PlayerMovement reads set axes
 * and keys. FootstepSoundPlayer is checked against the distance walked. OnFloor loads a floor and
 * the player, then runs half a second so the player has settled before the test reads it. Tests
 * that need a fresh scene inside one method call Begin before OnFloor. LegacyPlayer turns world
 * gravity off for its whole scene.
 */
using UnityEngine;
using Xunit;

public class PlayerMovementTests : SceneTest
{
    /// <summary>
    /// floorSize lets the coyote test use a 4 m floor it then removes. The half-second run leaves
    /// the player grounded at hover height.
    /// </summary>
    static NewPlayerMovement OnFloor(System.Action more = null, float floorSize = 200f)
    {
        NewPlayerMovement player = null;
        Host.Load(() =>
        {
            Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(floorSize, 1f, floorSize));
            player = Player(new Vector3(0f, 1.1f, 0f));
            more?.Invoke();
        });
        Host.Run(0.5f);
        return player;
    }

    [Fact]
    public void WalksTurnsHoversAndClimbsALadder()
    {
        NewPlayerMovement player = OnFloor(() =>
            Box("Ladder", new Vector3(0f, 1f, 7f), new Vector3(4f, 4f, 1.5f), trigger: true).gameObject.AddComponent<LadderZone>());
        Assert.True(player.grounded);
        Assert.InRange(player.transform.position.y, 1f, 1.2f);

        Action("Move").SetValue(new Vector2(0f, 1f));
        bool climbed = false;
        // 90 frames is 1.5 s of walking forward. The state must pass through climbing and be
        // walking again beyond the ladder, past z 10.
        for (int i = 0; i < 90; i++)
        {
            Host.Frame(1f / 60f);
            climbed |= player.state == NewPlayerMovement.State.climbing;
        }
        Assert.True(climbed);
        Assert.Equal(NewPlayerMovement.State.walking, player.state);
        Assert.True(player.transform.position.z > 10f);

        // 9000 look units at sensitivity 1 turn the view 90 degrees to the right.
        Action("Look").SetValue(new Vector2(9000f, 0f));
        Host.Frame(1f / 60f);
        Action("Look").SetValue(Vector2.zero);
        Vector3 before = player.transform.position;
        Host.Run(1f);
        // After the 90 degree turn, forward input walks along +x, more than 5 m in 1 s, still at
        // hover height.
        Assert.True(player.transform.position.x - before.x > 5f);
        Assert.InRange(player.transform.position.y, 1f, 1.2f);
    }

    [Fact]
    public void SprintDoublesAndCrouchHalvesTheSpeed()
    {
        NewPlayerMovement player = OnFloor();
        var rb = player.GetComponent<Rigidbody>();
        Action("Move").SetValue(new Vector2(0f, 1f));
        Host.Run(2f);
        // Speeds are read after 2 s of each, once they have levelled off. Sprint is about twice
        // walk, then crouch with sprint still held is about half of sprint.
        float walk = rb.linearVelocity.magnitude;
        Action("Sprint").Press();
        Host.Run(2f);
        float sprint = rb.linearVelocity.magnitude;
        Action("Crouch").Press();
        Host.Run(2f);
        Assert.InRange(sprint / walk, 1.9f, 2.1f);
        Assert.InRange(rb.linearVelocity.magnitude / sprint, 0.45f, 0.55f);
    }

    [Fact]
    public void StandsUpOnlyOnceTheCeilingIsGone()
    {
        BoxCollider ceiling = null;
        // The ceiling's underside is at 1.8 m, low enough that standing up is blocked.
        NewPlayerMovement player = OnFloor(() => ceiling = Box("Ceiling", new Vector3(0f, 2.3f, 0f), new Vector3(4f, 1f, 4f)));
        var capsule = player.GetComponent<CapsuleCollider>();
        Action("Crouch").Press();
        Host.Run(0.5f);
        Assert.True(player.crouching);
        Assert.InRange(capsule.height, 0.95f, 1.05f);

        // Releasing crouch under the ceiling keeps the player crouched. Once the ceiling is
        // destroyed, the player stands up with no further input.
        Action("Crouch").Release();
        Host.Run(0.5f);
        Assert.True(player.crouching);

        Object.Destroy(ceiling.gameObject);
        Host.Run(0.5f);
        Assert.False(player.crouching);
        Assert.InRange(capsule.height, 1.95f, 2.05f);
    }

    [Fact]
    public void JumpsWithinCoyoteTimeOnlyAndOnlyOnce()
    {
        // Removes the floor, waits the given time, presses jump for one frame, and returns the
        // vertical speed 0.04 s later.
        float JumpAfterLeavingTheGround(float seconds)
        {
            Begin();
            NewPlayerMovement player = OnFloor(floorSize: 4f);
            Object.Destroy(Object.FindFirstObjectByType<BoxCollider>().gameObject);
            Host.Run(seconds);
            Action("Jump").Press();
            Host.Frame(1f / 60f);
            Action("Jump").Release();
            Host.Run(0.04f);
            return player.GetComponent<Rigidbody>().linearVelocity.y;
        }

        // 0.05 s after losing the floor is inside coyote time, and the jump gives over 5 upward.
        // At 0.3 s the jump does nothing and the player is still falling.
        Assert.True(JumpAfterLeavingTheGround(0.05f) > 5f);
        Assert.True(JumpAfterLeavingTheGround(0.3f) < 0f);

        NewPlayerMovement grounded = OnFloor();
        var rb = grounded.GetComponent<Rigidbody>();
        Action("Jump").Press();
        Host.Run(0.1f);
        float risingSpeed = rb.linearVelocity.y;
        Action("Jump").Release();
        // A second press while rising must not add a jump, so the vertical speed keeps dropping.
        Action("Jump").Press();
        Host.Frame(1f / 60f);
        Assert.True(risingSpeed > 5f);
        Assert.True(rb.linearVelocity.y < risingSpeed);
    }

    [Fact]
    public void APlayerPausedMidWalkComesToRestAndNothingMoves()
    {
        NewPlayerMovement player = OnFloor();
        Action("Move").SetValue(new Vector2(0f, 1f));
        Host.Run(1f);
        // Paused after 1 s of walking with the input released. After another second, move, look
        // and jump input for 1 s must move it less than 0.1 m and leave the view unturned.
        player.Paused = true;
        Action("Move").SetValue(Vector2.zero);
        Host.Run(1f);
        Vector3 start = player.transform.position;
        Quaternion view = player.cameraContainer.transform.rotation;
        Action("Move").SetValue(new Vector2(1f, 1f));
        Action("Look").SetValue(new Vector2(500f, 300f));
        Action("Jump").Press();
        Host.Run(1f);
        Assert.True(Vector3.Distance(start, player.transform.position) < 0.1f);
        Assert.Equal(0f, Quaternion.Angle(view, player.cameraContainer.transform.rotation));
    }

    /// <summary>
    /// The legacy rig has its own body and capsule, and its layerMask covers every layer except the
    /// player's.
    /// </summary>
    static PlayerMovement LegacyPlayer(Vector3 position)
    {
        // No contact response holds a body up in the stand-in, so gravity is off for the legacy player.
        Physics.gravity = Vector3.zero;
        GameObject root = Obj("Player", position);
        root.layer = PlayerLayer;
        root.AddComponent<Rigidbody>();
        root.AddComponent<CapsuleCollider>();
        var move = root.AddComponent<PlayerMovement>();
        // With world gravity and addGravity both zero, nothing pulls the legacy player down.
        move.addGravity = 0f;
        move.layerMask = ~(1 << PlayerLayer);
        move.orientation = Obj("Orientation", position, root.transform).transform;
        move.playerCam = Obj("Camera", position + Vector3.up * 0.6f, root.transform);
        return move;
    }

    [Fact]
    public void LegacyPlayerWalksTurnsCrouchesAndJumpsThroughTheInputAxesAndKeys()
    {
        PlayerMovement player = null;
        Host.Load(() =>
        {
            Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));
            player = LegacyPlayer(new Vector3(0f, 1f, 0f));
        });
        var rb = player.GetComponent<Rigidbody>();
        Input.SetAxis("Vertical", 1f);
        Host.Run(1f);
        // One second at full Vertical carries it more than 3 m forward.
        Assert.True(player.transform.position.z > 3f);

        // Mouse X 90 at sensitivity 50 and a 0.02 s fixed step turns 90 degrees.
        Input.SetAxis("Mouse X", 90f);
        Host.Frame(1f / 60f);
        Input.SetAxis("Mouse X", 0f);
        Assert.InRange(player.orientation.localRotation.eulerAngles.y, 89f, 91f);
        float walkSpeed = rb.linearVelocity.magnitude;

        // Holding LeftControl shrinks the capsule to 1, and the player keeps moving along +x after
        // the turn, slower than walking. Releasing it restores 2 within one frame.
        Input.Press(KeyCode.LeftControl);
        Host.Run(1f);
        Assert.InRange(player.GetComponent<CapsuleCollider>().height, 0.99f, 1.01f);
        Assert.True(rb.linearVelocity.x > 1f && rb.linearVelocity.magnitude < walkSpeed);
        Input.Release(KeyCode.LeftControl);
        Host.Frame(1f / 60f);
        Assert.Equal(2f, player.GetComponent<CapsuleCollider>().height);

        // Space gives over 10 upward within 0.05 s and clears readyToJump, which is set again
        // within the next 0.3 s.
        Input.Press(KeyCode.Space);
        Host.Run(0.05f);
        Assert.True(rb.linearVelocity.y > 10f);
        Assert.False(Get<bool>(player, "readyToJump"));
        Host.Run(0.3f);
        Assert.True(Get<bool>(player, "readyToJump"));

        // Paused mid-walk and let go, it slows as a released player does instead of walking on.
        player.Paused = true;
        Input.SetAxis("Vertical", 0f);
        Host.Run(1f);
        Assert.True(new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z).magnitude < walkSpeed / 2f);
    }

    [Fact]
    public void LegacyPlayerMovesAlongASlopeWithoutBuiltInGravity()
    {
        PlayerMovement player = null;
        Host.Load(() =>
        {
            BoxCollider slope = Box("Slope", new Vector3(0f, -0.5f, 0f), new Vector3(50f, 1f, 50f));
            // A -20 degree tilt about x makes the slope rise toward +z.
            slope.transform.rotation = Quaternion.Euler(-20f, 0f, 0f);
            player = LegacyPlayer(new Vector3(0f, 1f, 0f));
        });
        var rb = player.GetComponent<Rigidbody>();
        Input.SetAxis("Vertical", 1f);
        Host.Run(0.2f);
        // The body's own gravity stays off. Moving along the slope means rising more than 0.2 per
        // unit forward, below the 20 degree slope's rise of about 0.36.
        Assert.False(rb.useGravity);
        // The slope rises toward +z, so walking forward climbs it.
        Assert.True(rb.linearVelocity.y > 0.2f * rb.linearVelocity.z);
    }

    [Fact]
    public void FootstepsFollowTheDistanceTravelledWhileGrounded()
    {
        FootstepSoundPlayer steps = null;
        AudioClip[] clips = { Clip("step1"), Clip("step2"), Clip("step3") };
        NewPlayerMovement player = OnFloor(() =>
        {
            // Added to the tagged player during loading, so it runs through the settling half
            // second. Clips played then are cleared below.
            steps = GameObject.FindGameObjectWithTag("Player").AddComponent<FootstepSoundPlayer>();
            steps.playerMovement = GameObject.FindGameObjectWithTag("Player").GetComponent<NewPlayerMovement>();
            steps.audioSource = steps.gameObject.AddComponent<AudioSource>();
            steps.footstepSounds = clips;
        });
        steps.audioSource.played.Clear();
        Action("Move").SetValue(new Vector2(0f, 1f));
        Host.Run(1f);
        // Measured after 1 s, once walking speed has built up.
        float start = player.transform.position.z;
        int before = steps.audioSource.played.Count;
        Host.Run(2f);
        float travelled = player.transform.position.z - start;

        // Above maxStepSpeed a step sounds every maxDistancePerStep (2) metres, at full volume.
        Assert.InRange(steps.audioSource.played.Count - before, travelled / 2.25f - 1f, travelled / 2f + 1f);
        // Every step uses one of the given clips. The pitch ends at 0.8–0.9 and the volume near
        // full.
        Assert.All(steps.audioSource.played, c => Assert.Contains(c, clips));
        Assert.InRange(steps.audioSource.pitch, 0.8f, 0.9f);
        Assert.InRange(steps.audioSource.volume, 0.95f, 1f);

        // With the floor gone the player is airborne. After 0.1 s to leave the ground, no more
        // steps play over the next second.
        Object.Destroy(Object.FindFirstObjectByType<BoxCollider>().gameObject);
        Host.Run(0.1f);
        int airborne = steps.audioSource.played.Count;
        Host.Run(1f);
        Assert.Equal(airborne, steps.audioSource.played.Count);
    }
}
