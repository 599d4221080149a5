// Stand-in for the Unity engine, not the engine itself: a plain engine that runs the game's scripts.
// This file holds objects, components, the frame loop, coroutines and scenes; the host drives it
// through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661
namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool IsNull(Object o) => o is null || o.destroyed;
        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object obj) => ((obj as Component)?.gameObject ?? (GameObject)obj).kept = true;
        /// <summary>
        /// Only GameObject originals work here: a component original fails the cast, while Unity
        /// copies the component's object and returns the copy's component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Engine.Clone((GameObject)(Object)original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = Engine.Clone((GameObject)(Object)original);
            // The rotation argument is ignored here; Unity applies it to the copy.
            copy.transform.position = position;
            return (T)(Object)copy;
        }
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws for a tag that is not defined.
        /// </summary>
        public string tag = "Untagged";
        internal bool active = true, kept;
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = (Transform)Attach(types.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform));
            foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(t);
            Engine.objects.Add(this);
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            Engine.Wake(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            Engine.Wake(this);
            return c;
        }

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        public void SendMessage(string methodName) => SendMessage(methodName, null);

        public void SendMessage(string methodName, object value)
        {
            // With a value, only methods that take one parameter receive it here; Unity also calls
            // a matching method that takes no parameters.
            object[] args = value == null ? new object[0] : new[] { value };
            bool received = false;
            if (activeInHierarchy)
                foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                    received |= Engine.Call(b, methodName, args);
            if (!received)
                Console.WriteLine("SendMessage " + methodName + " has no receiver on " + name + "!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: changing it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public static void print(object message) => Console.WriteLine(message);
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        // Rotation and scale are left out: a world position is the parent's plus the local one.
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Only direct children are matched, by exact name; Unity also follows paths such as a/b.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// The rect is always centred, as if the pivot were at the middle; Unity offsets it by the
        /// RectTransform's pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class Coroutine { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    /// <summary>The engine's host part: scenes, frames, input and the object list.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(Object obj, double at)> doomed = new List<(Object, double)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool building;
        static string pending;
        static int frameCount;
        internal static double time;
        public static bool quit;
        public static string sceneName;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public double until;
            public bool endOfFrame;
            public int frame;
        }

        public static IEnumerable<GameObject> Live => objects.Where(o => o.activeInHierarchy).ToList();
        public static void AddScene(string name, Action build) => scenes.Add((name, build));
        internal static void LoadScene(string name) => pending = scenes.First(s => s.name == name).name;
        internal static void LoadScene(int index) => pending = scenes[index].name;

        /// <summary>Destroys everything and forgets the scenes, so that a new host can start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList())
                DestroyNow(go);
            routines.Clear();
            doomed.Clear();
            scenes.Clear();
            pending = sceneName = null;
            quit = false;
            time = 0;
        }

        public static void Press(KeyCode key) => Input.pressed = key;

        /// <summary>A mouse message, as the engine sends it to a piece under the pointer.</summary>
        public static void SendMouse(GameObject go, string message, object arg = null)
        {
            if (go.GetComponent<Collider2D>()?.enabled != false)
                go.SendMessage(message, arg);
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Ceiling(seconds / Time.deltaTime - 1e-4) && !quit; i++)
                Frame();
        }

        public static void Frame()
        {
            frameCount++;
            time += Time.deltaTime;
            if (pending != null)
                Load();
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
                if (Alive(b) && b.enabled)
                {
                    b.started = true;
                    Call(b, "Start", new object[0]);
                }
            foreach (MonoBehaviour b in Behaviours().Where(b => b.started))
                if (Alive(b) && b.enabled)
                    Call(b, "Update", new object[0]);
            Input.pressed = KeyCode.None;
            Resume(false);
            Resume(true);
            foreach (var d in doomed.Where(d => d.at <= time + 1e-6).ToList())
            {
                doomed.Remove(d);
                DestroyNow(d.obj);
            }
        }

        static void Load()
        {
            string name = pending;
            pending = null;
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.kept).ToList())
                DestroyNow(go);
            sceneName = name;
            building = true;
            try { scenes.First(s => s.name == name).build(); }
            finally { building = false; }
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList())
                Wake(go);
        }

        static List<MonoBehaviour> Behaviours() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.awoken).ToList();

        static bool Alive(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;

        /// <summary>Awake, once, for each behaviour that has just become live outside a scene's builder.</summary>
        internal static void Wake(GameObject go)
        {
            if (building || !go.activeInHierarchy)
                return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
            {
                b.awoken = true;
                Call(b, "Awake", new object[0]);
            }
            foreach (Transform child in go.transform.children.ToList())
                Wake(child.gameObject);
        }

        /// <summary>Calls a method by name, public or not; one that returns IEnumerator runs as a coroutine.</summary>
        internal static bool Call(MonoBehaviour b, string name, object[] args)
        {
            var key = (b.GetType(), name, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo m))
                methods[key] = m = b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            if (m == null)
                return false;
            try
            {
                // String arguments are converted to the parameter's type, so send can pass
                // numbers; Unity passes the value as it is.
                object[] values = m.GetParameters().Select((p, i) => args[i] is string s && p.ParameterType != typeof(string)
                    ? Convert.ChangeType(s, p.ParameterType) : args[i]).ToArray();
                if (m.Invoke(b, values) is IEnumerator routine)
                    StartCoroutine(b, routine);
            }
            catch (Exception e)
            {
                Console.WriteLine((e as TargetInvocationException)?.InnerException ?? e);
            }
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Step(new Routine { owner = owner, body = body });
            return new Coroutine();
        }

        static void Step(Routine r)
        {
            try
            {
                if (!r.body.MoveNext())
                    return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
            object y = r.body.Current;
            // A yielded Coroutine or IEnumerator waits just one frame here; Unity waits until that
            // coroutine finishes.
            r.until = y is WaitForSeconds w ? time + w.seconds : 0;
            r.endOfFrame = y is WaitForEndOfFrame;
            r.frame = frameCount;
            routines.Add(r);
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Routine r in routines.Where(r => r.endOfFrame == endOfFrame).ToList())
            {
                // Coroutines of an inactive object keep running here; Unity stops them when the
                // object is deactivated.
                if (r.owner.destroyed || r.owner.gameObject.destroyed)
                    routines.Remove(r);
                else if (endOfFrame || (r.frame != frameCount && time >= r.until - 1e-6))
                {
                    routines.Remove(r);
                    Step(r);
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj != null)
                doomed.Add((obj, time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
                return;
            GameObject go = obj as GameObject;
            foreach (Transform child in go?.transform.children.ToList() ?? new List<Transform>())
                DestroyNow(child.gameObject);
            foreach (Component c in go?.components.ToList() ?? (obj is Component only ? new List<Component> { only } : new List<Component>()))
            {
                if (c is MonoBehaviour b && b.awoken)
                    Call(b, "OnDestroy", new object[0]);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            if (go != null)
            {
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            obj.destroyed = true;
        }

        /// <summary>Copies an object with its children and components; references into the copy point at the copy.</summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, null, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            Wake(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject o, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(o.name, o.transform.GetType()) { tag = o.tag, active = o.active };
            copy.transform.SetParent(parent, false);
            map[o] = copy;
            map[o.transform] = copy.transform;
            foreach (Component c in o.components.Where(c => !(c is Transform)))
                map[c] = copy.Attach(c.GetType());
            foreach (Transform child in o.transform.children)
                CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform t)
            {
                ((Transform)to).localPosition = t.localPosition;
                ((Transform)to).localScale = t.localScale;
            }
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
                if (type != typeof(MonoBehaviour) && type != typeof(Transform))
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(from);
                        // Every field, private or not, is copied, and lists and arrays are shared
                        // with the original rather than copied with remapped items. Unity copies
                        // only serialized fields and gives the copy its own lists.
                        f.SetValue(to, v is Object o && map.TryGetValue(o, out Object mapped) ? mapped : v);
                    }
        }
    }
}
