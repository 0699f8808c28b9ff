// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable):
// no Java runs; each call logs the Java call it stands for, a call returning an object gets a new
// stand-in named after the call, and a runnable passed in is run at once.
using System;
using System.Linq;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        readonly string label;   // how the object shows as an argument in the log

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            label = className + "(" + Describe(args) + ")";
            Debug.Log("[java] new " + label);
        }

        // A class, or an object that a Java call returned.
        protected AndroidJavaObject(string className, string label)
        {
            this.className = className;
            this.label = label;
        }

        string shortName { get { return className.Substring(className.LastIndexOfAny(new[] { '.', '$' }) + 1); } }

        public void Call(string methodName, params object[] args) { Invoke(shortName + "." + methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Result<T>(Invoke(shortName + "." + methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { Invoke(shortName + "." + methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(Invoke(shortName + "." + methodName, args)); }

        public T GetStatic<T>(string fieldName)
        {
            string call = shortName + "." + fieldName;
            Debug.Log("[java] " + call);
            return Result<T>(call);
        }

        public void Dispose() { }

        static string Invoke(string call, object[] args)
        {
            Debug.Log("[java] " + call + "(" + Describe(args) + ")");
            foreach (object arg in args ?? new object[0])
            {
                var runnable = arg as AndroidJavaRunnable;
                if (runnable != null) runnable();
            }
            return call;
        }

        static T Result<T>(string call)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(call, call);
            return default(T);
        }

        static string Describe(object[] args)
        {
            return string.Join(", ", (args ?? new object[0]).Select(a =>
                a == null ? "null" : a is AndroidJavaObject ? ((AndroidJavaObject)a).label :
                a is string ? "\"" + a + "\"" : a is AndroidJavaRunnable ? "runnable" : a.ToString()));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, className) { Debug.Log("[java] class " + className); }
    }
}
