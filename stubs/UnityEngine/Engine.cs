// Stand-in for the Unity engine: settings, logging, saved preferences, randomness, rendering
// components and the attributes the game's scripts use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>
        /// A float in [0, 1].
        /// </summary>
        public static float value => (float)generator.Next(0, 16777217) / 16777216f;

        /// <summary>
        /// An int from min up to but not including max; min when the range is empty.
        /// </summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        public static float Range(float min, float max) => min + (max - min) * value;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    /// <summary>
    /// Values live in memory; Save writes them to PlayerPrefs.txt in the working folder, which the
    /// next start reads.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, float> values;

        private static Dictionary<string, float> Values => values ??= Load();

        private static Dictionary<string, float> Load()
        {
            var loaded = new Dictionary<string, float>();
            if (!File.Exists(FileName)) return loaded;
            foreach (string line in File.ReadAllLines(FileName))
            {
                int eq = line.LastIndexOf('=');
                if (eq > 0 && float.TryParse(line.Substring(eq + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                    loaded[line.Substring(0, eq)] = v;
            }
            return loaded;
        }

        internal static void Reload() => values = null;

        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out float v) ? v : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void Save() =>
            File.WriteAllLines(FileName, Values.Select(p => p.Key + "=" + p.Value.ToString("R", CultureInfo.InvariantCulture)));
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first active, enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => EngineLoop.Components.OfType<Camera>()
            .FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");
    }

    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum LightType { Spot, Directional, Point, Area }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public struct LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Ground" };

        public int value;

        /// <summary>
        /// The engine's built-in layers and the project's layer Ground (6); -1 for any other name.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    /// <summary>
    /// Keeps what the last OnDrawGizmos pass drew.
    /// </summary>
    public static class Gizmos
    {
        public static readonly List<(string shape, Vector3 a, Vector3 b, Color color)> Drawn = new List<(string, Vector3, Vector3, Color)>();

        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size) => Drawn.Add(("cube", center, size, color));
        public static void DrawLine(Vector3 from, Vector3 to) => Drawn.Add(("line", from, to, color));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(params Type[] types)
        {
            Types = types;
        }

        internal Type[] Types { get; }
    }
}
