// Stands in for the Unity engine (UnityEngine.dll): attributes, input, time, application, debug, resources and scene loading. A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // ---------------- attributes ----------------
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here, while Unity's HeaderAttribute keeps it in a public
        /// header field for the inspector.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped here, while Unity's RangeAttribute keeps them in public min and
        /// max fields, so nothing here records a field's allowed range.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        internal int order { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // ---------------- input ----------------
    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        C = 99,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        LeftShift = 304,
        LeftControl = 306
    }

    // Keys held, and the edges of this frame; the host presses them through StandIn.
    public class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Taps = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, float> s_FrameAxes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        /// <summary>
        /// An axis the host has not set reads 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis name not set up in the input manager.
        /// </summary>
        public static float GetAxis(string axisName) =>
            s_FrameAxes.TryGetValue(axisName, out float v) || s_Axes.TryGetValue(axisName, out v) ? v : 0f;

        internal static void Press(KeyCode key)
        {
            if (s_Held.Add(key))
            {
                s_Down.Add(key);
            }
        }

        internal static void Release(KeyCode key)
        {
            if (s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        // Edges last one frame; a tapped key is let go after the frame that saw it pressed.
        internal static void EndOfFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_FrameAxes.Clear();
            foreach (KeyCode key in s_Taps)
            {
                Release(key);
            }
            s_Taps.Clear();
        }

        internal static void Reset()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Taps.Clear();
            s_Axes.Clear();
            s_FrameAxes.Clear();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    // ---------------- time / application / debug / resources ----------------
    public class Time
    {
        // Inside FixedUpdate, deltaTime is the fixed step and time the fixed clock, as in Unity.
        public static float deltaTime => PlayerLoop.s_InFixedStep ? fixedDeltaTime : (float)PlayerLoop.s_FrameTime;
        public static float time => (float)(PlayerLoop.s_InFixedStep ? PlayerLoop.FixedTime : PlayerLoop.s_Time);
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
    }

    /// <summary>
    /// Unity's LogType also has Assert, with the value 1, which this stub lacks.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public class Application
    {
        internal static string s_DataPath;
        internal static bool s_Quit;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static bool isEditor => StandIn.IsEditor;
        public static bool isPlaying => StandIn.IsPlaying;
        public static string dataPath => s_DataPath ?? System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
        public static bool runInBackground { get; set; }

        // OnApplicationQuit to every active component; the host ends when it sees StandIn.HasQuit.
        public static void Quit()
        {
            // Unity ignores Quit in the editor, but this stub quits whatever StandIn reports about
            // the editor, and a second call does nothing.
            if (s_Quit)
            {
                return;
            }
            s_Quit = true;
            PlayerLoop.SendToAll("OnApplicationQuit");
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            if (StandIn.LogToConsole)
            {
                Console.WriteLine((type == LogType.Log ? "[log] " : "[error] ") + condition);
                if (type == LogType.Exception)
                {
                    Console.WriteLine(stackTrace);
                }
            }
            logMessageReceived?.Invoke(condition, stackTrace ?? Environment.StackTrace, type);
        }

        internal static void ClearLogHandlers() => logMessageReceived = null;
    }

    public class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString() ?? "Null", null, LogType.Log);
        public static void LogError(object message) => Application.Log(message?.ToString() ?? "Null", null, LogType.Error);

        // A script's exception, as Unity's console shows it.
        internal static void LogException(Exception e)
        {
            string trace = e.StackTrace ?? "";
            int reflection = trace.IndexOf("  at (wrapper managed-to-native) System.Reflection", StringComparison.Ordinal);
            Application.Log(e.GetType().FullName + ": " + e.Message, reflection > 0 ? trace.Substring(0, reflection).TrimEnd() : trace, LogType.Exception);
        }
    }

    // Reads from every folder named Resources under Application.dataPath.
    public sealed class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = Find(path);
            if (file == null)
            {
                return null;
            }
            string name = System.IO.Path.GetFileNameWithoutExtension(file);
            if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
            {
                var asset = (ScriptableObject)Serializer.New(systemTypeInstance);
                Serializer.ApplyDefaults(asset);
                JsonUtility.Overwrite(System.IO.File.ReadAllText(file), asset);
                asset.name = name;
                return asset;
            }
            if (systemTypeInstance == typeof(Material))
            {
                // Only the file's name is used, so the material has none of the asset's
                // properties, where Unity loads the whole material.
                return new Material { name = name };
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                return new TextAsset(System.IO.File.ReadAllText(file)) { name = name };
            }
            // Any other type, such as a prefab or texture, gives null here even when a matching
            // file exists, where Unity would load it.
            return null;
        }

        public static T Load<T>(string path)
            where T : Object => Load(path, typeof(T)) as T;

        static string Find(string path)
        {
            string root = Application.dataPath;
            if (!System.IO.Directory.Exists(root))
            {
                return null;
            }
            string dir = System.IO.Path.GetDirectoryName(path) ?? "";
            string stem = System.IO.Path.GetFileName(path);
            var folders = System.IO.Directory.GetDirectories(root, "Resources", System.IO.SearchOption.AllDirectories);
            foreach (string resources in folders.OrderBy(f => f, StringComparer.Ordinal))
            {
                string folder = System.IO.Path.Combine(resources, dir);
                if (!System.IO.Directory.Exists(folder))
                {
                    continue;
                }
                foreach (string file in System.IO.Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (System.IO.Path.GetFileNameWithoutExtension(file) == stem && !file.EndsWith(".meta"))
                    {
                        return file;
                    }
                }
            }
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // Loads at the end of the frame the scene the host registered with StandIn.RegisterScene.
    public class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => PlayerLoop.RequestScene(sceneBuildIndex);
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
