using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part for one boss stage. It builds the stage as its scene would, builds it
/// again whenever the scene reloads, and runs the frames while the player walks, jumps and holds the
/// left mouse button at the boss. Usage: [Boss] [seconds], default Mang2 for 60 s.
/// </summary>
internal static class Program
{
    private const float FrameTime = 0.02f;

    private static int Main(string[] args)
    {
        string bossName = args.Length > 0 ? args[0] : "Mang2";
        float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 60f;
        if (Array.IndexOf(Stage.BossNames, bossName) < 0)
        {
            Console.Error.WriteLine($"Unknown boss '{bossName}'. Known bosses: {string.Join(", ", Stage.BossNames)}");
            return 2;
        }

        SceneManager.sceneLoaded += (scene, mode) => Stage.Build(bossName);
        Stage.Build(bossName);
        StandIn.PressMouse(0);
        for (int frame = 0; frame * FrameTime < seconds; frame++)
        {
            PressKeys(frame * FrameTime);
            StandIn.Step(FrameTime);
        }

        Console.WriteLine($"Player health: {Stage.HealthText.text}");
        Console.WriteLine($"Boss defeated: {(Stage.Boss.activeSelf ? "no" : "yes")}");
        return 0;
    }

    /// <summary>Walks right, then left, jumps every 3 s (with Ctrl every third time), high-jumps every 10 s, and aims at the boss.</summary>
    private static void PressKeys(float time)
    {
        Hold(KeyCode.D, time % 4f < 1f);
        Hold(KeyCode.A, time % 4f >= 2f && time % 4f < 3f);
        Hold(KeyCode.Space, time % 3f < FrameTime);
        Hold(KeyCode.LeftControl, time % 9f >= 5.9f && time % 9f < 6.1f);
        Hold(KeyCode.LeftShift, time % 10f >= 5f && time % 10f < 5f + FrameTime);
        if (Camera.main != null && Stage.Boss.activeSelf)
            StandIn.MoveMouse(Camera.main.WorldToScreenPoint(Stage.Boss.transform.position));
    }

    private static void Hold(KeyCode key, bool down)
    {
        if (down) StandIn.Press(key);
        else StandIn.Release(key);
    }
}
