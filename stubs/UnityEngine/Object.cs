// Stand-in for the Unity engine: objects, game objects and components, with the engine's
// lifetime rules (destroyed objects compare equal to null, destruction waits for the frame's end).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, position, rotation, parent);

        private static T Clone<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // Only a GameObject can be cloned in this stub, whereas Unity also accepts a
            // component, clones its whole object and returns the copy's matching component.
            if (!(original is GameObject source)) throw new ArgumentException("Instantiate takes a GameObject");

            GameObject copy = CopyTree(source);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActiveInternal(source.activeSelf);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Copies the object, its components' own fields and its children, inactive.
        /// </summary>
        private static GameObject CopyTree(GameObject source)
        {
            var copy = new GameObject(source.name, false);
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.Components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                // Every writable field is copied, private and non-serialized ones included, and
                // references to objects inside the source tree still point at the source. Unity
                // copies serialized fields only and points references within the cloned hierarchy
                // at the copies.
                foreach (FieldInfo f in GameFields(c.GetType())) f.SetValue(clone, f.GetValue(c));
                if (c is Behaviour b) ((Behaviour)clone).EnabledSelf = b.enabled;
                copy.Attach(clone);
            }
            foreach (Transform child in source.transform.Children)
            {
                GameObject childCopy = CopyTree(child.gameObject);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.SetActiveInternal(child.gameObject.activeSelf);
            }
            return copy;
        }

        /// <summary>
        /// The fields a component's own class declares, leaving out the engine's bookkeeping.
        /// </summary>
        private static IEnumerable<FieldInfo> GameFields(Type type)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly) yield return f;
                }
            }
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>
        /// Destruction happens at the end of the frame, or once t seconds of game time have passed.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj is null) return;
            EngineLoop.ScheduleDestroy(obj, Time.time + t, t > 0f);
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            activeSelfValue = active;
            Attach(new Transform());
            EngineLoop.Objects.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal IReadOnlyList<Component> Components => components;

        internal void Attach(Component c)
        {
            c.Owner = this;
            components.Add(c);
            if (c is Transform t) transform = t;
            EngineLoop.Components.Add(c);
        }

        internal void Detach(Component c) => components.Remove(c);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds what the type requires first, then calls Reset as the editor does, and wakes the
        /// component at once when the object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in require.Types)
                {
                    if (GetComponent(needed) == null) AddComponent(needed);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb)
            {
                EngineLoop.Send(mb, "Reset");
                if (activeInHierarchy) EngineLoop.Wake(mb);
            }
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.Children) Collect(child, found, includeInactive);
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            SetActiveInternal(value);
        }

        internal void SetActiveInternal(bool value)
        {
            activeSelfValue = value;
            if (value)
            {
                if (activeInHierarchy) WakeTree(transform);
            }
            else
            {
                SleepTree(transform);
            }
        }

        private static void WakeTree(Transform t)
        {
            if (!t.gameObject.activeSelf) return;
            foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList()) EngineLoop.Wake(mb);
            foreach (Transform child in t.Children.ToList()) WakeTree(child);
        }

        private static void SleepTree(Transform t)
        {
            foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList()) EngineLoop.Sleep(mb);
            foreach (Transform child in t.Children.ToList()) SleepTree(child);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.Children.ToList()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToList()) c.DestroyNow();
            transform.SetParent(null, true);
            transform.destroyed = true;
            EngineLoop.Components.Remove(transform);
            EngineLoop.Objects.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;

        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;

        public override string name
        {
            get => Owner.name;
            set => Owner.name = value;
        }

        public T GetComponent<T>() => Owner.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => Owner.TryGetComponent(out component);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            // A Transform is skipped silently in this stub, whereas Unity logs an error that
            // destroying the transform is not allowed.
            if (destroyed || this is Transform) return;
            if (this is MonoBehaviour mb)
            {
                EngineLoop.Sleep(mb);
                if (mb.Awoken) EngineLoop.Send(mb, "OnDestroy");
            }
            Owner.Detach(this);
            EngineLoop.Components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        internal bool EnabledSelf = true;

        public bool enabled
        {
            get => EnabledSelf;
            set
            {
                if (EnabledSelf == value) return;
                EnabledSelf = value;
                if (this is MonoBehaviour mb)
                {
                    if (value && Owner.activeInHierarchy && mb.Awoken) EngineLoop.Wake(mb);
                    else if (!value) EngineLoop.Sleep(mb);
                }
            }
        }

        public bool isActiveAndEnabled => EnabledSelf && Owner.activeInHierarchy;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal System.Collections.IEnumerator Routine;
        internal int StartFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool Live;
        internal bool Started;

        /// <summary>
        /// Runs the routine up to its first yield now, then one step a frame after Update.
        /// </summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            // The routine starts even on an inactive object or a disabled component in this stub,
            // whereas Unity refuses to start a coroutine when the game object is inactive.
            var c = new Coroutine { Owner = this, Routine = routine, StartFrame = EngineLoop.FrameCount };
            if (routine.MoveNext()) EngineLoop.Coroutines.Add(c);
            return c;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The new instance is named after its type here, whereas Unity's CreateInstance leaves the
        /// name empty.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }
}
