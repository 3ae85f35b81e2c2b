// Stand-in for the Unity engine (not Unity's code): objects, components, the scene hierarchy and
// the engine's static services, written from what the game's scripts call. No renderer, no physics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies the whole hierarchy of the original with its components and field values; references
        /// into that hierarchy point at the copy's own parts. The copy is woken at once.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, copies);

            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component component)
                    CopyFields(component, (Component)pair.Value, copies);
            }

            copy.transform.SetParent(parent);
            // Wakes every active behaviour not yet awoken anywhere in the scene, whereas Unity
            // runs Awake only on the new object's behaviours.
            EngineLoop.WakeActiveBehaviours();
            return (T)copies[original];
        }

        /// <summary>Detaches the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            // Because of the cast, passing a component throws InvalidCastException, unlike Unity,
            // which destroys just that component.
            EngineLoop.destroyQueue.Add((GameObject)obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            ((GameObject)obj).Remove();
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name, source.transform.GetType());
            copy.SetActive(source.activeSelf);
            copies[source] = copy;
            copies[source.transform] = copy.transform;

            foreach (Component component in source.components)
                copies[component] = copy.AddComponent(component.GetType());

            for (int i = 0; i < source.transform.childCount; i++)
                CopyHierarchy(source.transform.GetChild(i).gameObject, copies).transform.SetParent(copy.transform);

            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> copies)
        {
            for (Type type = from.GetType(); type != typeof(Component) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The hierarchy links were already made by CopyHierarchy.
                    if (type == typeof(Transform) && !field.FieldType.IsValueType)
                        continue;

                    object value = field.GetValue(from);
                    if (value is Object reference && copies.TryGetValue(reference, out Object copied))
                        value = copied;
                    else if (value is Events.UnityEvent)
                        value = Activator.CreateInstance(value.GetType());

                    field.SetValue(to, value);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;

            foreach (Type type in componentTypes.Where(type => !typeof(Transform).IsAssignableFrom(type)))
                AddComponent(type);

            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes here, with no Awake, OnEnable or OnDisable. Unity calls these
            // when an object is switched; in this stub, Awake waits for the next frame or
            // Instantiate.
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return transform is T own ? own : components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            // No Awake runs here, unlike Unity, which calls it at once on an active object.
            // RequireComponent is not honoured either.
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal void Remove()
        {
            transform.SetParent(null);
            Forget();
        }

        private void Forget()
        {
            all.Remove(this);
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Forget();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }
        public int childCount => children.Count;

        public Transform parent => parentTransform;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            // Position is stored per object and never follows the parent, unlike Unity, where a
            // child moves with its parent.
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    /// <summary>
    /// The engine's part around the scripts: the host loads a scene, then runs frames. Awake runs once
    /// per behaviour when its object is first active, Start before its first Update.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();

        public static void Load()
        {
            Application.isPlaying = true;
            WakeActiveBehaviours();
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.fixedDeltaTime = deltaTime;
            WakeActiveBehaviours();

            // Each frame runs Start, then exactly one FixedUpdate on the frame's own step, then
            // Update. Unity may run FixedUpdate zero or several times per frame and also runs
            // LateUpdate, which this stub lacks.
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }

            foreach (MonoBehaviour behaviour in ActiveBehaviours())
                Call(behaviour, "FixedUpdate");

            foreach (MonoBehaviour behaviour in ActiveBehaviours())
                Call(behaviour, "Update");

            foreach (GameObject gameObject in destroyQueue)
                gameObject.Remove();

            destroyQueue.Clear();
            Input.EndFrame();
        }

        /// <summary>Drops every object, as loading another scene does.</summary>
        public static void Unload()
        {
            GameObject.all.Clear();
            destroyQueue.Clear();
            Input.Reset();
            // Drops values set but not yet written by Save, which Unity keeps across scene loads.
            PlayerPrefs.Forget();
            Application.isPlaying = false;
        }

        internal static void WakeActiveBehaviours()
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(behaviour => !behaviour.awoken))
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            return GameObject.all.Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>()).ToList();
        }

        private static void Call(MonoBehaviour behaviour, string methodName)
        {
            // An object switched off earlier in the same frame is skipped, as in the engine.
            if (!behaviour.gameObject.activeInHierarchy)
                return;

            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored here. In Unity, adding a component with this attribute also
        /// adds the required one.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Abs(float value) => Math.Abs(value);
        public static int CeilToInt(float value) => (int)Math.Ceiling(value);
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public enum KeyCode { E }

    /// <summary>Answers what the host holds or presses for the current frame.</summary>
    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        internal static void EndFrame() => keysDown.Clear();

        internal static void Reset()
        {
            axes.Clear();
            keysDown.Clear();
        }
    }

    /// <summary>Kept in a plain file beside the program, so saved values survive a restart.</summary>
    public static class PlayerPrefs
    {
        private static readonly string filePath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, int> values;

        private static Dictionary<string, int> Values => values ??= File.Exists(filePath)
            ? File.ReadAllLines(filePath).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void Save() => File.WriteAllLines(filePath, Values.Select(pair => pair.Key + "=" + pair.Value));

        public static void DeleteAll()
        {
            values = new Dictionary<string, int>();
            File.Delete(filePath);
        }

        internal static void Forget() => values = null;
    }

    /// <summary>
    /// As a record struct, == compares exactly, unlike Unity's Vector2, whose == allows a tiny
    /// difference.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0f, 0f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => MathF.Sqrt(sqrMagnitude);

        public void Normalize()
        {
            float length = magnitude;
            // Only an exact zero length is left alone. Unity sets vectors shorter than a tiny
            // threshold to zero.
            if (length > 0f)
                this = new Vector2(x / length, y / length);
        }

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 v, float factor) => new Vector2(v.x * factor, v.y * factor);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public record struct Vector3(float x, float y, float z);

    public record struct Vector3Int(int x, int y, int z);

    public record struct Vector2Int(int x, int y)
    {
        public static Vector2Int zero => new Vector2Int(0, 0);
        public static Vector2Int up => new Vector2Int(0, 1);
        public static Vector2Int down => new Vector2Int(0, -1);
        public static Vector2Int left => new Vector2Int(-1, 0);
        public static Vector2Int right => new Vector2Int(1, 0);
        public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
    }

    public struct BoundsInt
    {
        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        {
            this.xMin = xMin;
            this.yMin = yMin;
            size = new Vector3Int(sizeX, sizeY, sizeZ);
        }

        public int xMin { get; }
        public int yMin { get; }
        public Vector3Int size { get; }
        public int yMax => yMin + size.y;
    }
}
