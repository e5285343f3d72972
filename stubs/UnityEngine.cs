// Stand-in for the Unity engine: not the engine, only the members that the game's scripts, the
// example and the tests call, plus Player, a small driver for the engine's own part (lifecycle
// messages, fixed frames, Invoke, pause and resume).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        static bool Alive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Unlike Unity, which destroys objects at the end of the frame and then calls OnDestroy,
        /// this stub marks the object destroyed at once and sends only OnDisable.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var component in go.components)
                    Destroy(component);
                go.destroyed = true;
            }
            else if (obj is Component component && !component.destroyed)
            {
                component.destroyed = true;
                Player.Drop(component);
            }
        }

        // There are no scene loads here, so every object already outlives them.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public string name;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Unlike Unity, setting this sends no OnEnable or OnDisable to the object's components;
        /// only the flag changes.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Player.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// A method that no component has is skipped silently here, while Unity's default logs an
        /// error for a message with no receiver.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in gameObject.components.ToList())
                Player.Call(component, methodName);
        }
    }

    public class MonoBehaviour : Component
    {
        public void Invoke(string methodName, float time)
        {
            if (!destroyed)
                Player.Schedule(this, methodName, time);
        }
    }

    /// <summary>
    /// The engine's part that no script calls: sends the lifecycle messages, steps fixed frames and
    /// fires the Invokes that fall due.
    /// </summary>
    public static class Player
    {
        static readonly List<Component> live = new List<Component>();
        static readonly List<(MonoBehaviour target, string method, double due)> invokes =
            new List<(MonoBehaviour, string, double)>();
        static double time;

        /// <summary>
        /// As in Unity, Awake and OnEnable run inside AddComponent, but this stub never sends
        /// Start.
        /// </summary>
        internal static void Add(Component component)
        {
            live.Add(component);
            Call(component, "Awake");
            if (!component.destroyed)
                Call(component, "OnEnable");
        }

        internal static void Drop(Component component)
        {
            Call(component, "OnDisable");
            live.Remove(component);
            invokes.RemoveAll(invoke => ReferenceEquals(invoke.target, component));
        }

        internal static void Schedule(MonoBehaviour target, string method, float seconds)
        {
            invokes.Add((target, method, time + seconds));
        }

        internal static void Call(Component component, string method, params object[] args)
        {
            component.GetType()
                .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, args);
        }

        public static void Run(float seconds)
        {
            for (int frame = (int)Math.Round(seconds / Time.fixedDeltaTime); frame > 0; frame--)
            {
                time += Time.fixedDeltaTime;
                foreach (var invoke in invokes.Where(i => i.due <= time).OrderBy(i => i.due).ToList())
                {
                    invokes.Remove(invoke);
                    Call(invoke.target, invoke.method);
                }
                Send("FixedUpdate");
                Send("Update");
            }
        }

        public static void Pause(bool paused)
        {
            Send("OnApplicationPause", paused);
        }

        static void Send(string method, params object[] args)
        {
            foreach (var component in live.ToList())
                if (!component.destroyed)
                    Call(component, method, args);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime
        {
            // This is fixed at Unity's default of 0.02 s with no setter, while Unity lets it be
            // changed.
            get { return 0.02f; }
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            // This gives the machine name, not Unity's device identifier.
            get { return Environment.MachineName; }
        }
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void DeleteAll()
        {
            values.Clear();
        }
    }

    public static class AudioListener
    {
        public static bool pause;
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName)
        {
            Debug.Log("Analytics/ " + customEventName);
        }
    }
}
