// Stands in for Unity's object model: Object, GameObject, Component, Behaviour and MonoBehaviour,
// with Instantiate, Destroy, the serialized defaults, the messages found by name, coroutines and
// invokes. EngineHost runs the frames that drive them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name = string.Empty;

        public virtual string name { get { return _name; } set { _name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other == null ? IsNull(this) : ReferenceEquals(this, other); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Prints the short type name, as in "Cube (GameObject)", where Unity prints the full name
        /// with its namespace, "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        /// <summary>
        /// Copies a GameObject (or a component's GameObject) with its children and components. The copy
        /// is named "Name(Clone)", has no parent and keeps activeSelf; references into the original
        /// point at their copies.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = Serialization.CloneTree(source, null, map, pairs);
            foreach (var pair in pairs)
            {
                Serialization.CopyFields(pair.Key, pair.Value, map);
            }
            copy.name = source.name + "(Clone)";
            if (copy.activeInHierarchy)
            {
                copy.Activate();
            }
            return (Object)map[original];
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { EngineHost.ScheduleDestroy(obj, t); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        Transform _transform;
        bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool rect = Array.IndexOf(types, typeof(RectTransform)) >= 0;
            _transform = rect ? new RectTransform() : new Transform();
            _transform.gameObject = this;
            components.Add(_transform);
            EngineHost.roots.Add(this);
            foreach (Type t in types)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get { return _activeSelf && !destroyed && (_transform.parentInternal == null || _transform.parentInternal.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            HierarchyChanged(was);
        }

        internal void HierarchyChanged(bool wasActive)
        {
            bool now = activeInHierarchy;
            if (now && !wasActive) Activate();
            else if (!now && wasActive) Deactivate();
        }

        /// <summary>Awake (once) and OnEnable for each behaviour of this object and its active children.</summary>
        internal void Activate()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !c.destroyed) mb.Activate();
            }
            foreach (Transform child in _transform.children.ToArray())
            {
                if (child.gameObject._activeSelf) child.gameObject.Activate();
            }
        }

        internal void Deactivate()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.Deactivate();
            }
            foreach (Transform child in _transform.children.ToArray())
            {
                if (child.gameObject._activeSelf) child.gameObject.Deactivate();
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(_transform is RectTransform))
            {
                _transform = RectTransform.Replace(_transform);
                return _transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Serialization.ApplyDefaults(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
        }

        internal void SetTransform(Transform t) { _transform = t; }

        internal void SetActiveSilently(bool value) { _activeSelf = value; }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>() { var all = GetComponentsInChildren<T>(); return all.Length > 0 ? all[0] : default(T); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectComponents(list, includeInactive);
            return list.ToArray();
        }

        void CollectComponents<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t) list.Add(t);
            }
            foreach (Transform child in _transform.children)
            {
                child.gameObject.CollectComponents(list, includeInactive);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (value == _enabled) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                {
                    if (value) mb.Activate(); else mb.Deactivate();
                }
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }

        internal bool enabledSilently { set { _enabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableSent;

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                EngineHost.SendMessage(this, "Awake");
            }
            if (enabled && !onEnableSent && !destroyed && gameObject.activeInHierarchy)
            {
                onEnableSent = true;
                EngineHost.SendMessage(this, "OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (onEnableSent)
            {
                onEnableSent = false;
                EngineHost.SendMessage(this, "OnDisable");
            }
            if (!gameObject.activeInHierarchy) EngineHost.StopCoroutines(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

        public Coroutine StartCoroutine(string methodName)
        {
            // Only parameterless methods are looked up here. Unity's string overload also takes an
            // optional single argument to pass to the method, which this stub lacks.
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName, 0);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, null), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, methodName);
            EngineHost.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { EngineHost.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time)
        {
            EngineHost.invokes.Add(new EngineHost.PendingInvoke { owner = this, method = methodName, time = Time.time + time, frame = Time.frameCount });
        }

        public void CancelInvoke() { EngineHost.invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string methodName) { EngineHost.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
        public bool IsInvoking(string methodName) { return EngineHost.invokes.Exists(i => i.owner == this && i.method == methodName); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// A running routine. It resumes on the frame after a null yield, once its seconds have passed
    /// after WaitForSeconds, or when the Coroutine (or nested IEnumerator) it yielded has ended.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        readonly IEnumerator routine;
        internal bool done;
        Coroutine waitFor;
        float resumeTime;
        int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }

        internal bool Due
        {
            get { return waitFor != null ? waitFor.done : Time.frameCount >= resumeFrame && Time.time >= resumeTime; }
        }

        internal void Advance()
        {
            waitFor = null;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                EngineHost.Report(e);
                more = false;
            }
            if (!more)
            {
                done = true;
                return;
            }
            object current = routine.Current;
            resumeFrame = Time.frameCount + 1;
            resumeTime = 0;
            if (current is WaitForSeconds w)
            {
                resumeTime = Time.time + w.seconds;
            }
            else if (current is Coroutine c)
            {
                waitFor = c;
            }
            else if (current is IEnumerator nested)
            {
                var child = new Coroutine(owner, nested, null);
                EngineHost.coroutines.Add(child);
                child.Advance();
                waitFor = child;
            }
        }
    }

    /// <summary>
    /// What Unity's serializer does for scripts: serialized fields are public or [SerializeField],
    /// not [NonSerialized], static, readonly or of a type it cannot keep.
    /// </summary>
    static class Serialization
    {
        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            // Nested containers such as int[][] or List<int[]> pass here, because the element type
            // is simply checked again. Unity's serializer does not keep nested containers, so it
            // leaves such fields out.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            return IsPlainSerializable(t) || (t.IsValueType && IsEngineType(t));
        }

        static bool IsPlainSerializable(Type t)
        {
            return !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
                && (t.IsDefined(typeof(SerializableAttribute), false) || (IsEngineType(t) && t.Namespace == "UnityEngine.Events"))
                && !t.IsGenericTypeDefinition && (t.IsClass || t.IsValueType);
        }

        static IEnumerable<FieldInfo> Fields(Type type, bool all)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (all ? !f.IsStatic : IsSerializedField(f)) yield return f;
                }
            }
        }

        /// <summary>Empty arrays, lists, strings, events and serializable classes for null serialized fields.</summary>
        internal static void ApplyDefaults(object target, int depth = 0)
        {
            // Defaults stop after depths 0 to 6 here, which is seven levels of nested serializable
            // classes. Unity's serializer goes on to a depth limit of ten.
            if (depth > 6 || (target is Component && IsEngineType(target.GetType()))) return;
            foreach (FieldInfo f in Fields(target.GetType(), false))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t == typeof(string)) value = string.Empty;
                    else if (t.IsGenericType || (IsPlainSerializable(t) && t.IsClass)) value = Activator.CreateInstance(t, true);
                    if (value != null && !t.IsArray && t != typeof(string) && !t.IsGenericType) ApplyDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        internal static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            source.transform.CopyLocalTo(copy.transform);
            if (parent != null) copy.transform.SetParentSilently(parent);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, copy.transform, map, pairs);
            }
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            bool all = IsEngineType(from.GetType());
            if (from is Behaviour b) ((Behaviour)to).enabledSilently = b.enabled;
            foreach (FieldInfo f in Fields(from.GetType(), all))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (value is Object || t.IsPrimitive || t.IsEnum || value is string || typeof(Delegate).IsAssignableFrom(t))
            {
                return map.TryGetValue(value, out object mapped) ? mapped : value;
            }
            // Plain objects reached twice are copied once, so shared references and cycles survive
            // the copy. Unity stores plain serializable classes inline, so two fields that shared
            // one object each get a separate copy after Instantiate.
            if (map.TryGetValue(value, out object seen)) return seen;
            if (value is Array array)
            {
                Array a = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = a;
                for (int i = 0; i < array.Length; i++) a.SetValue(CopyValue(array.GetValue(i), map), i);
                return a;
            }
            if (value is IList list && t.IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(t);
                map[value] = l;
                foreach (object item in list) l.Add(CopyValue(item, map));
                return l;
            }
            // Structs come back unchanged, so an Object reference inside a serializable struct
            // still points into the original hierarchy. Unity's Instantiate would point it at the
            // matching copy.
            if (t.IsValueType || !IsPlainSerializable(t)) return value;
            object copy = Activator.CreateInstance(t, true);
            map[value] = copy;
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
