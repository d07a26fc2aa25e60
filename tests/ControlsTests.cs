/*
 * Drives the pause and controls screens through the Game helper, the way a player would.
 * OpenControls loads the level and starts a run with Jump, because Pause does nothing before a
 * run. It then pauses and clicks through to the controls screen. Column then reads the rows of one
 * device column. The tests check one row per binding, rebinds saved to PlayerPrefs that survive a
 * restart, the right-stick choice cycling, pause freezing time, and F4 reloading the level.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ControlsTests
{
    /// <summary>
    /// Any replacement action asset is set before the first input, so the rows are built from it;
    /// one more frame is run after the click before anything is read.
    /// </summary>
    static void OpenControls(InputActionAsset actions = null)
    {
        Game.Load();
        if (actions != null) GameController.instance.controlsScreen.GetComponent<ControlsMenu>().inputActionList = actions;
        Game.Tap(Game.Jump);
        Game.Tap(Game.Pause);
        Game.Click("Canvas/Pause/ControlsButton");
        EngineLoop.Frame();
    }

    /// <summary>
    /// Rows come back in child order; "action" picks each row's action label and any other value
    /// picks its input label.
    /// </summary>
    static string[] Column(string container, string text)
    {
        return Game.Find("Canvas/Controls/" + container).GetComponentsInChildren<ControlRebindElement>().Select(row => text == "action" ? row.actionText.text : row.inputText.text).ToArray();
    }

    [Fact]
    public void ControlsScreenHasOneRowPerBindingInItsDeviceColumn()
    {
        OpenControls();

        Assert.Equal(new[] { "Saut", "Attaques", "Dash", "Surcharge", "Pause" }, Column("Clavier", "action"));
        Assert.Equal(new[] { "SPACE", "X", "C", "V", "ESCAPE" }, Column("Clavier", "input"));
        Assert.Equal(new[] { "BUTTONSOUTH", "BUTTONWEST", "BUTTONEAST", "RIGHTSHOULDER", "START" }, Column("Manette", "input"));
        Assert.Equal(-120, Game.Find("Canvas/Controls/Clavier").transform.GetChild(2).GetComponent<RectTransform>().anchoredPosition.y);
        Assert.Equal("Attaque", Game.Text("Canvas/Controls/RightStickRow/Input"));
    }

    [Fact]
    public void RebindIsSavedAndTheReloadedLevelStartsOnTheNewKey()
    {
        OpenControls();
        // The Attaques row is left for the Saut row before any key: only the Saut row takes the key.
        Game.Click("Canvas/Controls/Clavier/ControlRow(Clone)#2");
        Game.Click("Canvas/Controls/Clavier/ControlRow(Clone)");
        // While the Saut row waits for a key, its input label is empty.
        Assert.Equal("", Game.Text("Canvas/Controls/Clavier/ControlRow(Clone)/Input"));

        Game.Tap("<Keyboard>/k");
        Assert.Equal(new[] { "K", "X" }, Column("Clavier", "input").Take(2));
        // Keys are the action name and the index in that action's binding list, so only Jump/0 is
        // written and the abandoned Attaques row leaves no key.
        Assert.Equal("/Keyboard/k", PlayerPrefs.GetString("Jump/0"));
        Assert.False(PlayerPrefs.HasKey("Attack/0"));
        Assert.NotEqual(InputActionPhase.Disabled, GameController.instance.inputActionList["Attack"].phase);

        // Restart then two frames gives a new level: space no longer starts the run, while K, the
        // saved binding, does.
        Game.Click("Canvas/Pause/Restart");
        EngineLoop.Frames(2);
        Game.Tap(Game.Jump);
        Assert.False(GameController.instance.gameStarted);
        Game.Tap("<Keyboard>/k");
        Assert.True(GameController.instance.gameStarted);
    }

    [Fact]
    public void RebindOfASecondKeyboardRowChangesThatBindingOnly()
    {
        JsonNode json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayerControls.inputactions")));
        // The appended binding is Jump's third (space 0, buttonSouth 1, upArrow 2), yet it is the
        // second Clavier row, since that column lists keyboard bindings only; hence the saved key
        // is Jump/2.
        json["maps"][0]["bindings"].AsArray().Add(new JsonObject { ["action"] = "Jump", ["path"] = "<Keyboard>/upArrow", ["groups"] = "Keyboard&Mouse" });
        InputActionAsset actions = InputActionAsset.FromJson(json.ToJsonString());
        OpenControls(actions);
        Assert.Equal(new[] { "SPACE", "UPARROW", "X" }, Column("Clavier", "input").Take(3));

        Game.Click("Canvas/Controls/Clavier/ControlRow(Clone)#2");
        Game.Tap("<Keyboard>/k");
        Assert.Equal(new[] { "SPACE", "K", "X" }, Column("Clavier", "input").Take(3));
        Assert.Equal("/Keyboard/k", PlayerPrefs.GetString("Jump/2"));
        // The gamepad binding between them keeps its path; only index 2 gets the new one.
        Assert.Equal(new[] { "<Keyboard>/space", "<Gamepad>/buttonSouth", "<Keyboard>/k" }, actions["Jump"].bindings.Select(b => b.effectivePath));
    }

    [Fact]
    public void RightStickRowCyclesAndWraps()
    {
        OpenControls();
        // The first test shows the row starting at Attaque; three clicks go Surcharge, Dash, then
        // wrap back to Attaque, which is also the value left in PlayerPrefs.
        string[] labels = new string[3];
        for (int i = 0; i < 3; i++)
        {
            Game.Click("Canvas/Controls/RightStickRow");
            labels[i] = Game.Text("Canvas/Controls/RightStickRow/Input");
        }

        Assert.Equal(new[] { "Surcharge", "Dash", "Attaque" }, labels);
        Assert.Equal((int)RightStickAction.Attack, PlayerPrefs.GetInt(RightStickActionHelper.PREF_NAME));
    }

    [Fact]
    public void PauseTogglesThePauseScreenAndTimeOnlyDuringARun()
    {
        Game.Load();
        Game.Tap(Game.Pause);
        Assert.Null(Game.Find("Canvas/Pause"));

        Game.Tap(Game.Jump);
        Game.Tap(Game.Pause);
        Assert.NotNull(Game.Find("Canvas/Pause"));
        Assert.Null(Game.Find("Canvas/Pause/TrainingOptions"));
        Assert.Equal(0f, Time.timeScale);
        // With timeScale 0, ten frames must leave the body exactly where it was.
        Vector2 position = Game.Player.rb2d.position;
        EngineLoop.Frames(10);
        Assert.Equal(position, Game.Player.rb2d.position);

        Game.Tap(Game.Pause);
        Assert.Null(Game.Find("Canvas/Pause"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void F4ReloadsTheLevelDuringARun()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        GameController first = GameController.instance;

        Game.Tap("<Keyboard>/f4");

        // A reload gives a new GameController whose run has not started.
        Assert.NotSame(first, GameController.instance);
        Assert.False(GameController.instance.gameStarted);
    }
}
