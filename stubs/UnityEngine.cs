// Stand-in for the Unity engine (UnityEngine): objects, components and transforms, a frame loop
// with Update and coroutines, and the static helpers the plug-in calls. No rendering, layout or
// physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private int instanceId = ++nextId;
        internal bool destroyed;

        public string name { get; set; }

        public int GetInstanceID() => instanceId;

        internal Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            return copy;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => instanceId;

        /// <summary>
        /// Only components are searched, so a type that is not a component, such as GameObject,
        /// gives an empty array, where the engine returns the matching objects.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Components of the live, active objects of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // The original must be a GameObject: a component throws on the cast, where the engine
            // clones the component's object and returns the copied component.
            GameObject copy = GameObject.CloneTree((GameObject)(Object)original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return (T)(Object)copy;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)(Object)GameObject.CloneTree((GameObject)(Object)original, parent);

        /// <summary>Takes effect at the end of the frame, as in the engine.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) EngineLoop.destroyQueue.Add(obj);
        }
    }

    public class ScriptableObject : Object { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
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
            co.Advance();
            if (!co.done) EngineLoop.coroutines.Add(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in EngineLoop.coroutines.Where(c => c.owner == this)) co.done = true;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            scene.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        /// <summary>
        /// Only the flag changes: no Awake, OnEnable or OnDisable runs and coroutines go on, so a
        /// component added while inactive never gets Awake; the engine calls these on activation
        /// and stops the object's coroutines on deactivation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return type == typeof(RectTransform) ? EnsureRectTransform() : transform;

            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is UI.Graphic) EnsureRectTransform();
            components.Add(c);
            // Only Awake runs here, and only on an active object; the engine also calls OnEnable.
            if (activeInHierarchy) EngineLoop.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>A UI object's RectTransform takes the Transform's place, keeping parent and children.</summary>
        private RectTransform EnsureRectTransform()
        {
            if (transform is RectTransform rect) return rect;
            rect = new RectTransform { gameObject = this, position = transform.position, rotation = transform.rotation, localScale = transform.localScale };
            Transform old = transform;
            if (old.parent != null) old.parent.children[old.parent.children.IndexOf(old)] = rect;
            rect.parent = old.parent;
            foreach (Transform child in old.children) { child.parent = rect; rect.children.Add(child); }
            components[components.IndexOf(old)] = rect;
            transform = rect;
            old.destroyed = true;
            return rect;
        }

        /// <summary>"Systems/UI/Canvas" walks down from a root object; a plain name matches any active object.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            if (path.Length == 1) return scene.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
            Transform t = scene.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == path[0])?.transform;
            for (int i = 1; i < path.Length && t != null; i++)
                t = t.children.FirstOrDefault(c => c.gameObject.activeSelf && c.gameObject.name == path[i]);
            return t?.gameObject;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            scene.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        /// <summary>Copies the object tree and its components; references inside the tree point at the copies.</summary>
        internal static GameObject CloneTree(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyObject(original, map);
            copy.name = original.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            // Only fields holding an Object directly are remapped, private ones included;
            // references inside lists or arrays keep pointing at the originals, unlike the engine,
            // which remaps serialized lists and arrays.
            foreach (Component c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
            return copy;
        }

        private static GameObject CopyObject(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { layer = original.layer, tag = original.tag, activeSelf = original.activeSelf };
            map[original] = copy;
            copy.components.Clear();
            foreach (Component c in original.components)
            {
                // Each component is copied field by field and no Awake runs on the clone, where
                // the engine calls Awake on instantiated active objects.
                var clone = (Component)c.Copy();
                clone.gameObject = copy;
                map[c] = clone;
                copy.components.Add(clone);
                if (clone is Transform t) { t.children = new List<Transform>(); t.parent = null; copy.transform = t; }
            }
            foreach (Transform child in original.transform.children)
                CopyObject(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void DestroyTree()
        {
            // No OnDestroy or OnDisable runs on the objects taken down, as it would in the engine.
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyTree();
            transform.SetParent(null);
            scene.Remove(this);
            destroyed = true;
            foreach (Component c in components) c.destroyed = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 eulerAngles => rotation.eulerAngles;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            // worldPositionStays is ignored: position has no local part here, so reparenting never
            // changes position, rotation or scale, unlike the engine.
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            parent?.children.Remove(this);
            parent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private float resumeAt;
        private int resumeFrame;
        private Coroutine waitingFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready => !done && Time.time >= resumeAt && EngineLoop.frameCount >= resumeFrame && (waitingFor == null || waitingFor.done);

        /// <summary>Runs until the next wait: null waits a frame, WaitForSeconds its time, an IEnumerator or Coroutine its end.</summary>
        internal void Advance()
        {
            waitingFor = null;
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext()) { stack.Pop(); continue; }
                switch (stack.Peek().Current)
                {
                    case WaitForSeconds w: resumeAt = Time.time + w.seconds; resumeFrame = EngineLoop.frameCount + 1; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    case Coroutine other: if (other.done) continue; waitingFor = other; return;
                    default: resumeFrame = EngineLoop.frameCount + 1; return;
                }
            }
            done = true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Not an engine API: the frame loop that the example and the tests step. Each frame advances
    /// Time, calls Update on every enabled behaviour of an active object, resumes coroutines, then
    /// destroys what Destroy was given.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static int frameCount;
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Step(float deltaTime = 0.02f)
        {
            // Only Update is called on behaviours; Start, LateUpdate and FixedUpdate never run.
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (GameObject g in GameObject.scene.ToList())
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                    if (!g.destroyed && g.activeInHierarchy && b.enabled) Call(b, "Update");
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.owner == null) co.done = true;
                if (!co.Ready) continue;
                try { co.Advance(); }
                catch (Exception e) { co.done = true; Debug.LogError(e); }
            }
            coroutines.RemoveAll(c => c.done);
            foreach (Object o in destroyQueue.ToList())
            {
                if (o is GameObject g) g.DestroyTree();
                else if (o is Component c) { c.gameObject.components.Remove(c); c.destroyed = true; }
            }
            destroyQueue.Clear();
        }

        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0f; t < seconds; t += deltaTime) Step(deltaTime);
        }

        /// <summary>Destroys every object of the scene and stops every coroutine.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.scene.Where(g => g.transform.parent == null).ToList()) g.DestroyTree();
            coroutines.Clear();
            destroyQueue.Clear();
        }

        internal static void Call(Component c, string method)
        {
            var key = (c.GetType(), method);
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = c.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Rotation by z, then x, then y degrees, as the engine orders them.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            double r = Math.PI / 360.0;
            double cx = Math.Cos(x * r), sx = Math.Sin(x * r), cy = Math.Cos(y * r), sy = Math.Sin(y * r), cz = Math.Cos(z * r), sz = Math.Sin(z * r);
            return new Quaternion((float)(sx * cy * cz + cx * sy * sz), (float)(cx * sy * cz - sx * cy * sz),
                (float)(cx * cy * sz - sx * sy * cz), (float)(cx * cy * cz + sx * sy * sz));
        }

        public Vector3 eulerAngles
        {
            get
            {
                double pitch = Math.Asin(Math.Clamp(2.0 * (w * x - y * z), -1.0, 1.0));
                double yaw = Math.Atan2(2.0 * (w * y + x * z), 1.0 - 2.0 * (x * x + y * y));
                double roll = Math.Atan2(2.0 * (w * z + x * y), 1.0 - 2.0 * (x * x + z * z));
                float Deg(double a) => (float)((a * 180.0 / Math.PI + 360.0) % 360.0);
                return new Vector3(Deg(pitch), Deg(yaw), Deg(roll));
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);

        /// <summary>The upper bound is exclusive for ints and inclusive for floats.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
        /// <summary>
        /// NextDouble never returns 1, while the engine's value may include both 0 and 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = rng.NextDouble() * 2.0 * Math.PI, radius = Math.Sqrt(rng.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output with this prefix instead of the engine's log.
        /// </summary>
        public static void LogError(object message) => Console.WriteLine($"[Error  : Unity Log] {message}");
    }

    public static class Application
    {
        /// <summary>
        /// A persistentData folder under the current directory, created on each read, stands in for
        /// the engine's per-application user data folder.
        /// </summary>
        public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "persistentData")).FullName;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Does nothing; there is no physics here to sync.
        /// </summary>
        public static void SyncTransforms() { }
    }

    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { MiddleCenter }
    public enum CollisionDetectionMode { Discrete, Continuous }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;
        public float alpha { get => _alpha; set => _alpha = Math.Clamp(value, 0f, 1f); }
    }

    public class CanvasRenderer : Component { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>
        /// Any name is accepted and an unknown one reads false; the engine only knows the
        /// parameters of its controller and warns about others.
        /// </summary>
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        public CollisionDetectionMode collisionDetectionMode;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        /// <summary>Every clip played, in order; nothing is heard.</summary>
        public readonly List<AudioClip> playedClips = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) => playedClips.Add(clip);
    }

    /// <summary>
    /// A bundle file here is text: each line "Asset: Component, Component" names a prefab and the
    /// engine components it carries. There is no art.
    /// </summary>
    public class AssetBundle : Object
    {
        private Dictionary<string, string[]> assets;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            return new AssetBundle
            {
                name = Path.GetFileName(path),
                assets = File.ReadAllLines(path).Where(l => l.Contains(':') && !l.StartsWith("#"))
                    .ToDictionary(l => l.Split(':')[0].Trim(), l => l.Split(':')[1].Split(',').Select(s => s.Trim()).Where(s => s != "").ToArray())
            };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            // Only GameObject prefabs load; any other asset type gives null, where the engine
            // loads assets of any type stored in the bundle.
            if (typeof(T) != typeof(GameObject) || !assets.TryGetValue(name, out string[] parts)) return null;
            var prefab = new GameObject(name);
            GameObject.scene.Remove(prefab);
            foreach (string part in parts) prefab.AddComponent(typeof(Object).Assembly.GetType("UnityEngine." + part, true));
            return (T)(Object)prefab;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    /// <summary>Flat ground: every point sampled is on the mesh.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        /// <summary>
        /// Only stores the value; nothing moves the object, where setting the engine's agent
        /// velocity moves it.
        /// </summary>
        public Vector3 velocity { get; set; }
    }
}
