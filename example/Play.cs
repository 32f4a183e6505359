using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Plays the scene from lines of input: a number of frames, then what is held during them, e.g.
/// "30 w shift", "10 look=5,0", "1 scroll=1", "5 lmb", "1 esc", "1 sens=0.5", "1 slider=0.3".
/// After each line it reports what the player sees and is.
/// </summary>
public sealed class Play
{
    private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
    {
        ["w"] = "w", ["a"] = "a", ["s"] = "s", ["d"] = "d", ["space"] = "space",
        ["shift"] = "leftShift", ["ctrl"] = "leftCtrl", ["esc"] = "escape",
    };

    private readonly GameScene scene;
    private int soundsSeen;
    private float targetHealth;
    private bool targetGone;
    private float crateSpeed;

    public Play(GameScene scene)
    {
        this.scene = scene;
        targetHealth = scene.Target == null ? 0f : GameScene.Get<float>(scene.Target, "health");
    }

    /// <summary>
    /// Runs one line; blank lines and lines starting with # give null.
    /// </summary>
    public string Run(string line)
    {
        string[] words = line.Split(' ', '\t').Where(w => w.Length > 0).ToArray();
        if (words.Length == 0 || words[0].StartsWith("#")) return null;

        bool counted = int.TryParse(words[0], out int frames);
        if (!counted) frames = 1;
        var held = new HashSet<string>();
        Vector2 look = Vector2.zero;
        Vector2 scroll = Vector2.zero;
        bool settingsChanged = false;
        foreach (string word in words.Skip(counted ? 1 : 0))
        {
            string[] pair = word.Split('=', 2);
            switch (pair[0])
            {
                case "lmb":
                    held.Add("lmb");
                    break;
                case "look":
                    string[] xy = pair[1].Split(',');
                    look = new Vector2(Number(xy[0]), Number(xy[1]));
                    break;
                case "scroll":
                    scroll = new Vector2(0f, Number(pair[1]));
                    break;
                case "sens":
                    scene.Field.text = pair[1];
                    scene.Field.onEndEdit.Invoke(pair[1]);
                    settingsChanged = true;
                    break;
                case "slider":
                    scene.Slider.value = Number(pair[1]);
                    settingsChanged = true;
                    break;
                default:
                    if (!Keys.ContainsKey(word)) return $"unknown word '{word}'";
                    held.Add(Keys[word]);
                    break;
            }
        }

        for (int i = 0; i < frames; i++)
        {
            foreach (string key in Keys.Values) InputState.Change(Keyboard.current[key], held.Contains(key));
            InputState.Change(Mouse.current.leftButton, held.Contains("lmb"));
            InputState.Change(Mouse.current.delta, look);
            InputState.Change(Mouse.current.scroll, scroll);
            EngineLoop.Step();
        }
        return Report(settingsChanged);
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private string Report(bool settingsChanged)
    {
        var s = new StringBuilder();
        s.Append($"pos {scene.PlayerObject.transform.position} yaw {scene.Yaw:F1} pitch {scene.Pitch:F1} speed {scene.Speed:F1}");
        if (scene.Grounded) s.Append(" grounded");
        if (scene.Sliding) s.Append(" sliding");
        if (scene.Crouching) s.Append(" crouching");
        if (scene.PausePanel != null) s.Append(scene.PausePanel.activeSelf ? " | menu open" : " | menu closed");
        foreach (var (text, color) in GUI.Labels) s.Append($" | HUD \"{text}\" {ColorName(color)}");

        var played = scene.Audio.Played.Skip(soundsSeen).Select(p => p.clip.name).ToList();
        soundsSeen = scene.Audio.Played.Count;
        if (played.Count > 0) s.Append(" | sounds " + string.Join(", ", played));

        if (scene.Target == null && !targetGone && scene.Floor?.Start != null)
        {
            targetGone = true;
            s.Append(" | target gone");
        }
        else if (scene.Target != null && GameScene.Get<float>(scene.Target, "health") != targetHealth)
        {
            targetHealth = GameScene.Get<float>(scene.Target, "health");
            s.Append($" | target {targetHealth:F0}");
        }
        float speed = scene.Crate == null ? 0f : scene.Crate.linearVelocity.magnitude;
        if (Mathf.Abs(speed - crateSpeed) > 0.01f)
        {
            crateSpeed = speed;
            s.Append($" | crate {speed:F1} m/s");
        }
        if (settingsChanged) s.Append($" | field {scene.Field.text}");
        return s.ToString();
    }

    private static string ColorName(Color c) =>
        c == Color.white ? "white" : c == Color.yellow ? "yellow" : c == Color.green ? "green" : c.ToString();
}
