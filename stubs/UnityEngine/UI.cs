// Stand-in for the Unity engine: the immediate GUI, UnityEvent and the UI widgets the game's
// settings panel and fader use. Nothing is drawn; labels of the last frame are kept.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>
        /// The labels drawn in the last frame's OnGUI pass.
        /// </summary>
        public static readonly List<(string text, Color color)> Labels = new List<(string, Color)>();

        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add((text, style.normal.textColor));
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// Its value stays within minValue and maxValue; setting it fires onValueChanged when it
    /// changes.
    /// </summary>
    public class Slider : MonoBehaviour
    {
        private float minimum;
        private float maximum = 1f;
        private float current;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float minValue
        {
            get => minimum;
            set
            {
                minimum = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get => maximum;
            set
            {
                maximum = value;
                Set(current, true);
            }
        }

        public float value
        {
            get => current;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, minimum, maximum);
            if (clamped == current) return;
            current = clamped;
            if (notify) onValueChanged.Invoke(current);
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = "";

        /// <summary>
        /// Fired with the text when the user finishes editing.
        /// </summary>
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();

        public void SetTextWithoutNotify(string input) => text = input;
    }
}
