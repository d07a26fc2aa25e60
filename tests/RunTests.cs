/*
 * Drives the level frame by frame with simulated key presses and checks the run timer, jumps,
 * attacks, wall slides, the deadly block and a switch from outside, through the player's
 * rigidbody, velocity, animator and two private fields read by reflection. Each test begins with
 * Game.Load, and most then tap jump, which the first test shows starts the run. Keys are held with
 * InputSystem.Press and Release while EngineLoop.Frame or Frames advances time. Game.Until runs
 * frames until a condition holds and returns whether it held, within an optional frame limit. A
 * level reload is detected by GameController.instance changing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class RunTests
{
    [Fact]
    public void RunFromSpawnBreaksEveryTargetAndShowsTheFinishTime()
    {
        Game.Load(training: true);
        // Snapped to the ground with a gap of six shell radii.
        Assert.Equal(0.86f, Game.Player.rb2d.position.y, 3);

        // The first jump starts the run, and the target counter reads x03 before any target is
        // broken.
        Game.Tap(Game.Jump);
        Assert.True(GameController.instance.gameStarted);
        Assert.Equal("x03", Game.Text("Canvas/Targets"));
        Game.BreakAllTargets();

        Assert.Empty(GameObject.FindGameObjectsWithTag("Target"));
        Assert.NotNull(GameObject.Find("FX_death(Clone)"));
        Assert.NotNull(Game.Find("Canvas/Success"));
        string finish = Game.Text("Canvas/Success/Description");
        // Time.time is read in the same frame the last target broke, so the success text must
        // already be written by then, counted from gameStartTime.
        Assert.Equal(Globals.formatTime(Time.time - GameController.instance.gameStartTime, false), finish);
        // Two digits each for minutes, seconds and hundredths, and the run must finish in under
        // ten seconds.
        Assert.Matches(@"^00:0\d\.\d\d$", finish);
        // The counter is checked only after one more frame has run.
        EngineLoop.Frame();
        Assert.Equal("x00", Game.Text("Canvas/Targets"));

        // The run has stopped: the timer and the player stay where it ended.
        string timer = Game.Text("Canvas/Timer");
        Vector2 end = Game.Player.rb2d.position;
        // Holding right for thirty frames would move a running player and advance the timer, so
        // unchanged values show that the run has ended.
        InputSystem.Press(Game.Right);
        EngineLoop.Frames(30);
        Assert.Equal(timer, Game.Text("Canvas/Timer"));
        Assert.Equal(end, Game.Player.rb2d.position);
    }

    [Fact]
    public void FormatTimeFloorsTheHundredths()
    {
        // 83.456 s is 1 min 23.456 s, and flooring gives 23.45 rather than 23.46; 0.009 s floors
        // to 00.00.
        Assert.Equal("01:23.45", Globals.formatTime(83.456f, false));
        Assert.Equal("00:00.00", Globals.formatTime(0.009f, false));
    }

    /// <summary>
    /// Loads a fresh level and starts the run, then holds jump for exactly heldFrames of 60 frames,
    /// because the release comes before frame heldFrames runs, and returns the peak height above
    /// the start. A value of 60 or more is never released.
    /// </summary>
    static float HighestJump(int heldFrames)
    {
        Game.Load();
        Game.Tap(Game.Jump);
        float start = Game.Player.rb2d.position.y, highest = start;
        InputSystem.Press(Game.Jump);
        for (int i = 0; i < 60; i++)
        {
            if (i == heldFrames) InputSystem.Release(Game.Jump);
            EngineLoop.Frame();
            highest = Mathf.Max(highest, Game.Player.rb2d.position.y);
        }
        return highest - start;
    }

    [Fact]
    public void HeldJumpRisesHigherThanATap()
    {
        float full = HighestJump(30), shortJump = HighestJump(1);

        Assert.True(shortJump > 0.5f, "short jump " + shortJump);
        // The tap must still lift more than 0.5, and holding must more than double that height.
        Assert.True(full > 2 * shortJump, "full " + full + " short " + shortJump);
    }

    [Fact]
    public void DoubleJumpIsSpentUntilLanding()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        for (int landing = 0; landing < 2; landing++)
        {
            // Each pass waits until the player is back on the ground, settles for 10 frames, holds
            // jump for 12 frames and waits for the fall. The second pass shows that landing gives
            // back the air jump.
            Game.Until(() => Game.Player.rb2d.position.y < 0.82f);
            EngineLoop.Frames(10);
            Game.Tap(Game.Jump, 12);
            Game.Until(() => Game.Player.velocity.y < 0);
            Game.Tap(Game.Jump);
            Assert.True(Game.Player.velocity.y > 15);
            Game.Until(() => Game.Player.velocity.y < 0);
            Game.Tap(Game.Jump);
            // A third press while falling must not push the player up again.
            Assert.True(Game.Player.velocity.y < 0);
        }
    }

    [Fact]
    public void AttackDuringTheJumpSquatComesOutWhenTheJumpLeaves()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        EngineLoop.Frames(60);
        Animator animator = Game.Player.GetCharacterAnimator();
        // Jump is held for one frame so the squat is under way when the attack is tapped.
        InputSystem.Press(Game.Jump);
        EngineLoop.Frame();
        Game.Tap(Game.Attack);
        Assert.False(animator.GetBool("isAttacking"));

        // The attack waits for the squat to end, then comes out within 10 frames of the rise, as
        // the aerial side attack.
        Assert.True(Game.Until(() => Game.Player.velocity.y > 0, 10));
        Assert.True(animator.GetBool("isAttacking"));
        Assert.Equal((int)PlayerAttacks.SideAir, animator.GetInteger("CurrentAttack"));
    }

    [Fact]
    public void JumpBufferedDuringAnAttackSquatsOnce()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        EngineLoop.Frames(10);
        // squatFrame is a private nullable float that is null while the player is not squatting.
        System.Reflection.FieldInfo squat = typeof(Player).GetField("squatFrame", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Game.Tap(Game.Attack);
        EngineLoop.Frames(2);
        InputSystem.Press(Game.Jump);
        float? first = null;
        // Runs at most 20 frames, or until the player rises. The first non-null squat value is
        // kept, and any later non-null value must equal it, so the jump held through the attack
        // starts one squat rather than restarting it.
        for (int i = 0; i < 20 && Game.Player.velocity.y <= 0; i++)
        {
            EngineLoop.Frame();
            float? now = (float?)squat.GetValue(Game.Player);
            first = first ?? now;
            Assert.True(now == null || now == first, "squat restarted at frame " + i);
        }
        Assert.NotNull(first);
        Assert.True(Game.Player.velocity.y > 0);
    }

    [Fact]
    public void HoldingTowardTheWallSlidesDownItAndJumpPushesAway()
    {
        const string Left = "<Keyboard>/leftArrow";
        Game.Load();
        Game.Tap(Game.Jump);
        InputSystem.Press(Left);
        // Holding left carries the player past x -5.55, beside the wall.
        Assert.True(Game.Until(() => Game.Player.rb2d.position.x < -5.55f));
        Game.Tap(Game.Jump, 3);
        System.Reflection.FieldInfo hugging = typeof(Player).GetField("wallHugging", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // wallHugging is a private bool and must turn true within 30 frames of the short jump.
        Assert.True(Game.Until(() => (bool)hugging.GetValue(Game.Player), 30));
        Game.Until(() => Game.Player.velocity.y < 0);
        for (int i = 0; i < 20; i++)
        {
            EngineLoop.Frame();
            Assert.True((bool)hugging.GetValue(Game.Player), "step " + i);
        }
        // After the peak, the player must stay on the wall for all 20 frames while falling slower
        // than 3.
        Assert.True(Game.Player.velocity.y > -3, "fall " + Game.Player.velocity.y);

        Game.Tap(Game.Jump);
        // A jump from the left wall must send the player right, away from it.
        Assert.True(Game.Player.velocity.x > 0, "jump " + Game.Player.velocity);
    }

    [Fact]
    public void TouchingTheDeadlyBlockReloadsTheLevel()
    {
        Game.Load();
        GameController first = GameController.instance;
        Game.Tap(Game.Jump);
        // x 27 at ground height sets the player next to the deadly block, and holding right walks
        // into it.
        Game.Player.rb2d.position = new Vector2(27, 0.81f);
        InputSystem.Press(Game.Right);

        // A different GameController instance means the level has been reloaded.
        Assert.True(Game.Until(() => GameController.instance != first, 200));
        EngineLoop.Frame();
        // One frame after the reload, the new player stands at its spawn height and the run is not
        // started.
        Assert.Equal(0.86f, Game.Player.rb2d.position.y, 3);
        Assert.False(GameController.instance.gameStarted);
    }

    [Fact]
    public void AttackOnASwitchAddsItsPushOnce()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        // x 16.8 sets the player next to the FlowerSwitch, and the 5 frames let it settle.
        Game.Player.rb2d.position = new Vector2(16.8f, 0.81f);
        EngineLoop.Frames(5);
        FlowerSwitch flower = Object.FindObjectOfType<FlowerSwitch>();

        Game.Tap(Game.Attack);
        Assert.True(Game.Until(() => flower.activated, 10));
        // The first hit activates the switch within 10 frames and pushes the player left faster
        // than 15.
        Assert.True(Game.Player.velocity.x < -15);

        // Waits until the push has died out and the player is back on the ground, then hits the
        // switch from the same spot.
        Game.Until(() => Game.Player.velocity.x == 0 && Game.Player.rb2d.position.y < 0.9f);
        Game.Player.rb2d.position = new Vector2(16.8f, 0.81f);
        Game.Tap(Game.Attack);
        EngineLoop.Frames(12);
        // The already activated switch must give no second push.
        Assert.Equal(0, Game.Player.velocity.x);
    }
}
