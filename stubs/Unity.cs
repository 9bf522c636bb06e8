// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement,
// UnityEngine.Events). Not the engine: a plain object model with scenes, Instantiate, Destroy and a
// frame loop (Engine.RunFrame), enough for the project's code to run. Positions compose by offset
// only; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// A plain object model of the Unity engine: objects live in one list, scenes are records that
    /// root objects point at, and Engine runs Awake, Start, Update and OnDestroy by reflection.
    /// Cloning, destruction and scene loading all go through Engine, and the only pose math is
    /// adding offsets.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? (b && ReferenceEquals(a, b)) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o == null ? !this : ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Engine.Clone(original, parent);
            Transform t = copy is GameObject g ? g.transform : ((Component)(Object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }
        /// <summary>
        /// Destruction here is immediate: OnDestroy runs at once and the object tests as null on
        /// the next line. Unity instead delays destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static void DestroyObject(Object obj) => Engine.Destroy(obj);
        /// <summary>
        /// This moves the root of the whole hierarchy into the persistent scene even when given a
        /// child object, whereas Unity only accepts a root object or a component on one.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) => (obj as GameObject ?? ((Component)obj).gameObject).transform.root.gameObject.scene = SceneData.Persistent;
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.InScenes().SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData scene = SceneData.Active;
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = (Transform)Engine.Attach(this, new Transform());
            Engine.Live.Add(this);
        }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This only sets the flag and calls no OnEnable or OnDisable, unlike Unity, which does.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = Engine.Attach(this, (Component)Activator.CreateInstance(type, true));
            // Awake runs even when this object or a parent is inactive, unlike Unity, which waits
            // until the object becomes active.
            Engine.Call(c, "Awake");
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>()
        {
            if (!activeInHierarchy) return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class Sprite : Object { }

    public sealed class HideInInspector : Attribute { }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentT;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root => parentT == null ? this : parentT.root;
        /// <summary>
        /// The world position is the parent's position plus the local offset, ignoring the parent's
        /// rotation and scale, which Unity applies. Rotation here is a world value that children do
        /// not inherit.
        /// </summary>
        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.position + localPosition;
            set => localPosition = parentT == null ? value : value + parentT.position * -1f;
        }
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * new Vector3(0, 1, 0);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        public void SetParent(Transform p)
        {
            Vector3 world = position;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            position = world;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) { Vector3 d = a + b * -1f; return (float)Math.Sqrt(Dot(d, d)); }
        public static Vector3 Reflect(Vector3 direction, Vector3 normal) => direction + normal * (-2f * Dot(normal, direction));
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }
        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        private static Vector3 Normalized(Vector3 v) => v * (1f / (float)Math.Sqrt(Vector3.Dot(v, v)));
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = Normalized(forward), r = Normalized(Cross(upwards, f)), u = Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = 0.5f / (float)Math.Sqrt(trace + 1f);
                return new Quaternion((u.z - f.y) * s, (f.x - r.z) * s, (r.y - u.x) * s, 0.25f / s);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = 2f * (float)Math.Sqrt(1f + r.x - u.y - f.z);
                return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = 2f * (float)Math.Sqrt(1f + u.y - r.x - f.z);
                return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float s2 = 2f * (float)Math.Sqrt(1f + f.z - r.x - u.y);
            return new Quaternion((f.x + r.z) / s2, (f.y + u.z) / s2, 0.25f * s2, (r.y - u.x) / s2);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        /// <summary>
        /// This returns a color word whenever red or green is above zero, e.g. (1, 0.5, 0) gives
        /// "red", unlike Unity, which prints the RGBA components.
        /// </summary>
        public override string ToString() => r > 0 ? "red" : g > 0 ? "green" : $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();
        public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    /// <summary>
    /// The engine's own work, for the host: the frame loop, prefabs, cloning and destruction.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();

        /// <summary>Takes an object out of every scene, as a prefab asset is.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.scene = null;
            return go;
        }

        internal static IEnumerable<GameObject> InScenes() => Live.Where(g => g.transform.root.gameObject.scene != null && g.activeInHierarchy).ToList();

        /// <summary>One frame: Start once for new behaviours, then Update, on active objects in scenes.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var behaviours = InScenes().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                if (b) Call(b, "Start");
            }
            foreach (var b in behaviours)
                if (b) Call(b, "Update");
        }

        internal static Component Attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            return c;
        }

        internal static void Call(Component c, string method)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(c, null);
                    return;
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is Component c && !(c is Transform))
            {
                Call(c, "OnDestroy");
                c.destroyed = true;
                c.go.components.Remove(c);
                return;
            }
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            foreach (Transform child in go.transform) Destroy(child.gameObject);
            foreach (Component comp in go.components.ToList())
            {
                if (!(comp is Transform)) Call(comp, "OnDestroy");
                comp.destroyed = true;
            }
            go.transform.SetParent(null);
            go.destroyed = true;
            Live.Remove(go);
        }

        /// <summary>
        /// Copies a whole hierarchy: each component gets its own public field values (arrays,
        /// lists, dictionaries and serializable plain objects copied), and references to objects
        /// inside the hierarchy point at their copies. Awake runs on the copies.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CloneTree(source, map, pairs);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent);
            foreach (var pair in pairs)
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        f.SetValue(pair.Value, CopyValue(f.GetValue(pair.Key), map));
            // Awake runs on every copied component, including those on inactive objects, unlike
            // Unity's Instantiate, which leaves inactive objects un-awakened until they are
            // activated.
            foreach (var pair in pairs) Call(pair.Value, "Awake");
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, activeSelf = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.rotation = source.transform.rotation;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component copy = Attach(go, (Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform)
            {
                Transform childCopy = CloneTree(child.gameObject, map, pairs).transform;
                Vector3 local = childCopy.localPosition;
                childCopy.SetParent(go.transform);
                childCopy.localPosition = local;
            }
            return go;
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Delegate || value.GetType().IsValueType) return value;
            if (value is Object obj) return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dictionary) copy[e.Key] = CopyValue(e.Value, map);
                return copy;
            }
            if (!type.IsSerializable) return value;
            object plain = Activator.CreateInstance(type, true);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(plain, CopyValue(f.GetValue(value), map));
            return plain;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.SceneManagement
{
    internal class SceneData
    {
        internal static readonly SceneData Persistent = new SceneData { name = "DontDestroyOnLoad" };
        internal static SceneData Active = new SceneData { name = "" };
        internal string name;
        internal bool loaded = true;
    }

    public struct Scene
    {
        internal SceneData data;
        public string name => data?.name;
        public bool IsValid() => data != null && data.loaded;
        public GameObject[] GetRootGameObjects()
        {
            SceneData scene = data;
            return Engine.Live.Where(g => g.scene == scene && g.transform.parent == null).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) => rootGameObjects.AddRange(GetRootGameObjects());
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene { data = SceneData.Active };
        public static Scene GetSceneByName(string name) => new Scene { data = SceneData.Active.name == name ? SceneData.Active : null };

        /// <summary>Unloads the active scene with its objects, then makes a new scene of that name active.</summary>
        public static void LoadScene(string sceneName)
        {
            // Unloading happens at once within the call, unlike Unity, which completes LoadScene
            // in the next frame. Roots moved by DontDestroyOnLoad belong to another scene, so they
            // survive.
            Scene old = GetActiveScene();
            foreach (GameObject root in old.GetRootGameObjects()) Object.Destroy(root);
            old.data.loaded = false;
            SceneData.Active = new SceneData { name = sceneName };
            activeSceneChanged?.Invoke(old, GetActiveScene());
        }
    }
}
