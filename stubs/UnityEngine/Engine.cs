// Stand-in for Unity (UnityEngine): the player loop, Time, Input, Debug and Application. The
// Engine class is the stand-in's own: the host calls Engine.Step() to run one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        //The running scene
        public static IEnumerable<GameObject> Objects => objects;

        //A new, empty scene at time 0
        public static void Reset()
        {
            objects.Clear();
            invokes.Clear();
            coroutines.Clear();
            Physics.touching.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            Input.Set(new string[0], new Dictionary<string, float>());
            Input.EndFrame();
            Application.loadedLevelName = null;
        }

        //Takes the object and its children out of the running scene (destroyed, or kept as a prefab)
        public static void Unload(GameObject gameObject)
        {
            foreach (GameObject g in gameObject.SelfAndChildren()) { objects.Remove(g); }
        }

        internal static T[] Live<T>() where T : class =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        private static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => b.enabled && b.started)) { behaviour.Call(message); }
        }

        //One frame in Unity's order
        public static void Step()
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            Send("FixedUpdate");
            Physics.Simulate();
            Send("Update");
            foreach (var invoke in invokes.Where(i => i.at <= Time.time).ToArray())
            {
                invokes.Remove(invoke);
                invoke.owner.Call(invoke.method);
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.frame < Time.frameCount && coroutine.resumeAt <= Time.time &&
                    coroutine.owner.gameObject.activeInHierarchy && !coroutine.Resume())
                {
                    coroutines.Remove(coroutine);
                }
            }
            Send("LateUpdate");
            foreach (Animator animator in Live<Animator>().Where(a => a.enabled)) { animator.Advance(Time.deltaTime); }
            Time.time += Time.deltaTime;
            Time.frameCount++;
            Input.EndFrame();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 s in this stub, unlike Unity, where deltaTime is the length of the last
        /// frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode { Space, Alpha1, Alpha2, C, E, G, S, W, X, LeftShift, Mouse0, Mouse1, Mouse2 }

    public static class Input
    {
        private static HashSet<string> held = new HashSet<string>(), heldLastFrame = new HashSet<string>();
        private static Dictionary<string, float> axes = new Dictionary<string, float>();

        //Stand-in only: what the host holds from now on, keys and buttons by name, and the axes
        public static void Set(IEnumerable<string> names, IDictionary<string, float> axisValues)
        {
            held = new HashSet<string>(names);
            axes = new Dictionary<string, float>(axisValues);
        }

        internal static void EndFrame() => heldLastFrame = new HashSet<string>(held);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetKey(KeyCode key) => held.Contains(key.ToString());

        //Down on the first frame it is held
        public static bool GetKeyDown(KeyCode key) => GetKey(key) && !heldLastFrame.Contains(key.ToString());
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        //Stand-in only: the level last asked for
        public static string loadedLevelName { get; internal set; }

        /// <summary>
        /// Only records the name in this stub; Unity loads that scene.
        /// </summary>
        public static void LoadLevel(string name) => loadedLevelName = name;
    }
}
