// Stand-in for the Unity engine (UnityEngine), not the engine: only the members that the scripts in src/
// and the example call. Logs print to the console and raise Application.logMessageReceived, as the
// engine does; GameObject keeps the components it is given so that the example can call their Update.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum RuntimePlatform { LinuxEditor }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

        static void Write(object message, LogType type)
        {
            Console.Error.WriteLine(type + ": " + message);
            Application.RaiseLogMessage(message?.ToString(), Environment.StackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static string version => "1.0";
        public static string unityVersion => "stand-in";
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;
        public static string temporaryCachePath => Path.TrimEndingDirectorySeparator(Path.GetTempPath());

        public static void Quit() { quitting?.Invoke(); }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public class Object
    {
        protected static readonly List<Object> s_live = new List<Object>();

        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            lock (s_live)
                return s_live.OfType<T>().ToArray();
        }
    }

    public class MonoBehaviour : Object { }

    public class GameObject : Object
    {
        public GameObject(string name) { }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            lock (s_live)
                s_live.Add(component);
            return component;
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message) { }
    }

    public static class Assert
    {
        public static void IsNotNull(object value)
        {
            if (value == null)
                throw new AssertionException("Value was null.");
        }
    }
}
