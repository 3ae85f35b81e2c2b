using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is static: one test at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scene with a fresh save, catching what the console shows (speaker, logs).
/// </summary>
public abstract class SceneTest
{
    protected readonly StringWriter output = new StringWriter();
    protected readonly Host host;

    protected SceneTest()
    {
        Console.SetOut(output);
        PlayerPrefs.DeleteAll();
        host = new Host();
    }

    protected GameScene Scene => host.scene;
    protected string Screen => host.Render();
    protected Vector3 PlayerPosition => Scene.player.transform.position;

    protected void Do(params string[] commands)
    {
        foreach (string command in commands)
            host.Execute(command);
    }

    protected void StartLevel() => Do("play", "ok");

    protected void OpenDesk() => Do("walk 1 0 0.6", "e");

    /// <summary>Steps through the cameras until the thief is in sight; returns that camera's index.</summary>
    protected int FindThief()
    {
        int index = 0;
        while (!Screen.Contains("thief IN SIGHT"))
        {
            Assert.True(index < Scene.map.ObservableRoomNames.Count, "no camera shows the thief");
            Do("next");
            index++;
        }
        return index;
    }

    /// <summary>Opens the desk, finds the thief and clicks its room: the control room is map room 1.</summary>
    protected void WinRound()
    {
        OpenDesk();
        int thief = FindThief();
        Do("guess", "room " + (thief + 2));
    }

    protected int Count(string text) => output.ToString().Split(text).Length - 1;
}
