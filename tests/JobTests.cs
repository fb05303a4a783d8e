// The twelve jobs, then the rules they rest on, on the example's scene. The engine's state is shared: no parallel runs.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    private static PlayerController Player => Example.player;
    private static Vector2 Velocity => Player.GetComponent<Rigidbody2D>().velocity;
    /// <summary>
    /// Velocity along the floor's normal; near zero means the body isn't leaving the floor.
    /// </summary>
    private static float Lift => Vector2.Dot(Velocity, Example.floor.transform.up);
    private static float Glide => Player.UIGlideBar.GetComponent<Slider>().value;
    private static bool Snow => Player.GetComponentInChildren<ParticleSystem>().isPlaying;
    private static Color Scarf => Player.playerSprite.GetComponent<TrailRenderer>().startColor;
    private static string Title => Player.UIMenu.transform.GetChild(0).GetComponent<Text>().text;

    /// <summary>
    /// xUnit makes a new instance for each test, so every test begins on a newly loaded scene.
    /// </summary>
    public JobTests() => Example.Start();

    private static void Play(params string[] lines) => Array.ForEach(lines, Example.Play);

    // Along the scripts' tangent (n.y, -n.x).
    private static float Downhill => Vector2.Dot(Velocity, new Vector2(Example.floor.transform.up.y, -Example.floor.transform.up.x));

    /// <summary>
    /// 42 frames: one landed, 40 with the contact ended and the left button held from the first of
    /// them, and one on landing again.
    /// </summary>
    private static void Backflip() => Play("land", "40 left leave", "land");

    [Fact]
    public void RideIsPushedDownTheSlope()
    {
        Play("land", "20");
        // Gravity alone gives 9.81 sin 20 = 3.36 per second.
        Assert.True(Downhill > 21 * 0.02f * (3.36f + Player.minimumSpeedBoostForce / 2));
    }

    [Fact]
    public void LeftClickOnTheFloorJumps()
    {
        Play("land", "left", "");
        // One frame each for landing, pressing and releasing; the jump should give 300 × 0.02 = 6
        // along the player's up.
        Assert.Equal(Player.jumpForceMagnitude * 0.02f, Vector2.Dot(Velocity, Player.transform.up), 0.5f);
    }

    [Fact]
    public void BackflipLandingBoostsAndFillsTheGlideBar()
    {
        Backflip();
        // With the landing frame, 49 more make 50 frames, which is a backflipBoostDuration of 1 s
        // at 0.02 s a frame; the snow must stop on the next frame.
        Play("49");
        Assert.True(Snow);
        Assert.InRange(Glide, Player.backflipGlideGain - 0.1f, Player.backflipGlideGain);
        Play("");
        Assert.False(Snow);
    }

    [Fact]
    public void GlideFallsSlowerDrainsTheBarAndColoursTheScarf()
    {
        Backflip();
        Play("10 leave");
        float glide = Glide, fall = Velocity.y;
        Play("150 right");
        // A free fall of 150 frames would lose 150 × 0.02 × 9.81 ≈ 29.4; gliding must lose at
        // least 1 less.
        Assert.True(Velocity.y - fall > -150 * 0.02f * 9.81f + 1f);
        Assert.True(Glide < glide);
        Assert.Equal(Player.glideScarfColor, Scarf);
        Play("", "right", "200");
        Assert.Equal(8f, Player.glideForceMagnitude, 0.1f);
        Assert.Equal(Color.white, Scarf);
        Assert.Equal(0f, Player.UIGlideBar.GetComponent<CanvasGroup>().alpha, 0.02f);
    }

    [Fact]
    public void HoldingRightOnTheFloorBoosts()
    {
        Play("land", "50");
        float riding = Downhill;
        // A second run inside the same test: Start reloads the scene, so both rides begin alike
        // and differ only in the held button.
        Example.Start();
        Play("land", "50 right");
        Assert.True(Downhill > riding + 5f);
    }

    [Fact]
    public void InTheAirThePlayerTurnsTowardTheSlope()
    {
        Play("5");
        // The stub's Rotate keeps angles within [0, 360), so a turn of 10 degrees clockwise reads
        // as 350.
        Assert.Equal(350f, Player.transform.eulerAngles.z, 0.01f);
    }

    [Fact]
    public void RiderTouchingTheFloorKillsThePlayer()
    {
        Play("land", "crash");
        Transform rider = Player.playerSprite.transform;
        Assert.True(Player.isDead && Player.UIMenu.activeSelf);
        Assert.Equal("You Died", Title);
        // The rider is detached from the player, so it falls on its own while the board stays on
        // the floor, with Lift near 0.
        Assert.Null(rider.parent);
        float height = rider.position.y;
        Play("left", "10");
        Assert.True(rider.position.y < height);
        Assert.Equal(0f, Lift, 0.1f);
    }

    [Fact]
    public void BoardTouchingTheGoalWins()
    {
        Play("land", "20", "goal");
        Assert.Equal(0f, Velocity.magnitude);
        Assert.Equal("YOU WIN!", Title);
    }

    [Fact]
    public void ReloadSceneGivesAFreshRun()
    {
        // Crash and restart on one line: one frame with the crash contact, then the reload.
        Play("land", "crash restart");
        Assert.False(Player.isDead || Player.UIMenu.activeSelf);
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuitGameEndsTheRun()
    {
        Play("quit");
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void CameraFollowsAboveThePlayerUntilACrash()
    {
        Play("land", "20");
        Vector3 player = Player.transform.position;
        Assert.Equal(new Vector3(player.x, player.y + Example.camera.verticalOffset, -10f), Example.camera.transform.position);
        Play("crash");
        Vector3 stay = Example.camera.transform.position;
        Play("20");
        Assert.Equal(stay, Example.camera.transform.position);
        Assert.True(Player.transform.position.x > player.x + 1f);
    }

    [Fact]
    public void BackgroundLayersDriftAgainstThePlayersSpeedUntilACrash()
    {
        Play("land", "20");
        Transform background = Example.camera.transform.GetChild(0);
        float[] before = Offsets(background);
        Play("");
        // Sky, Moon, Mountains and Hills have the sorting orders -4 to -1.
        float[] drift = { 0f, 0f, 0.5f, 1f };
        float[] after = Offsets(background);
        // Each frame a layer moves against the player by drift × velocity.x × 100 / 10000; at a
        // velocity.x of 5, Hills moves 0.05 and Mountains 0.025, while Sky and Moon stay put.
        for (int i = 0; i < 4; i++) Assert.Equal(before[i] - drift[i] * Velocity.x * background.GetComponent<BackgroundController>().parallaxMagnitude / 10000, after[i], 0.0001f);
        Play("crash");
        before = Offsets(background);
        Play("5");
        Assert.Equal(before, Offsets(background));
    }

    private static float[] Offsets(Transform background) => Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => background.GetChild(i).position.x - background.position.x);

    // The rules the jobs rest on.

    [Fact]
    public void BackflipCountsOnlyForTheLandingAfterIt()
    {
        Backflip();
        Play("60");
        float glide = Glide;
        // A second landing with no backflip before it must leave both the bar and the snow alone.
        Play("leave", "land", "10");
        Assert.False(Snow);
        Assert.Equal(glide, Glide);
    }

    [Fact]
    public void EmptyGlideBarGivesNoLiftAndAWhiteScarf()
    {
        Backflip();
        // The test expects the bar to be empty after 300 frames of holding right, and the fall
        // after that to be plain gravity: 50 × 0.02 × 9.81 = 9.81 lost.
        Play("10 leave", "300 right");
        float fall = Velocity.y;
        Play("50 right");
        Assert.Equal(0f, Glide);
        Assert.Equal(Color.white, Scarf);
        Assert.Equal(fall - 50 * 0.02f * 9.81f, Velocity.y, 0.01f);
    }

    [Fact]
    public void FallenRiderTouchingTheFloorAgainKillsNobody()
    {
        Play("land", "crash");
        // The ended contact and the new one from "crash" go out in the same frame, an exit and
        // then an enter.
        Engine.EndContact(Player.playerSprite.GetComponent<Collider2D>(), Example.floor);
        Assert.Null(Record.Exception(() => Play("crash")));
    }

    [Fact]
    public void PlayerWhoHasWonIgnoresInput()
    {
        Play("land", "goal", "left", "");
        // A left press after winning must not lift the board off the floor.
        Assert.Equal(0f, Lift, 0.1f);
    }
}
