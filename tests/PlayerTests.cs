/*
 * Drives the player through scripted frames of input. Each test loads the scene and calls Land,
 * after which the player stands grounded at height 0, as the walking test checks. It then passes
 * Run strings that start with a frame count followed by held keys, scroll and look deltas, and
 * checks movement, camera, combat and sound state read from Scene and Sounds. Theories run once
 * for each value of legacy, so the rig chosen by that flag and the other one must both meet the
 * same speeds, timings and positions. Face turns the view so walls, the exit and the crate can be
 * aimed at.
 */
using System.Linq;
using _Project.Scripts;
using _Project.Scripts.PlayerUtils;
using UnityEngine;
using Xunit;

/// <summary>
/// The seeded start room spans x 33.5 to 37.5 and z 10.5 to 14.5; its one exit leads to -X, the
/// target stands 1.5 m ahead (+Z) of the landing spot and the crate to its right.
/// </summary>
public class PlayerTests : SceneTest
{
    private Vector3 Position => Scene.PlayerObject.transform.position;

    [Theory, InlineData(false), InlineData(true)]
    public void MouseMovementTurnsTheBodyAndPitchesTheCameraUpTo80Degrees(bool legacy)
    {
        Load(legacy);
        Land();

        // A look of (20, 5) gives yaw 20 and pitch -5, so upward mouse movement lowers the pitch
        // value. The body's yaw shows in the camera's world y angle.
        Run("10 look=20,5");
        Assert.Equal(20f, Scene.Yaw, 3);
        Assert.Equal(-5f, Scene.Pitch, 3);
        Assert.Equal(20f, Scene.Camera.eulerAngles.y, 3);
        Run("1 look=0,-2000");
        // Huge look deltas of -2000 and 4000 saturate at the ±80 degree pitch clamp instead of
        // wrapping.
        Assert.Equal(80f, Scene.Pitch, 3);
        Run("1 look=0,4000");
        Assert.Equal(-80f, Scene.Pitch, 3);
    }

    [Fact]
    public void EscapeOpensAndClosesThePauseMenu()
    {
        Load();
        Land();
        Player player = Player.Instance;

        Run("1 esc");
        Assert.True(Scene.PausePanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.False(player.CameraController.enabled);
        Assert.False(player.Combat.enabled);
        Vector3 before = Position;
        // While paused, time scale 0 keeps the position fixed, and the disabled camera and combat
        // parts ignore look and fire, so yaw stays 0 and no shot sounds.
        Run("30 w look=20,0 lmb");
        Assert.Equal(0f, Scene.Yaw, 3);
        Assert.Equal(before, Position);
        Assert.DoesNotContain("shot", Sounds());

        Run("1 esc");
        Assert.False(Scene.PausePanel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.True(player.CameraController.enabled && player.Combat.enabled);
        Run("10 look=20,0");
        Assert.Equal(20f, Scene.Yaw, 3);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void WalkingSprintingAndCrouchingReachTheirSpeeds(bool legacy)
    {
        Load(legacy);
        Land();
        Assert.True(Scene.Grounded);
        Assert.Equal(0f, Position.y, 2);
        Assert.Equal(new[] { "land" }, Sounds());

        Run("90 w");
        Assert.Equal(6.5f, Scene.Speed, 3);
        Run("90 w shift");
        Assert.Equal(9.5f, Scene.Speed, 3);
        // One frame of plain walking comes before crouch is held, and crouch speed is checked
        // after 300 frames.
        Run("1 w", "300 w ctrl");
        Assert.Equal(3f, Scene.Speed, 3);
        Assert.True(Scene.Crouching);
        // Crouching shrinks the capsule from 2 to 1.05 and lowers the camera from 1.6 to about
        // 0.8. Releasing restores both while the player stays grounded at 0.
        Assert.Equal(1.05f, Scene.PlayerObject.GetComponent<CapsuleCollider>().height, 3);
        Assert.InRange(Scene.Camera.localPosition.y, 0.75f, 0.85f);
        Run("300");
        Assert.Equal(2f, Scene.PlayerObject.GetComponent<CapsuleCollider>().height, 3);
        Assert.Equal(1.6f, Scene.Camera.localPosition.y, 2);
        Assert.True(Scene.Grounded);
        Assert.Equal(0f, Position.y, 2);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void WallsStopThePlayerAndCorridorFloorsCarryIt(bool legacy)
    {
        Load(legacy);
        Land();

        Face(90f);
        Run("300 w");
        // Facing +X, the player stops at 37: the room's 37.5 edge less half a metre, the capsule
        // stub's default radius.
        Assert.Equal(37f, Position.x, 2);
        Face(270f);
        Run("400 w");
        // Facing -X, the player leaves through the exit past the room's 33.5 edge and keeps height
        // 0, so the corridor floor holds it up.
        Assert.True(Position.x < 31f, $"stopped at {Position}");
        Assert.True(Scene.Grounded);
        Assert.Equal(0f, Position.y, 2);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void AJumpRisesAboutItsHeightAndTheWheelJumpsToo(bool legacy)
    {
        Load(legacy);
        Land();

        float top = 0f;
        for (int i = 0; i < 200; i++)
        {
            Run(i == 0 ? "1 space" : "1");
            // The peak height is tracked frame by frame over 200 single-frame runs, with space
            // pressed only on the first.
            top = Mathf.Max(top, Position.y);
        }
        Assert.InRange(top, 1.3f, 1.5f);
        Assert.True(Scene.Grounded);
        Assert.Equal(new[] { "land", "jump", "land" }, Sounds());

        // One wheel step followed by 30 idle frames is enough to lift the player above 0.5 m.
        Run("1 scroll=1", "30");
        Assert.True(Position.y > 0.5f);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void ASlideStartsAt15SlowsEndsAndHasACooldown(bool legacy)
    {
        Load(legacy);
        Land();
        Face(270f);

        Run("60 w shift", "1 w shift ctrl");
        Assert.True(Scene.Sliding);
        // The private slide speed is read from whichever rig the load created: the movement
        // component if present, otherwise the legacy rig.
        Assert.Equal(15f, GameScene.Get<float>(Scene.Movement ?? (object)Scene.LegacyRig, "slideCurrentSpeed"));
        Run("30 w shift ctrl");
        Assert.InRange(Scene.Speed, 9.6f, 14.9f);
        // A local z angle of 356 to 358 is a camera roll of 2 to 4 degrees while sliding.
        Assert.InRange(Scene.Camera.localEulerAngles.z, 356f, 358f);
        Run("300 w shift ctrl");
        Assert.False(Scene.Sliding);
        Assert.True(Scene.Crouching);
        Assert.Equal(3f, Scene.Speed, 3);

        // Ctrl pressed again right after a slide ends does not start one; after 120 more frames of
        // sprinting it does, which shows the cooldown.
        Run("1 w shift", "1 w shift ctrl");
        Assert.False(Scene.Sliding);
        Run("120 w shift", "1 w shift ctrl");
        Assert.True(Scene.Sliding);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void JumpsKeepTheSpeedOfASlideAndOfTheLanding(bool legacy)
    {
        Load(legacy);
        Land();
        Face(270f);

        Run("60 w shift", "1 w shift ctrl", "10 w shift ctrl", "1 w shift ctrl space", "30 w");
        float slideSpeed = GameScene.Get<float>(Scene.Movement ?? (object)Scene.LegacyRig, "slideCurrentSpeed");
        Assert.InRange(slideSpeed, 12f, 15f);
        Assert.False(Scene.Sliding || Scene.Grounded);
        // Jumping out of a slide keeps the slide's speed in the air instead of dropping to walk
        // speed.
        Assert.Equal(slideSpeed, Scene.Speed, 2);

        // The wheel queues a jump every frame, so each landing jumps again without friction.
        Run("400 w scroll=1");
        Assert.Equal(slideSpeed, Scene.Speed, 2);
        // One jump is from the slide; the wheel adds two more. Plain walking after that brings
        // friction back and loses more than 1 unit of speed.
        Assert.Equal(3, Sounds().Count(s => s == "jump"));
        Run("300 w");
        Assert.True(Scene.Speed < slideSpeed - 1f);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void AirStrafingWithTheViewTurningGainsSpeed(bool legacy)
    {
        Load(legacy);
        Land();
        Face(270f);

        Run("90 w", "1 w space", "6 w");
        float before = Scene.Speed;
        // Strafing right while turning the view in the air must add more than 1 unit of speed over
        // the speed just after takeoff.
        Run("90 d look=10,0");
        Assert.False(Scene.Grounded);
        Assert.True(Scene.Speed > before + 1f, $"{before} -> {Scene.Speed}");
    }

    [Theory, InlineData(false), InlineData(true)]
    public void HeldFireShootsEvery012sAndFourShotsRemoveTheTarget(bool legacy)
    {
        Load(legacy);
        Land();
        ParticleSystem flash = Scene.Camera.GetComponentsInChildren<ParticleSystem>().Single();

        Run("1 lmb");
        // Each hit takes 25 health: 100 gives 75, three hits leave 25, and the fourth removes the
        // target.
        Assert.Equal(75f, GameScene.Get<float>(Scene.Target, "health"));
        Assert.True(flash.isPlaying);
        Run("110 lmb");
        Assert.Equal(3, Sounds().Count(s => s == "shot"));
        Assert.Equal(25f, GameScene.Get<float>(Scene.Target, "health"));
        Run("1 lmb");
        Assert.True(Scene.Target == null);
        Run("188 lmb");
        Assert.Equal(9, Sounds().Count(s => s == "shot"));
        // Nine shots pitch the camera up by 1.2 degrees each, reaching -10.8.
        Assert.Equal(-9 * 1.2f, Scene.Pitch, 3);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void WithoutAutomaticFireAHeldButtonFiresOnce(bool legacy)
    {
        // Automatic fire is switched off on the combat part of whichever rig this run uses.
        Load(legacy, s => GameScene.Set(legacy ? s.LegacyRig : s.PlayerObject.GetComponent<PlayerCombat>(), "isAutomatic", false));
        Land();

        Run("300 lmb");
        Assert.Single(Sounds(), s => s == "shot");
        // Releasing for one frame and pressing again fires the second shot.
        Run("1", "1 lmb");
        Assert.Equal(2, Sounds().Count(s => s == "shot"));
    }

    [Theory, InlineData(false), InlineData(true)]
    public void AShotPushesTheCrateAndAWallHitLeavesAnImpactFor3s(bool legacy)
    {
        Load(legacy);
        Land();

        // The crate's centre is 1.2 m right, 1.3 m down and 1.5 m ahead of the camera.
        Face((float)(System.Math.Atan2(1.2, 1.5) * 180 / System.Math.PI), (float)(System.Math.Atan2(1.3, System.Math.Sqrt(1.2 * 1.2 + 1.5 * 1.5)) * 180 / System.Math.PI));
        Run("1 lmb");
        Assert.Equal(new Vector3(0f, 0f, 5f), Scene.Crate.linearVelocity);
        // The crate takes the shot, so the target behind it keeps full health.
        Assert.Equal(100f, GameScene.Get<float>(Scene.Target, "health"));

        Run("40");
        Face(90f);
        Run("1 lmb");
        GameObject impact = EngineLoop.SceneObjects.Last(o => o.name == "Impact(Clone)");
        // The impact sits on the start room's +X wall at x 37.5.
        Assert.Equal(37.5f, impact.transform.position.x, 2);
        Run("880");
        Assert.NotNull(impact);
        Run("30");
        // The impact still exists after 880 frames and is gone 30 frames later, bracketing the end
        // of its 3 s life.
        Assert.True(impact == null);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void FootstepsPlayOnTheGroundOnlyAndLouderWhenSprinting(bool legacy)
    {
        Load(legacy);
        Land();
        Face(270f);

        Run("120 w");
        var walk = Scene.Audio.Played.Where(p => p.clip.name.StartsWith("footstep")).ToList();
        Assert.NotEmpty(walk);
        Assert.All(walk, p => Assert.Equal(0.4f, p.volume));
        Assert.All(walk, p => Assert.InRange(p.pitch, 0.9f, 1.1f));
        int count = Scene.Audio.Played.Count;
        Run("120 w shift");
        // Every footstep played while sprinting is at 0.6 volume, against 0.4 when walking.
        Assert.All(Scene.Audio.Played.Skip(count), p => Assert.Equal(0.6f, p.volume));
        Assert.NotEmpty(Sounds(count));

        Run("1 w shift ctrl", "2 w shift ctrl space", "100 w");
        // Apart from footsteps, the slide and the jump are the only sounds, in that order.
        Assert.Equal(new[] { "slide", "jump" }, Sounds(count).Where(s => !s.StartsWith("footstep")).ToArray());
        count = Scene.Audio.Played.Count;
        Run("60 w");
        Assert.False(Scene.Grounded);
        // While the player is airborne, no sound of any kind plays, footsteps included.
        Assert.Empty(Sounds(count));
    }
}
