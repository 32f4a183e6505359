// Stand-in for the Unity engine: the player loop. The host (the example's scene) calls Step to
// run one frame and Reset to start from an empty scene; neither is part of the engine's own API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float due, bool timed)> destroyQueue = new List<(Object, float, bool)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static float fixedTimeLeft;

        public static int FrameCount { get; private set; }

        /// <summary>
        /// Every live game object, in the order they were made.
        /// </summary>
        public static IReadOnlyList<GameObject> SceneObjects => Objects;

        /// <summary>
        /// Unloads the scene (OnDisable and OnDestroy run) and puts the engine's static state back
        /// to how a new start finds it.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.Where(o => o.transform.parent == null).ToList()) go.DestroyNow();
            Objects.Clear();
            Components.Clear();
            Coroutines.Clear();
            destroyQueue.Clear();
            fixedTimeLeft = 0f;
            FrameCount = 0;
            Time.Reset();
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 1;
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            PlayerPrefs.Reload();
            Gizmos.Drawn.Clear();
            GUI.Labels.Clear();
            InputSystem.InputSystem.Reset();
        }

        /// <summary>
        /// One frame: Start for new behaviours, fixed steps with physics on scaled time, input,
        /// Update, coroutines, gizmos, OnGUI, then the destructions that are due.
        /// </summary>
        public static void Step()
        {
            FrameCount++;
            float frame = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Time.deltaTime = frame * Time.timeScale;
            Time.time += Time.deltaTime;

            RunStarts();
            fixedTimeLeft += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (fixedTimeLeft >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedTimeLeft -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;

            InputSystem.InputSystem.Update();
            SendAll("Update");
            StepCoroutines();
            SendAll("LateUpdate");
            Gizmos.Drawn.Clear();
            SendAll("OnDrawGizmos", false);
            GUI.Labels.Clear();
            SendAll("OnGUI");
            InputSystem.InputSystem.EndFrame();
            DestroyDue();
        }

        internal static void ScheduleDestroy(Object target, float due, bool timed) => destroyQueue.Add((target, due, timed));

        private static void DestroyDue()
        {
            foreach (var entry in destroyQueue.ToList())
            {
                if (entry.timed && entry.due > Time.time) continue;
                destroyQueue.Remove(entry);
                entry.target.DestroyNow();
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.Live && !mb.Started && !mb.destroyed)
                {
                    mb.Started = true;
                    Send(mb, "Start");
                }
            }
        }

        private static List<MonoBehaviour> Behaviours() => Components.OfType<MonoBehaviour>().ToList();

        private static void SendAll(string message, bool needsStart = true)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.Live && !mb.destroyed && (mb.Started || !needsStart)) Send(mb, message);
            }
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine c in Coroutines.ToList())
            {
                if (c.StartFrame == FrameCount) continue;
                if (c.Owner.destroyed || !c.Owner.gameObject.activeInHierarchy || !c.Routine.MoveNext())
                {
                    Coroutines.Remove(c);
                }
            }
        }

        /// <summary>
        /// First activation runs OnValidate (the scene's fields are set by then) and Awake; an
        /// enabled behaviour then gets OnEnable.
        /// </summary>
        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.Awoken)
            {
                mb.Awoken = true;
                Send(mb, "OnValidate");
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.Live && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.Live = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Sleep(MonoBehaviour mb)
        {
            if (!mb.Live) return;
            mb.Live = false;
            Send(mb, "OnDisable");
        }

        /// <summary>
        /// Calls the named message on the behaviour when its class or a base class declares it,
        /// public or not. An exception is logged and the frame goes on, as in the engine.
        /// </summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo method = FindMessage(mb.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            }
            messages[(type, message)] = found;
            return found;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float time { get; internal set; }

        internal static void Reset()
        {
            deltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            time = 0f;
        }
    }
}
