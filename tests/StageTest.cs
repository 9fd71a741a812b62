using System;
using System.IO;
using _01.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a fresh world (the stand-in's static state), with a fixed random seed and the console captured.</summary>
public abstract class StageTest : IDisposable
{
    private readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();

    protected StageTest()
    {
        StandIn.Reset();
        UnityEngine.Random.InitState(7);
        Console.SetOut(log);
    }

    public void Dispose() => Console.SetOut(console);

    protected static void Run(float seconds) => StandIn.Run(seconds);

    /// <summary>Steps until the condition holds, at most the given seconds; returns whether it held.</summary>
    protected static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            if (condition()) return true;
            StandIn.Step(0.02f);
        }
        return condition();
    }

    protected static BoxCollider2D Ground(float y = -6f) =>
        Stage.Block("Ground", "Ground", LayerMask.NameToLayer("Ground"), new Vector3(0f, y, 0f), new Vector2(40f, 1f));

    /// <summary>The stage's player, standing on ground, with the given max health.</summary>
    protected static Player NewPlayer(Vector3 position, int maxHealth = 100)
    {
        Ground(position.y - 1f);
        Player player = Stage.Player(position);
        StandIn.SetField(player, "maxHealth", maxHealth);
        return player;
    }

    /// <summary>The player's health as its HUD slider shows it.</summary>
    protected static float Health => UnityEngine.Object.FindAnyObjectByType<Slider>().value;

    protected static GameObject Named(string name) =>
        Array.Find(UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None), o => o.name == name);

    protected static GameObject[] Active(string name) =>
        Array.FindAll(UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None), o => o.name == name);

    protected static int CountActive(string name) => Active(name).Length;

    /// <summary>Whether a dialog shows the line (a copy of the dialog template, which holds a line of its own).</summary>
    protected static bool Says(string line) =>
        Array.Exists(UnityEngine.Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsInactive.Exclude, FindObjectsSortMode.None),
            t => t.text == line && t.name.EndsWith("(Clone)"));
}
