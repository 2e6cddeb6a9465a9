// A plain stand-in for the Unity engine, written for this project from what the game's scripts,
// the example and the tests call: objects, components, transforms, the frame loop and coroutines.
// It is not Unity; it does only the work those callers rest on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Copies the original object with its components and children under parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject original is copied here; Unity also takes a component, copies its
            // whole object and returns the matching component.
            GameObject source = original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, parent, map);
            foreach (Component c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
            if (EngineHost.running)
                foreach (Component c in map.Values.OfType<Component>().ToList()) if (c.gameObject.activeInHierarchy) EngineHost.Awake(c);
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name, where Unity appends "(Clone)".
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            { tag = source.tag, layer = source.layer };
            copy.SetActive(source.activeSelf);
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                // A memberwise copy shares any list or array a field holds with the original,
                // where Unity gives the copy its own serialized lists.
                var clone = (Component)c.MemberwiseClone();
                clone.awoken = clone.started = false;
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children.ToList()) Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>
        /// Only a GameObject is removed, at once and without OnDestroy; Unity also destroys a
        /// component passed in and removes objects at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.destroyed = true;
                go.transform.SetParent(null);
                EngineHost.objects.Remove(go);
            }
        }

        /// <summary>There is one scene and it is never unloaded, so every object already stays.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindFirstObjectByType<T>() where T : Object => EngineHost.Live<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => EngineHost.Live<T>().ToArray();
    }

    public enum FindObjectsSortMode { None }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        bool active = true;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        /// <summary>With typeof(RectTransform) among the types, the object is a UI object.</summary>
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            EngineHost.objects.Add(this);
            foreach (Type t in types.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            // Activating an object here neither calls OnEnable nor wakes its components until the
            // next Frame, whereas Unity calls Awake and OnEnable during SetActive.
            if (transform.parent == null || transform.parent.gameObject.activeInHierarchy) EngineHost.ShowObject(this, value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in r.types) if (GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            // Awake runs at once, as in Unity, but no OnEnable follows it here.
            if (EngineHost.running && activeInHierarchy) EngineHost.Awake(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name => gameObject.name;
        internal bool awoken, started;

        /// <summary>The engine's own work for this component each frame.</summary>
        internal virtual void Tick() { }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Depth first, this object first; inactive objects are left out.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            if (!gameObject.activeInHierarchy) return new T[0];
            return gameObject.components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.GetComponentsInChildren<T>())).ToArray();
        }

        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            EngineHost.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in EngineHost.coroutines) if (co.owner == this) co.done = true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Runs a routine a step a frame. A yielded IEnumerator runs nested until it ends; a yielded
    /// Coroutine is waited for; WaitForSeconds waits on Time.time; anything else waits a frame.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        float resumeAt;
        Coroutine waitFor;
        int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready => !done && lastFrame != EngineHost.frame && Time.time >= resumeAt && (waitFor == null || waitFor.done);

        internal void Step()
        {
            lastFrame = EngineHost.frame;
            waitFor = null;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); done = true; return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds wait: resumeAt = Time.time + wait.seconds; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    case Coroutine other: waitFor = other; return;
                    default: return;
                }
            }
            done = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    /// <summary>
    /// The host's side of the stand-in: one Frame call per frame with its time step, and Reset to
    /// empty the world. Once the first frame has begun, what the player would see and hear is
    /// printed to standard output.
    /// </summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool running;
        internal static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Frame(float deltaTime)
        {
            running = true;
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (Component c in Live<Component>()) if (!c.awoken && c.gameObject.activeInHierarchy) Awake(c);
            foreach (Behaviour b in Live<Behaviour>())
                if (!b.started && b.enabled && b.gameObject.activeInHierarchy) { b.started = true; Call(b, "Start"); }
            Physics.UpdateTriggers();
            foreach (Behaviour b in Live<Behaviour>())
                if (b.started && b.enabled && b.gameObject.activeInHierarchy) { Call(b, "Update"); b.Tick(); }
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (!co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (co.Ready) co.Step();
            }
            coroutines.RemoveAll(co => co.done);
            Input.pressed.Clear();
            Input.leftClick = false;
        }

        /// <summary>Empties the world, so the next level starts from nothing.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) go.destroyed = true;
            objects.Clear();
            coroutines.Clear();
            Physics.touching.Clear();
            running = false;
            frame = 0;
            Time.time = Time.deltaTime = 0;
            Input.held.Clear();
            Input.axes.Clear();
            Input.compositionString = "";
        }

        /// <summary>A snapshot of the components of type T on active objects.</summary>
        internal static List<T> Live<T>() =>
            objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToList();

        internal static void Awake(Component c)
        {
            c.awoken = true;
            Call(c, "Awake");
        }

        internal static void Call(Component c, string method, params object[] args)
        {
            var key = (c.GetType(), method);
            if (!methods.TryGetValue(key, out MethodInfo m))
                methods[key] = m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static void Show(string line)
        {
            if (running) Console.WriteLine(line);
        }

        internal static void ShowObject(GameObject go, bool shown)
        {
            if (!running) return;
            if (!shown) { Console.WriteLine($"[hidden] {go.name}"); return; }
            var texts = go.transform.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.text != "").Select(t => $" 「{t.text}」");
            Console.WriteLine($"[shown] {go.name}{string.Concat(texts)}");
        }
    }
}
