using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static, as in the engine, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads a fresh example scene, seeded, with no saved preferences.
/// </summary>
public abstract class SceneTest
{
    protected GameScene Scene;
    protected Play Play;

    protected SceneTest()
    {
        File.Delete("PlayerPrefs.txt");
    }

    protected void Load(bool legacy = false, Action<GameScene> beforeStart = null, int seed = GameScene.DefaultSeed)
    {
        Scene = GameScene.Build(legacy, seed);
        beforeStart?.Invoke(Scene);
        Scene.Start();
        Play = new Play(Scene);
    }

    protected void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Play.Run(line);
        }
    }

    /// <summary>
    /// Lets the dropped player fall and land on the start room.
    /// </summary>
    protected void Land() => Run("250");

    /// <summary>
    /// Turns the body to the given yaw with one frame of mouse movement (sensitivity 0.1).
    /// </summary>
    protected void Face(float yaw, float pitch = 0f)
    {
        float turn = ((yaw - Scene.Yaw) % 360f + 540f) % 360f - 180f;
        Run(string.Format(CultureInfo.InvariantCulture, "1 look={0},{1}", turn / 0.1f, (Scene.Pitch - pitch) / 0.1f));
    }

    protected string[] Sounds(int from = 0) => Scene.Audio.Played.Skip(from).Select(p => p.clip.name).ToArray();

    protected static string Captured(Action action)
    {
        var writer = new StringWriter();
        TextWriter before = Console.Out;
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(before);
        }
        return writer.ToString();
    }
}
