// Stand-in for the engine: Debug logging to the console, UnityException, and the Java bridge (absent off a device).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void LogWarning(object message) { Console.Out.WriteLine("[warning] " + message); }
        public static void LogError(object message) { Console.Out.WriteLine("[error] " + message); }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    // There is no Java VM here, so constructing one throws, as off a device.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new UnityException("No Java VM: cannot create " + className);
        }

        public T Call<T>(string methodName, params object[] args) { return default; }
        public T Get<T>(string fieldName) { return default; }
        public T CallStatic<T>(string methodName, params object[] args) { return default; }
        public T GetStatic<T>(string fieldName) { return default; }
        public void Dispose() { }
    }

    public class AndroidJavaException : Exception { }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
