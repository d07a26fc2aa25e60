/*
 * Checks menu and training features of the game by clicking and tapping through the Game helper.
 * The tests cover choosing a character and a level from the main menu, button highlight colours,
 * the tutorial and objective screens, and the training options on the pause screen: teleport and
 * restart, invincible targets, infinite dash and infinite meter. The last test goes back to the
 * main menu. Training switches are toggled by sending their handler messages directly to the
 * objects.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// The colour of a character's background image, which shows whether that village is the chosen
    /// one.
    /// </summary>
    static Color Background(string village) { return Game.Find("Canvas/Character_" + village + "/characterBg").GetComponent<Image>().color; }

    [Fact]
    public void ChosenCharacterAndLevelStartThatLevelWithThatVillage()
    {
        // With no village set beforehand, the second click must win: sulimo becomes current and
        // turns white while wilwar does not.
        Game.Load("MainMenu", village: null);
        Game.Click("Canvas/Character_wilwar");
        Game.Click("Canvas/Character_sulimo");
        Assert.Equal("sulimo", Globals.Instance.currentVillage);
        Assert.Equal(Color.white, Background("sulimo"));
        Assert.NotEqual(Color.white, Background("wilwar"));
        Game.Find("MainMenu").SendMessage("onTrainingChanged", true);

        // Play before any level is picked leaves the main menu loaded.
        Game.Click("Canvas/Play");
        EngineLoop.Frame();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Game.Click("Canvas/Level_Level1");
        Assert.True(Game.Find("Canvas/Level_Level1/selectCircle").GetComponent<Image>().enabled);
        // Two frames let the level scene load before it is checked.
        Game.Click("Canvas/Play");
        EngineLoop.Frames(2);

        Assert.Equal(Scenes.Level, SceneManager.GetActiveScene().name);
        Assert.Equal("sulimoCharacterSprite", Game.Player.characterSprite.name);
        Assert.True(Game.Player.characterSprite.activeSelf);
        Assert.True(Globals.Instance.isTraining);
    }

    [Fact]
    public void DefaultButtonDarkensItsTextOnHighlight()
    {
        Game.Load("MainMenu");
        DefaultButton play = Game.Find("Canvas/Play").GetComponent<DefaultButton>();

        play.OnPointerEnter();
        Assert.Equal(new Color(0.03f, 0.03f, 0.03f), play.text.color);
        play.OnPointerExit();
        Assert.Equal(Color.white, play.text.color);
    }

    [Fact]
    public void TutorialShowsOnceInTheVillageColourAndJumpClosesIt()
    {
        Game.Load(village: "wilwar", tutorial: true);
        // The title takes the village's colour; its art is shown, and the objective stays hidden
        // until the tutorial closes.
        Assert.Equal("VOUS JOUEZ POUR <color=\"#C3E255\"> WILWAR</color> ! ", Game.Text("Tutorial/Bg/CenterTuto/Title"));
        Assert.NotNull(Game.Find("art_container/wilwar_bg"));
        Assert.Null(Game.Find("Canvas/Objective"));

        // The first jump only closes the tutorial and shows the objective, so the run has not
        // started yet; the second jump, after the tutorial is reopened and closed, starts it.
        Game.Tap(Game.Jump);
        Assert.Null(Game.Find("Canvas/Tutorial"));
        Assert.NotNull(Game.Find("Canvas/Objective"));
        Assert.False(GameController.instance.gameStarted);
        Game.Click("Canvas/Objective/TutorialButton");
        Game.Click("Canvas/Tutorial/Close");
        Assert.Null(Game.Find("Canvas/Tutorial"));

        Game.Tap(Game.Jump);
        Assert.True(GameController.instance.gameStarted);
        // After an F4 reload the tutorial does not come back, so it shows only once.
        Game.Tap("<Keyboard>/f4");
        EngineLoop.Frame();
        Assert.Null(Game.Find("Canvas/Tutorial"));
    }

    [Fact]
    public void TrainingRestartRespawnsAtTheTeleportPoint()
    {
        Game.Load(training: true);
        Game.Tap(Game.Jump);
        Game.Tap(Game.Pause);
        Assert.NotNull(Game.Find("Canvas/Pause/TrainingOptions"));

        Game.Click("Canvas/Pause/TrainingOptions/Teleport_checkpoint");
        // Teleport puts the body exactly at (12, 3); after restart, x stays 12 and y is 0.86 to
        // three decimals.
        Assert.Equal(new Vector2(12, 3), Game.Player.rb2d.position);
        Game.Click("Canvas/Pause/Restart");
        EngineLoop.Frames(2);

        Assert.Equal(12, Game.Player.rb2d.position.x);
        Assert.Equal(0.86f, Game.Player.rb2d.position.y, 3);
    }

    [Fact]
    public void InvincibleTargetsHideForTwoSeconds()
    {
        Game.Load(training: true);
        Game.Find("GameController").SendMessage("onInvincibleTargetChanged", true);
        Game.Tap(Game.Jump);
        Game.Walk(8);
        Game.Tap(Game.Attack);
        EngineLoop.Frames(5);

        // The leftmost target is the one reached after an eight-frame walk; it stays hidden, with
        // collider and first child off, and comes back after 120 more frames.
        Target target = Object.FindObjectsOfType<Target>().OrderBy(t => t.transform.position.x).First();
        Assert.False(target.GetComponent<CapsuleCollider2D>().enabled);
        Assert.False(target.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("x03", Game.Text("Canvas/Targets"));
        EngineLoop.Frames(120);
        Assert.True(target.GetComponent<CapsuleCollider2D>().enabled);
        Assert.True(target.transform.GetChild(0).gameObject.activeSelf);
    }

    /// <summary>
    /// Jump starts the run; holding Jump for 12 frames then tapping C twice tries two dashes in the
    /// air, and each dash leaves one FX_dash clone among untagged objects.
    /// </summary>
    static int AirDashes(bool infiniteDash)
    {
        Game.Load(training: true);
        Game.Find("GameController").SendMessage("onInfiniteDashChanged", infiniteDash);
        Game.Tap(Game.Jump);
        EngineLoop.Frames(10);
        Game.Tap(Game.Jump, 12);
        Game.Tap("<Keyboard>/c");
        Game.Tap("<Keyboard>/c");
        return GameObject.FindGameObjectsWithTag("Untagged").Count(go => go.name == "FX_dash(Clone)");
    }

    [Fact]
    public void InfiniteDashAndMeterInTraining()
    {
        // Without infinite dash only one air dash happens; with it, both do.
        Assert.Equal(1, AirDashes(false));
        Assert.Equal(2, AirDashes(true));

        Game.Find("GameController").SendMessage("onInfiniteMeterChanged", true);
        float meter = Game.Player.GetShineMeter();
        InputSystem.Press("<Keyboard>/v");
        EngineLoop.Frames(30);
        // Holding V for 30 frames keeps the player Shining while the meter stays at its starting
        // value.
        Assert.Equal(PhysicsBehaviour.States.Shining, Game.Player.getPhysicState());
        Assert.Equal(meter, Game.Player.GetShineMeter());
    }

    [Fact]
    public void BackToMenuLoadsTheMainMenu()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        Game.Tap(Game.Pause);
        Game.Click("Canvas/Pause/Menu");
        EngineLoop.Frame();

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // == is used instead of Assert.Null, so the check goes through the Object equality
        // operator, which in Unity reports a destroyed object as null.
        Assert.True(GameController.instance == null);
    }
}
