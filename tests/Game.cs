using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scenes on the engine stand-in, as the host program does.
/// </summary>
static class Game
{
    public const string Jump = "<Keyboard>/space", Attack = "<Keyboard>/x", Right = "<Keyboard>/rightArrow", Pause = "<Keyboard>/escape";
    public static readonly List<string> Logs = new List<string>();

    static Game()
    {
        Application.logMessageReceived += (message, stack, type) => Logs.Add(message);
    }

    public static void Load(string scene = Scenes.Level, string village = "anar", bool training = false, bool tutorial = false, string url = null)
    {
        EngineLoop.Reset();
        Logs.Clear();
        // Unity resets the scripts' statics when play starts.
        typeof(MusicBehaviour).GetField("AudioBegin", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Scenes.Register();
        Globals.Instance.currentVillage = village;
        Globals.Instance.isTraining = training;
        Globals.Instance.showTutorial = tutorial;
        Globals.Instance.HENS_URL = url;
        EngineLoop.LoadScene(scene);
        EngineLoop.Frame();
    }

    public static Player Player { get { return UnityEngine.Object.FindObjectOfType<Player>(); } }

    public static GameObject Find(string path) { return GameObject.Find(path); }

    public static string Text(string path) { return Find(path).GetComponent<Text>().text; }

    public static void Tap(string control, int frames = 1) { Program.Tap(control, frames); }

    public static void Click(string path) { Program.Click(path); }

    public static bool Until(Func<bool> condition, int frames = 600)
    {
        for (int i = 0; i < frames && !condition(); i++) EngineLoop.Frame();
        return condition();
    }

    /// <summary>Frames in real time, for web requests to come back.</summary>
    public static bool UntilAnswered(Func<bool> condition, int frames = 500)
    {
        for (int i = 0; i < frames && !condition(); i++)
        {
            EngineLoop.Frame();
            Thread.Sleep(10);
        }
        return condition();
    }

    /// <summary>Holds right for some frames, then waits for the player to stop.</summary>
    public static void Walk(int frames)
    {
        InputSystem.Press(Right);
        EngineLoop.Frames(frames);
        InputSystem.Release(Right);
        Until(() => Player.velocity.x == 0);
    }

    /// <summary>Walks right and attacks the three targets; returns the frame that broke the last one.</summary>
    public static int BreakAllTargets()
    {
        foreach (int frames in new[] { 8, 12, 12 })
        {
            Walk(frames);
            int left = GameObject.FindGameObjectsWithTag("Target").Length;
            InputSystem.Press(Attack);
            Until(() => GameObject.FindGameObjectsWithTag("Target").Length < left, 15);
            InputSystem.Release(Attack);
            if (left == 1) break;
            EngineLoop.Frames(15);
        }
        return Time.frameCount;
    }
}
