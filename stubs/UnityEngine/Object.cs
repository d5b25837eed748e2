// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour): plain C#, only the members the game's scripts and the player's scene use.
// Unity itself is not here; EngineHost (EngineHost.cs) runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum Space { World, Self }

    public class Object
    {
        internal bool m_destroyed;
        private string m_name = string.Empty;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        /// <summary>
        /// This compares references only. In Unity, a destroyed object's Equals(null) is true, as
        /// with ==, but here it is false.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            EngineHost.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// The body is empty, so nothing changes here, unlike Unity, which keeps the target alive
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object Instantiate(Object original)
        {
            return EngineHost.Clone(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return EngineHost.Clone(original, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in EngineHost.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) return go;
                foreach (Component c in go.m_components)
                {
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_registered;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_components.Add(new Transform { m_gameObject = this });
            EngineHost.Register(this);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            if (register) EngineHost.Register(this);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform parent = transform.parent;
                return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive && !isActive) EngineHost.OnDeactivated(this);
            if (!wasActive && isActive) EngineHost.OnActivated(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                Transform old = transform;
                if (type == typeof(Transform) || old is RectTransform) return old;
                RectTransform rect = new RectTransform();
                rect.m_gameObject = this;
                old.CopyTo(rect);
                m_components[0] = rect;
                return rect;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            EngineHost.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                Collect(child.gameObject, includeInactive, result);
            }
        }

        /// <summary>
        /// The options argument is ignored. With RequireReceiver, Unity logs an error when no
        /// component has the method, but this stub stays silent.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || c.m_destroyed) continue;
                b.CallByName(methodName, value, true);
            }
        }

        public static GameObject Find(string name)
        {
            // This only matches the exact object name. Unity also accepts a '/'-separated path and
            // walks down the hierarchy to find the object.
            return EngineHost.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            return EngineHost.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.transform; } }

        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                MonoBehaviour b = this as MonoBehaviour;
                if (b != null && m_gameObject.activeInHierarchy && b.m_awoken)
                {
                    b.CallByName(value ? "OnEnable" : "OnDisable", null, false);
                }
            }
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal string m_methodName;
        internal MonoBehaviour m_owner;
        internal object m_waitFor;
        internal float m_resumeAt;
        internal bool m_done;
        internal float m_key;
        internal long m_seq;
        private static long s_sequence;

        internal bool Ready()
        {
            if (m_waitFor is WaitForSeconds) return Time.time >= m_resumeAt;
            if (m_waitFor is WWW) return ((WWW)m_waitFor).isDone;
            if (m_waitFor is Coroutine) return ((Coroutine)m_waitFor).m_done;
            return true;
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal void Step()
        {
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    EngineHost.LogException(e);
                    m_done = true;
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) m_done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    m_stack.Push((IEnumerator)current);
                    continue;
                }
                m_waitFor = current;
                if (current is WaitForSeconds) m_resumeAt = Time.time + ((WaitForSeconds)current).m_seconds;
                // Coroutines due in the same frame resume in the order their waits end, then in
                // the order they yielded, as Unity's delayed calls do.
                m_key = current is WaitForSeconds ? m_resumeAt : Time.time;
                m_seq = ++s_sequence;
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        internal readonly List<KeyValuePair<string, float>> m_invokes = new List<KeyValuePair<string, float>>();

        public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = FindMethod(GetType(), methodName, value != null ? 1 : 0);
            if (method == null) throw new MissingMethodException(GetType().Name, methodName);
            IEnumerator routine = (IEnumerator)method.Invoke(this, value != null ? new object[] { value } : null);
            return Begin(routine, methodName);
        }

        private Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_methodName = methodName, m_owner = this };
            c.m_stack.Push(routine);
            m_coroutines.Add(c);
            c.Step();
            if (c.m_done) m_coroutines.Remove(c);
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_coroutines.Where(c => c.m_methodName == methodName).ToList()) Stop(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) Stop(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_coroutines.ToList()) Stop(c);
        }

        private void Stop(Coroutine c)
        {
            c.m_done = true;
            m_coroutines.Remove(c);
        }

        public void Invoke(string methodName, float time)
        {
            m_invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
        }

        public bool IsInvoking(string methodName) { return m_invokes.Any(i => i.Key == methodName); }

        public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.Key == methodName); }

        public void CancelInvoke() { m_invokes.Clear(); }

        /// <summary>
        /// Calls a method by name, private ones too, as Unity's messages do. A method returning
        /// IEnumerator is started as a coroutine.
        /// </summary>
        internal void CallByName(string methodName, object value, bool allowArgument)
        {
            MethodInfo method = null;
            if (allowArgument && value != null) method = FindMethod(GetType(), methodName, 1);
            if (method == null) method = FindMethod(GetType(), methodName, 0);
            if (method == null && allowArgument) method = FindMethod(GetType(), methodName, 1);
            if (method == null) return;
            object[] args = null;
            if (method.GetParameters().Length == 1)
            {
                args = new object[] { ConvertArgument(value, method.GetParameters()[0].ParameterType) };
            }
            object result;
            try
            {
                result = method.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                EngineHost.LogException(e.InnerException);
                return;
            }
            if (result is IEnumerator && gameObject.activeInHierarchy) Begin((IEnumerator)result, methodName);
        }

        private static object ConvertArgument(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Looked up once per type, name and parameter count: Update is found every frame.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            MethodInfo found;
            if (s_methods.TryGetValue((type, name, parameterCount), out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
            }
            s_methods[(type, name, parameterCount)] = found;
            return found;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored, and AddComponent never adds the required component, unlike Unity,
        /// which adds it automatically.
        /// </summary>
        public RequireComponent(Type type) { }
    }
}
