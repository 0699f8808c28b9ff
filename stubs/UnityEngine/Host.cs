// Stands in for the part of Unity that runs a scene: loads its root objects, steps frames (Start,
// Update, invokes, coroutines, LateUpdate, destroys) on real time, and sends the app's messages.
// The host program (the example, the tests) calls it; the phone's state is in Phone.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal struct PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public int frame;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Exceptions thrown by the scripts' messages, coroutines and invokes, as Unity logs them.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        static partial void ResetPhone();
        static partial void EndFramePhone();

        /// <summary>Activates the scene's root objects (built inactive) as a scene load does.</summary>
        public static void LoadScene(params GameObject[] sceneRoots)
        {
            foreach (GameObject root in sceneRoots) root.SetActive(true);
        }

        /// <summary>One frame.</summary>
        public static void Step()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            // The 0.3333333 cap matches Unity's default maximumDeltaTime. Unity lets a project
            // change that value, but here it is fixed.
            Time.deltaTime = Time.frameCount == 0 ? Time.fixedDeltaTime : Mathf.Min(now - Time.time, 0.3333333f);
            Time.time = now;
            Time.frameCount++;

            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    SendMessage(mb, "Start");
                }
            }
            // Each frame sends Start, Update and LateUpdate but never FixedUpdate. Unity also runs
            // FixedUpdate on fixed time steps.
            Each("Update");

            foreach (PendingInvoke inv in invokes.ToArray())
            {
                if (inv.time > Time.time || inv.frame >= Time.frameCount || !invokes.Remove(inv)) continue;
                if (!inv.owner.destroyed) SendMessage(inv.owner, inv.method);
            }

            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (co.Due) co.Advance();
            }
            coroutines.RemoveAll(c => c.done);

            Each("LateUpdate");

            foreach (var d in destroys.ToArray())
            {
                if (d.Value > Time.time) continue;
                destroys.Remove(d);
                DestroyNow(d.Key);
            }
            EndFramePhone();
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) SendMessage(mb, message);
            }
        }

        /// <summary>OnApplicationPause(paused) to every active behaviour, as when the app is sent away and back.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.isActiveAndEnabled) SendMessage(mb, "OnApplicationPause", paused);
            }
        }

        /// <summary>Drops every object and pending work, restarts the clock and the phone: a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToArray()) MarkDestroyed(go);
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            exceptions.Clear();
            Time.time = 0;
            Time.deltaTime = 0;
            Time.frameCount = 0;
            clock = Stopwatch.StartNew();
            ResetPhone();
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            exceptions.Add(e);
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.FullName + "." + name + "/" + parameters;
            MethodInfo found;
            lock (methods)
            {
                if (methods.TryGetValue(key, out found)) return found;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == parameters) { found = m; break; }
                    }
                }
                methods[key] = found;
            }
            return found;
        }

        /// <summary>Calls the message of that name if the behaviour's type has one; an exception is logged, not thrown.</summary>
        internal static void SendMessage(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                m.Invoke(mb, args);
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == owner && (methodName == null || co.methodName == methodName)) co.done = true;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) go.Deactivate();
                SendDestroy(go);
                if (go.transform.parentInternal != null) go.transform.parentInternal.children.Remove(go.transform);
                MarkDestroyed(go);
                roots.Remove(go);
                return;
            }
            var c = obj as Component;
            if (c == null) { obj.destroyed = true; return; }   // an asset such as a texture
            if (c is MonoBehaviour mb)
            {
                if (mb.gameObject.activeInHierarchy) mb.Deactivate();
                StopCoroutines(mb, null);
                SendMessage(mb, "OnDestroy");
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }

        static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) SendMessage(mb, "OnDestroy");
            }
            foreach (Transform child in go.transform.children.ToArray()) SendDestroy(child.gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    behaviours.Remove(mb);
                    StopCoroutines(mb, null);
                    invokes.RemoveAll(i => i.owner == mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) MarkDestroyed(child.gameObject);
        }
    }

    /// <summary>
    /// Has no timeScale, unscaledTime or maximumDeltaTime, so time follows the real clock at full
    /// speed. In Unity's Time these values can be set.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Equals time here. In Unity, fixedTime advances in fixedDeltaTime steps and can lag
        /// behind time.
        /// </summary>
        public static float fixedTime { get { return time; } }
        /// <summary>
        /// Fixed at 0.02 with no setter. In Unity, 0.02 is only the default and the value can be
        /// set.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static int frameCount { get; internal set; }
    }
}
