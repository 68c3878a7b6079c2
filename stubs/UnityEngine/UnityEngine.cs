// A stand-in for the Unity engine: the objects, the frame and the asset loading that the scripts in src/ and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using YamlDotNet.RepresentationModel;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Takes effect immediately here, for the object, its components and its children, whereas
        /// Unity destroys the object after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            // Anything but a GameObject is ignored here, unlike Unity, where destroying a
            // component removes it from its object.
            if (o is not GameObject g || g.destroyed) return;
            g.destroyed = true;
            GameObject.all.Remove(g);
            g.components.ForEach(c => c.destroyed = true);
            g.transform.parent?.children.Remove(g.transform);
            g.transform.children.ToList().ForEach(c => Destroy(c.gameObject));
        }

        public static void DontDestroyOnLoad(Object o) => ((o as Component)?.gameObject ?? (GameObject)o).kept = true;

        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        // Copies the object with its children and components; references inside the copied tree,
        // click listeners among them, point at the copies.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, map);
            copy.transform.SetParent(parent);
            foreach (var c in map.Values.OfType<Component>().Where(c => c is not Transform))
                for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(c);
                        if (v is Object o && map.TryGetValue(o, out var m)) f.SetValue(c, m);
                        if (v is UnityEvent e) f.SetValue(c, e.Copy(map));
                    }
            return copy;
        }

        static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(g.name) { activeSelf = g.activeSelf };
            map[g] = copy;
            map[g.transform] = copy.transform;
            foreach (var c in g.components.Skip(1))
            {
                var clone = (Component)c.MemberwiseClone();
                if (clone is MonoBehaviour b) (b.stage, b.routines) = (0, new List<IEnumerator>());
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (var child in g.transform.children) Copy(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            all.Add(this);
        }

        /// <summary>
        /// Only the flag changes here: unlike Unity, activating an object calls neither OnEnable
        /// nor, for a script never woken, Awake at once; Engine.Frame wakes such a script on its
        /// next run.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && activeInHierarchy) b.Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        // Those on active objects only, as Unity's default.
        public T[] GetComponentsInChildren<T>() => !activeSelf ? new T[0] :
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal int stage; // 0 new, 1 awake, 2 started
        internal List<IEnumerator> routines = new List<IEnumerator>();

        // Unity calls these private methods by reflection; so does this stand-in.
        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        internal void Wake()
        {
            stage = 1;
            Call("Awake");
        }

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) routines.Add(routine);
        }

        internal void StepCoroutines()
        {
            foreach (var r in routines.ToArray())
                if (!destroyed && !(r.Current is WaitForSeconds w && Time.time < w.until) && !r.MoveNext()) routines.Remove(r);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object { }

    public class AudioSource : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true; // no sound device here
    }

    public class WaitForSeconds
    {
        internal readonly float until;
        public WaitForSeconds(float seconds) => until = Time.time + seconds;
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }

        /// <summary>
        /// No cap applies here: Unity limits each frame's time step to Time.maximumDeltaTime, a
        /// third of a second by default, while here a 240-second frame moves time and deltaTime by
        /// 240 at once.
        /// </summary>
        internal static void Advance(float seconds) => (deltaTime, time) = (seconds, time + seconds);
    }

    // The engine's frame: the start (and the tests) call it with the seconds that have passed.
    public static class Engine
    {
        public static void Frame(float seconds)
        {
            Time.Advance(seconds);
            foreach (var b in Live()) if (b.stage == 0) b.Wake();
            foreach (var b in Live()) if (b.stage == 1) { b.stage = 2; b.Call("Start"); }
            foreach (var b in Live()) if (b.stage == 2) b.Call("Update");
            foreach (var b in Live()) b.StepCoroutines();
        }

        static MonoBehaviour[] Live() =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => !b.destroyed).ToArray();
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static event Action quitting;
        /// <summary>
        /// Only raises quitting; the process goes on until its caller stops it, whereas Unity's
        /// Quit ends the player.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class Resources
    {
        // Reads Unity's text form of each asset in Resources/<path> beside the program.
        public static T[] LoadAll<T>(string path) where T : ScriptableObject, new()
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.asset").OrderBy(f => f).Select(file =>
            {
                var yaml = new YamlStream();
                using (var reader = File.OpenText(file)) yaml.Load(reader);
                var fields = (YamlMappingNode)((YamlMappingNode)yaml.Documents[0].RootNode)["MonoBehaviour"];
                var asset = ScriptableObject.CreateInstance<T>();
                asset.name = fields["m_Name"].ToString();
                return (T)Fill(asset, fields);
            }).ToArray();
        }

        static object Fill(object target, YamlMappingNode fields)
        {
            foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && fields.Children.TryGetValue(new YamlScalarNode(f.Name), out var node))
                    f.SetValue(target, Read(f.FieldType, node));
            return target;
        }

        static object Read(Type type, YamlNode node)
        {
            if (node is YamlSequenceNode list)
            {
                var array = Array.CreateInstance(type.GetElementType(), list.Children.Count);
                for (int i = 0; i < array.Length; i++) array.SetValue(Read(type.GetElementType(), list[i]), i);
                return array;
            }
            if (node is YamlMappingNode map) // a reference such as {fileID: 0}: no art exists, so it stays null
                return typeof(Object).IsAssignableFrom(type) ? null : Fill(Activator.CreateInstance(type), map);
            var value = ((YamlScalarNode)node).Value;
            return type == typeof(bool) ? value == "1" : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
