// Stand-in for the Unity engine's player loop: the object registry, scene loading in Unity's
// order (every field set, then all Awakes, then Start before a component's first Update), the
// frame step (Start, Update, physics, coroutines, invokes, destroys), Instantiate and Destroy.
// EngineHost is not a Unity type: it is the hook through which the host program (player/) and
// the tests drive frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
    }

    public static class EngineHost
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> s_pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static bool s_loading;

        /// <summary>Where Application.persistentDataPath points; the host sets it.</summary>
        public static string persistentDataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "PersistentData");

        /// <summary>The folder that Resources.Load reads; the game's Resources folder copied beside it.</summary>
        public static string resourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The folder for Application.streamingAssetsPath.</summary>
        public static string streamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// An exception in a script is reported and the frame goes on, as in Unity; the host may
        /// listen (the player prints it).
        /// </summary>
        public static event Action<Exception> ExceptionLogged;

        internal static void LogException(Exception e)
        {
            Action<Exception> handler = ExceptionLogged;
            if (handler != null) handler(e);
            else Console.Error.WriteLine("exception: " + e);
        }

        /// <summary>Clears every object, timer and static the engine keeps, for a new scene.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToList())
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components) c.m_destroyed = true;
            }
            s_objects.Clear();
            s_pendingDestroys.Clear();
            Time.timeScale = 1f;
            Time.time = 0f;
            Time.unscaledTime = 0f;
            Time.frameCount = 0;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Physics.Reset();
            PlayerPrefs.Reload();
            EasyTouch.ClearHandlers();
        }

        /// <summary>
        /// Loads a scene as Unity does: build() creates the objects and sets their fields, then
        /// every active component is woken, before any Start.
        /// </summary>
        public static void LoadScene(Action build)
        {
            s_loading = true;
            try
            {
                build();
            }
            finally
            {
                s_loading = false;
            }
            foreach (GameObject go in s_objects.ToList())
            {
                if (go.activeInHierarchy) AwakeAll(go);
            }
        }

        /// <summary>One frame: Start, Update, physics, coroutines, invokes, then destroys.</summary>
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            // Time.deltaTime here is the raw step times the scale, with no upper limit, whereas
            // Unity caps it at Time.maximumDeltaTime after a long frame.
            Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;

            List<MonoBehaviour> behaviours = LiveBehaviours();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.m_started && Runs(b))
                {
                    b.m_started = true;
                    b.CallByName("Start", null, false);
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                // Only Start and Update are called in this loop; LateUpdate, which Unity calls
                // after every Update each frame, is never called here.
                if (b.m_started && Runs(b)) b.CallByName("Update", null, false);
            }

            // Physics runs once per frame here, after Update, by the scaled frame time, and no
            // FixedUpdate is called; Unity simulates in fixed-size steps, zero or more per frame,
            // before Update.
            Physics.Simulate(Time.deltaTime);

            List<Coroutine> due = LiveBehaviours().SelectMany(b => b.m_coroutines)
                .Where(c => !c.m_done && c.Ready()).OrderBy(c => c.m_key).ThenBy(c => c.m_seq).ToList();
            foreach (Coroutine c in due)
            {
                if (c.m_done || c.m_owner.m_destroyed || !c.Ready()) continue;
                c.Step();
                if (c.m_done) c.m_owner.m_coroutines.Remove(c);
            }

            foreach (MonoBehaviour b in LiveBehaviours())
            {
                foreach (KeyValuePair<string, float> invoke in b.m_invokes.ToList())
                {
                    if (invoke.Value > Time.time || b.m_destroyed) continue;
                    if (!b.m_invokes.Remove(invoke)) continue;
                    b.CallByName(invoke.Key, null, false);
                }
            }

            foreach (KeyValuePair<Object, float> pending in s_pendingDestroys.ToList())
            {
                if (pending.Value <= Time.time)
                {
                    s_pendingDestroys.Remove(pending);
                    DestroyNow(pending.Key);
                }
            }
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.m_destroyed && b.m_awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> result = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects.ToList())
            {
                if (go.m_destroyed) continue;
                foreach (Component c in go.m_components.ToList())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null && !b.m_destroyed) result.Add(b);
                }
            }
            return result;
        }

        public static IEnumerable<GameObject> AllObjects()
        {
            return s_objects.Where(go => !go.m_destroyed).ToList();
        }

        /// <summary>
        /// Takes an object and its children out of the scene, as a prefab asset: never woken,
        /// updated or found, only instantiated.
        /// </summary>
        public static GameObject Prefab(GameObject go)
        {
            foreach (GameObject d in Descendants(go).ToList())
            {
                s_objects.Remove(d);
                d.m_registered = false;
            }
            return go;
        }

        internal static void Register(GameObject go)
        {
            if (go.m_registered) return;
            go.m_registered = true;
            s_objects.Add(go);
        }

        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && !s_loading && c.gameObject.activeInHierarchy) Wake(b);
        }

        internal static void OnActivated(GameObject go)
        {
            if (s_loading) return;
            AwakeAll(go);
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>())
            {
                // Here OnEnable goes only to components that have already run Start. One that was
                // woken but deactivated before its first frame gets no OnEnable when it is
                // reactivated, whereas Unity calls OnEnable on every enabled component each time
                // its object becomes active.
                if (b.enabled && b.m_started) b.CallByName("OnEnable", null, false);
            }
        }

        internal static void OnDeactivated(GameObject go)
        {
            foreach (MonoBehaviour b in Descendants(go).SelectMany(g => g.GetComponents<MonoBehaviour>()))
            {
                b.StopAllCoroutines();
                // OnDisable goes to every awoken, enabled behaviour under the object, including
                // behaviours in children that were already inactive, whereas Unity calls it only
                // on those that were active until now.
                if (b.m_awoken && b.enabled) b.CallByName("OnDisable", null, false);
            }
        }

        private static void AwakeAll(GameObject go)
        {
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (!b.m_awoken) Wake(b);
            }
        }

        private static void Wake(MonoBehaviour b)
        {
            b.m_awoken = true;
            b.CallByName("Awake", null, false);
            if (b.enabled && !b.m_destroyed) b.CallByName("OnEnable", null, false);
        }

        private static IEnumerable<GameObject> Descendants(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.m_children.ToList())
            {
                foreach (GameObject d in Descendants(child.gameObject)) yield return d;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (GameObject d in Descendants(go).Reverse().ToList())
                {
                    foreach (Component c in d.m_components.ToList()) DestroyComponent(c);
                    d.m_destroyed = true;
                    s_objects.Remove(d);
                }
                Transform parent = go.transform.m_parent;
                if (!ReferenceEquals(parent, null)) parent.m_children.Remove(go.transform);
                return;
            }
            Component component = obj as Component;
            // A Transform is skipped here without any message, whereas Unity logs an error when
            // asked to destroy one.
            if (component != null && !(component is Transform))
            {
                DestroyComponent(component);
                component.gameObject.m_components.Remove(component);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                b.StopAllCoroutines();
                b.CancelInvoke();
                if (b.m_awoken && c.gameObject.activeInHierarchy)
                {
                    if (b.enabled) b.CallByName("OnDisable", null, false);
                }
                if (b.m_awoken) b.CallByName("OnDestroy", null, false);
            }
            c.m_destroyed = true;
        }

        /// <summary>
        /// Instantiate: copies the object with its children and components; references inside the
        /// copy that point into the original point into the copy. The copy is woken at once.
        /// </summary>
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject;
            if (source == null) source = ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Value is Component && !(pair.Value is Transform)) Remap((Component)pair.Value, map);
            }
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!s_loading && copy.activeInHierarchy) AwakeAll(copy);
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;
            foreach (Component c in source.m_components)
            {
                if (c.m_destroyed) continue;
                Component cc;
                if (c is Transform)
                {
                    Transform t = (Transform)c;
                    Transform tc = (Transform)Activator.CreateInstance(c.GetType(), true);
                    tc.localPosition = t.localPosition;
                    tc.localRotation = t.localRotation;
                    tc.localScale = t.localScale;
                    if (t is RectTransform) ((RectTransform)tc).sizeDelta = ((RectTransform)t).sizeDelta;
                    cc = tc;
                }
                else
                {
                    cc = (Component)MemberwiseCopy(c);
                }
                cc.m_gameObject = copy;
                copy.m_components.Add(cc);
                map[c] = cc;
            }
            if (!ReferenceEquals(parent, null))
            {
                copy.transform.m_parent = parent;
                parent.m_children.Add(copy.transform);
            }
            Register(copy);
            foreach (Transform child in source.transform.m_children.ToList())
            {
                CopyHierarchy(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static object MemberwiseCopy(Component c)
        {
            // MemberwiseClone copies every field, including private and non-serialized ones, and
            // the copy shares reference values such as lists and arrays of non-Object elements
            // with the original. Remap redirects only plain Object fields and arrays of Objects,
            // so a List of Objects still points into the original. Unity's Instantiate copies only
            // serialized fields, gives the copy its own lists, and redirects references inside
            // them.
            object copy = s_memberwiseClone.Invoke(c, null);
            MonoBehaviour b = copy as MonoBehaviour;
            if (b != null)
            {
                SetField(b, "m_coroutines", new List<Coroutine>());
                SetField(b, "m_invokes", new List<KeyValuePair<string, float>>());
                b.m_awoken = false;
                b.m_started = false;
            }
            ((Component)copy).m_destroyed = false;
            return copy;
        }

        private static void SetField(object target, string name, object value)
        {
            typeof(MonoBehaviour).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static void Remap(Component copy, Dictionary<Object, Object> map)
        {
            for (Type t = copy.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(copy);
                    Object unityObject = value as Object;
                    if (unityObject != null && map.ContainsKey(unityObject))
                    {
                        f.SetValue(copy, map[unityObject]);
                    }
                    else if (value is Array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        Array array = (Array)((Array)value).Clone();
                        for (int i = 0; i < array.Length; i++)
                        {
                            Object item = array.GetValue(i) as Object;
                            if (item != null && map.ContainsKey(item)) array.SetValue(map[item], i);
                        }
                        f.SetValue(copy, array);
                    }
                }
            }
        }
    }
}
