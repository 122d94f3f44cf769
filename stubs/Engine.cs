// Stand-in for the Unity engine: objects, components, the frame loop and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Video;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Takes effect at once and only unregisters the behaviours and coroutines of the object
        /// itself. Unity instead destroys the object at the end of the frame and takes its children
        /// with it.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Remove(obj);

        /// <summary>
        /// Does nothing; Engine.Reset forgets every object regardless, unlike Unity, which keeps
        /// such objects when another scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Sends no OnEnable or OnDisable and stops no coroutines, unlike Unity, where deactivating
        /// an object stops the coroutines of its behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Console.WriteLine($"[{name}] {(value ? "on" : "off")}");
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Engine.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Run();
            if (!coroutine.done) Engine.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    /// <summary>
    /// A routine and the nested routines it yields; it waits on what the innermost one yielded last.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object wait;
        private float resumeTime;
        private int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal void Run()
        {
            while (routines.Count > 0)
            {
                IEnumerator routine = routines.Peek();
                if (!routine.MoveNext()) { routines.Pop(); continue; }
                if (routine.Current is IEnumerator nested) { routines.Push(nested); continue; }
                wait = routine.Current;
                frame = Time.frameCount;
                if (wait is WaitForSeconds seconds) resumeTime = Time.time + seconds.seconds;
                return;
            }
            done = true;
        }

        internal bool Ready(bool endOfFrame) => wait switch
        {
            WaitForEndOfFrame => endOfFrame,
            Coroutine other => other.done,
            _ when endOfFrame => false,
            WaitForSeconds => Time.time >= resumeTime,
            WaitUntil until => until.predicate(),
            _ => frame < Time.frameCount,
        };
    }

    /// <summary>
    /// The frame loop that the host drives: one Step a frame.
    /// </summary>
    public static class Engine
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<VideoPlayer> videoPlayers = new List<VideoPlayer>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Forgets every object of the last scene, as loading a new one does.</summary>
        public static void Reset()
        {
            behaviours.Clear();
            videoPlayers.Clear();
            coroutines.Clear();
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;

            // Awake waits for the first Step in which the object is active, unlike Unity, which
            // sends it from AddComponent on an active object.
            List<MonoBehaviour> starting = behaviours.FindAll(b => !b.started && b.gameObject.activeInHierarchy);
            foreach (MonoBehaviour behaviour in starting)
            {
                behaviour.started = true;
                Send(behaviour, "Awake");
            }
            foreach (MonoBehaviour behaviour in starting)
                Send(behaviour, "Start");
            foreach (MonoBehaviour behaviour in behaviours.ToList())
                if (behaviour.started && behaviour.gameObject.activeInHierarchy) Send(behaviour, "Update");

            foreach (VideoPlayer player in videoPlayers.ToList())
                player.Advance(dt);

            Resume(false);
            Resume(true);
        }

        internal static void Add(Component component)
        {
            if (component is MonoBehaviour behaviour) behaviours.Add(behaviour);
            if (component is VideoPlayer player) videoPlayers.Add(player);
        }

        internal static void Remove(Object obj)
        {
            behaviours.RemoveAll(b => b == obj || b.gameObject == obj);
            coroutines.RemoveAll(c => c.owner == obj || c.owner.gameObject == obj);
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine coroutine in coroutines.ToList())
                if (!coroutine.done && coroutine.Ready(endOfFrame)) coroutine.Run();
            coroutines.RemoveAll(c => c.done);
        }

        private static void Send(MonoBehaviour behaviour, string message) =>
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}
