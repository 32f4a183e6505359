// Stand-in for the Unity engine: the input system. The host sets device state (InputState.Change),
// the frame loop updates every enabled action once a frame before Update, and mouse movement and
// scroll last one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        protected InputControl(string path)
        {
            this.path = path;
        }

        public string path { get; }

        internal abstract Vector2 Read();
    }

    public class AxisControl : InputControl
    {
        internal float Value;

        public AxisControl(string path) : base(path)
        {
        }

        public float ReadValue() => Value;

        internal override Vector2 Read() => new Vector2(Value, 0f);
    }

    public class ButtonControl : AxisControl
    {
        private bool pressedLastFrame;

        public ButtonControl(string path) : base(path)
        {
        }

        public bool isPressed => Value >= 0.5f;

        /// <summary>
        /// True only in the frame the press happened.
        /// </summary>
        public bool wasPressedThisFrame { get; private set; }

        internal void Update()
        {
            wasPressedThisFrame = isPressed && !pressedLastFrame;
            pressedLastFrame = isPressed;
        }
    }

    public class Vector2Control : InputControl
    {
        public Vector2Control(string path) : base(path)
        {
            x = new AxisControl(path + "/x");
            y = new AxisControl(path + "/y");
        }

        public AxisControl x { get; }
        public AxisControl y { get; }

        public Vector2 ReadValue() => new Vector2(x.Value, y.Value);

        internal override Vector2 Read() => ReadValue();
    }

    public abstract class InputDevice
    {
        internal readonly Dictionary<string, InputControl> Controls = new Dictionary<string, InputControl>();

        protected T Add<T>(T control) where T : InputControl
        {
            Controls[control.path] = control;
            return control;
        }
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// The keyboard is never null in this stub, whereas Unity's Keyboard.current is null while
        /// no keyboard is present.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();

        public Keyboard()
        {
            // Only these eight keys exist in this stub, whereas a real keyboard device has a
            // control for every key, so any other name given to the indexer throws here.
            foreach (string key in new[] { "w", "a", "s", "d", "space", "leftShift", "leftCtrl", "escape" })
            {
                Add(new ButtonControl("<Keyboard>/" + key));
            }
        }

        /// <summary>
        /// A key by its control name, e.g. "space" or "leftShift".
        /// </summary>
        public ButtonControl this[string key] => (ButtonControl)Controls["<Keyboard>/" + key];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public Mouse()
        {
            delta = Add(new Vector2Control("<Mouse>/delta"));
            scroll = Add(new Vector2Control("<Mouse>/scroll"));
            leftButton = Add(new ButtonControl("<Mouse>/leftButton"));
        }

        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
    }

    public static class InputState
    {
        public static void Change(ButtonControl control, bool pressed) => control.Value = pressed ? 1f : 0f;

        public static void Change(Vector2Control control, Vector2 value)
        {
            control.x.Value = value.x;
            control.y.Value = value.y;
        }
    }

    public enum InputActionType { Value, Button, PassThrough }

    public class InputAction
    {
        private readonly List<string> bindings = new List<string>();
        private readonly Dictionary<string, string> composite = new Dictionary<string, string>();
        private Vector2 value;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) bindings.Add(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// A 2D vector from four buttons (parts Up, Down, Left, Right), normalized.
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string compositeName) => new CompositeSyntax(this);

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputSystem.Enabled.Add(this);
        }

        /// <summary>
        /// A disabled action reads zero and fires nothing.
        /// </summary>
        public void Disable()
        {
            // Disabling fires no canceled callback in this stub, even for an action in progress,
            // whereas Unity cancels an action that is in progress when it is disabled.
            enabled = false;
            value = Vector2.zero;
            InputSystem.Enabled.Remove(this);
        }

        public T ReadValue<T>() where T : struct
        {
            object result = typeof(T) == typeof(Vector2) ? value : (object)value.x;
            return (T)result;
        }

        public bool IsPressed() => enabled && value.magnitude >= 0.5f;

        private Vector2 Sample()
        {
            if (composite.Count > 0)
            {
                float Part(string part) => composite.TryGetValue(part, out string path) ? Control(path).Read().x : 0f;
                Vector2 v = new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down"));
                return v.magnitude > 1f ? v / v.magnitude : v;
            }
            Vector2 best = Vector2.zero;
            foreach (string path in bindings)
            {
                Vector2 v = Control(path).Read();
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }

        private static InputControl Control(string path)
        {
            // Any path that does not start with "<Mouse>" is looked up on the keyboard, and a path
            // with no control there throws; Unity instead leaves such a binding without controls.
            InputDevice device = path.StartsWith("<Mouse>") ? Mouse.current : Keyboard.current;
            return device.Controls[path];
        }

        /// <summary>
        /// A button fires started and performed on press and canceled on release; a value fires
        /// started when it leaves zero, performed on each change and canceled back at zero.
        /// </summary>
        internal void Update()
        {
            Vector2 before = value;
            value = Sample();
            var context = new CallbackContext(this);
            if (type == InputActionType.Button)
            {
                bool was = before.magnitude >= 0.5f;
                bool now = value.magnitude >= 0.5f;
                if (now && !was)
                {
                    started?.Invoke(context);
                    performed?.Invoke(context);
                }
                else if (!now && was)
                {
                    canceled?.Invoke(context);
                }
                return;
            }
            // PassThrough actions take this Value path in this stub and so also get started and
            // canceled, whereas Unity fires only performed for pass-through actions.
            if (value == before) return;
            if (before == Vector2.zero) started?.Invoke(context);
            if (value == Vector2.zero) canceled?.Invoke(context);
            else performed?.Invoke(context);
        }

        public struct CompositeSyntax
        {
            private readonly InputAction action;

            internal CompositeSyntax(InputAction action)
            {
                this.action = action;
            }

            public CompositeSyntax With(string part, string path)
            {
                action.composite[part] = path;
                return this;
            }
        }

        public readonly struct CallbackContext
        {
            internal CallbackContext(InputAction action)
            {
                this.action = action;
            }

            public InputAction action { get; }
        }
    }

    public static class InputSystem
    {
        internal static readonly List<InputAction> Enabled = new List<InputAction>();

        internal static void Reset()
        {
            Enabled.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }

        internal static void Update()
        {
            foreach (InputDevice device in new InputDevice[] { Keyboard.current, Mouse.current })
            {
                foreach (ButtonControl button in device.Controls.Values.OfType<ButtonControl>()) button.Update();
            }
            foreach (InputAction action in Enabled.ToList()) action.Update();
        }

        internal static void EndFrame()
        {
            InputState.Change(Mouse.current.delta, Vector2.zero);
            InputState.Change(Mouse.current.scroll, Vector2.zero);
        }
    }
}
