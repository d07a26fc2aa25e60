/*
 * Runs levels against a local EventServer that records each body it receives in Scores and Pets,
 * and checks what the game sends when a run ends or a pet is made. It also checks how the success
 * screen reflects the server's answer or its absence. Game.UntilAnswered runs frames until a
 * condition holds and returns whether it did, within an optional frame limit.
 */
using System.Linq;
using System.Text.Json;
using EventServerStandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ScoreTests
{
    [Fact]
    public void FinishedRunSendsTheScoreAndShowsTheMedalOfTheAnswer()
    {
        using EventServer server = new EventServer(Program.FreePort(), 100000, 50000, 1000, 10);
        Game.Load(village: "ulmo", url: server.Url);
        Globals.Instance.externalId = "player-7";
        // Jump is pressed for one frame so the run starts at a known frame, recorded as start, and
        // BreakAllTargets returns the frame the run ends.
        InputSystem.Press(Game.Jump);
        EngineLoop.Frame();
        int start = Time.frameCount;
        InputSystem.Release(Game.Jump);
        EngineLoop.Frame();
        int end = Game.BreakAllTargets();

        Assert.True(Game.UntilAnswered(() => Game.Find("Canvas/Success/Medal") != null));
        using JsonDocument json = JsonDocument.Parse(Assert.Single(server.Scores));
        JsonElement score = json.RootElement;
        // The score body must have exactly these keys, in this order.
        Assert.Equal(new[] { "externalid", "time", "village", "mapid", "replay", "gameversion" }, score.EnumerateObject().Select(p => p.Name));
        Assert.Equal("player-7", score.GetProperty("externalid").GetString());
        Assert.Equal("ulmo", score.GetProperty("village").GetString());
        Assert.Equal(1, score.GetProperty("mapid").GetInt32());
        Assert.Equal("5.0", score.GetProperty("gameversion").GetString());
        string finish = Game.Text("Canvas/Success/Description");
        // time is in hundredths of a second, taken from the success text: for "00:07.42", 7 * 100
        // + 42 = 742. The minutes field is not counted.
        Assert.Equal(int.Parse(finish.Substring(3, 2)) * 100 + int.Parse(finish.Substring(6, 2)), score.GetProperty("time").GetInt32());
        string[] frames = score.GetProperty("replay").GetString().Split('/');
        // The replay holds one '/'-separated record per frame between start and end, less one.
        Assert.Equal(end - start - 1, frames.Length);
        // Each record is a digit from 0 to 7 and two integers, then 16.666, with '|' between them.
        Assert.All(frames, frame => Assert.Matches(@"^[0-7]\|\d+\|\d+\|16\.666$", frame));
        Assert.Contains("0|2000|1000|16.666", frames);
        Assert.Contains("4|1000|1000|16.666", frames);
        // The medal text is the one chosen from the server's answer to this score.
        Assert.Equal("Bravo, ce score vaut une médaille d'or !", Game.Text("Canvas/Success/Medal"));
    }

    [Fact]
    public void UnreachableServerIsLoggedAndShowsNoMedal()
    {
        // Nothing listens on the freshly chosen port, so the score request fails to connect.
        Game.Load(url: "http://127.0.0.1:" + Program.FreePort());
        Game.Tap(Game.Jump);
        Game.BreakAllTargets();

        Assert.True(Game.UntilAnswered(() => Game.Logs.Contains("Cannot connect to destination host")));
        Assert.Null(Game.Find("Canvas/Success/Medal"));
    }

    [Fact]
    public void TrainingRunSendsNothing()
    {
        using EventServer server = new EventServer(Program.FreePort());
        Game.Load(training: true, url: server.Url);
        Game.Tap(Game.Jump);
        Game.BreakAllTargets();
        // Up to 50 frames are given for a score to arrive, and none may.
        Game.UntilAnswered(() => server.Scores.Length > 0, 50);

        Assert.Empty(server.Scores);
        Assert.True(Game.Find("Canvas/Success/TrainingText").GetComponent<UnityEngine.UI.Text>().enabled);
    }

    [Fact]
    public void PettingSendsOnceAndTheSuccessScreenShowsIt()
    {
        using EventServer server = new EventServer(Program.FreePort());
        Game.Load(url: server.Url);
        Globals.Instance.externalId = "player-7";
        Game.Tap(Game.Jump);
        // Two walks from x 13 must still send only one pet.
        for (int pass = 0; pass < 2; pass++)
        {
            Game.Player.rb2d.position = new Vector2(13, 0.81f);
            Game.Walk(12);
        }

        Assert.True(Game.UntilAnswered(() => Game.Logs.Contains("received: pet received")));
        // Game.Load was given no village here, and the body carries anar.
        Assert.Equal("{\"externalId\":\"player-7\",\"gameversion\":\"5.0\",\"village\":\"anar\"}", Assert.Single(server.Pets));
        Game.Player.rb2d.position = new Vector2(0, 0.81f);
        Game.BreakAllTargets();
        // The pet made earlier in the run is shown on the success screen.
        Assert.True(Game.Find("Canvas/Success/PetText").GetComponent<UnityEngine.UI.Text>().enabled);
    }
}
