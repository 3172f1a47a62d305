// Stand-in for the Unity engine's core module (UnityEngine.CoreModule), which can't be had here:
// objects, components, transforms, the scene, logging and time, with only the members the plug-in
// and its host call. Destroy is immediate, and transforms keep world positions of their own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum KeyCode { Space = 32, W = 119 }

    public class Object
    {
        internal bool destroyed;
        private string objectName;
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.DestroyNow();
            }
            else if (obj is Component c && !c.destroyed)
            {
                // Nothing stops a Transform from being removed here, which leaves its GameObject
                // without one; Unity refuses to destroy a Transform component and logs an error
                // asking for the GameObject to be destroyed instead.
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                c.SendMessage("OnDestroy");
            }
        }

        /// <summary>
        /// This stub does nothing here; in Unity the target's root object is kept alive when a new
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Components of type T on active objects only, as in Unity.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public static class Resources
    {
        /// <summary>Every live object of type T, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            GameObject.scene.Cast<Object>().Concat(GameObject.scene.SelectMany(g => g.components)).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            scene.Add(this);
        }

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is sent to the components, as Unity
        /// sends when the object's active state changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component and runs its Awake, as Unity does.</summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Awake runs here even when the GameObject is inactive; Unity holds it back until the
            // object first becomes active, and also sends OnEnable, which this stub never sends.
            c.SendMessage("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Hierarchy().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        private IEnumerable<GameObject> Hierarchy() =>
            new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Hierarchy()));

        /// <summary>Finds an active object by name, or by a "A/B/C" path of names up its parents.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in scene.Where(g => g.activeInHierarchy && g.name == path[^1]))
            {
                Transform t = go.transform;
                int i = path.Length - 2;
                for (; i >= 0 && t.parent != null && t.parent.name == path[i]; i--)
                {
                    t = t.parent;
                }
                if (i < 0)
                {
                    return go;
                }
            }
            return null;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray())
            {
                c.destroyed = true;
                c.SendMessage("OnDestroy");
            }
            transform.SetParent(null);
            scene.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool enabled { get; set; } = true;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.activeInHierarchy ? t.GetComponent<T>() : default;
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => gameObject.GetComponentsInChildren<T>(false).FirstOrDefault();

        internal void SendMessage(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// worldPositionStays is ignored, and the position never moves either way. Unity, given
        /// false, keeps the local position instead, so the world position shifts to follow the new
        /// parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public class Logger
    {
        public ILogHandler logHandler { get; set; }
        public Logger(ILogHandler handler) => logHandler = handler;
        public void Log(LogType logType, object message) => logHandler.LogFormat(logType, null, "{0}", message);
    }

    /// <summary>Unity's own handler: hands each message to Application.logMessageReceived.</summary>
    internal class DebugLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args) =>
            Application.CallLogCallback(string.Format(format, args), Environment.StackTrace, logType);

        public void LogException(Exception exception, Object context) =>
            Application.CallLogCallback(exception.Message, exception.StackTrace, LogType.Exception);
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger(new DebugLogHandler());
        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>The engine's own messages arrive here without passing the managed log handler.</summary>
        public static void CallLogCallback(string message, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(message, stackTrace, type);
    }

    /// <summary>Advanced frame by frame by the host.</summary>
    public static class Time
    {
        /// <summary>
        /// Both are settable in this stub; in Unity they are read-only and the engine updates them
        /// each frame.
        /// </summary>
        public static float time { get; set; }
        public static float deltaTime { get; set; }
    }

    public static class LayerMask
    {
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "ScanNode" };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }
}
