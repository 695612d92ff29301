// Stand-in for the engine: the host side that runs frames, sends the messages and copies objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Driven by the start and the tests: Reset, then Step or Run frames; input goes in through
    /// PressKey and Tap.
    /// </summary>
    public static class Engine
    {
        internal class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<PendingInvoke> invokes = new List<PendingInvoke>();
        static List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        static float _fixedAccumulator;

        /// <summary>
        /// Exceptions thrown by the game's messages: printed and kept, as the engine logs them and
        /// goes on.
        /// </summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        public static bool quitRequested { get; internal set; }

        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            invokes.Clear();
            _destroys.Clear();
            exceptions.Clear();
            _fixedAccumulator = 0f;
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            Screen.SetResolution(1080, 1920, true);
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            AudioListener.volume = 1f;
            Social.Active = null;
        }

        public static void PressKey(KeyCode key)
        {
            Input.pressed.Add(key);
        }

        public static void Tap(float x, float y)
        {
            Input.tapped = true;
            Input.mousePosition = new Vector3(x, y, 0f);
        }

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (float t = 0f; t < seconds - 1e-4f && !quitRequested; t += dt)
            {
                Step(dt);
            }
        }

        /// <summary>
        /// One frame: fixed steps on scaled time, Start, Update, Invoke timers, OnAnimatorMove,
        /// LateUpdate, then the deferred destroys.
        /// </summary>
        public static void Step(float dt)
        {
            Input.BeginFrame();
            Time.Advance(dt);
            _fixedAccumulator += Time.deltaTime;
            while (Time.timeScale > 0f && _fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                RunStarts();
                Broadcast("FixedUpdate", true);
                Physics.Simulate(Time.fixedDeltaTime);
            }
            RunStarts();
            Broadcast("Update", true);
            RunInvokes();
            foreach (Animator animator in AllComponents<Animator>())
            {
                if (animator.isActiveAndEnabled)
                {
                    foreach (MonoBehaviour mb in animator.GetComponents<MonoBehaviour>())
                    {
                        Send(mb, "OnAnimatorMove");
                    }
                }
            }
            Broadcast("LateUpdate", true);
            RunDestroys();
            Input.EndFrame();
        }

        internal static List<T> AllComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (GameObject g in objects.ToArray())
            {
                found.AddRange(g.GetComponents<T>());
            }
            return found;
        }

        internal static void Broadcast(string message, bool onlyStarted, params object[] args)
        {
            foreach (MonoBehaviour mb in AllComponents<MonoBehaviour>())
            {
                if (!mb.destroyed && mb.isActiveAndEnabled && (mb.started || !onlyStarted))
                {
                    Send(mb, message, args);
                }
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in AllComponents<MonoBehaviour>())
            {
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke i in invokes.ToArray())
            {
                if (i.time <= Time.time && invokes.Remove(i) && !i.target.destroyed)
                {
                    Send(i.target, i.method);
                }
            }
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in _destroys.ToArray())
            {
                if (d.Value <= Time.time)
                {
                    _destroys.Remove(d);
                    DestroyNow(d.Key);
                }
            }
        }

        /// <summary>
        /// Calls a message by name on a public or private method, as the engine does; a method
        /// with one parameter gets the first argument (or true, for OnApplicationPause).
        /// </summary>
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            Type type = target.GetType();
            string key = type.FullName + "." + message;
            MethodInfo method;
            if (!_methods.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == message && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                        {
                            method = m;
                        }
                    }
                }
                _methods[key] = method;
            }
            if (method == null)
            {
                return;
            }
            object[] parameters = method.GetParameters().Length == 0 ? null : new object[] { args.Length > 0 ? args[0] : (object)true };
            try
            {
                method.Invoke(target, parameters);
            }
            catch (TargetInvocationException e)
            {
                exceptions.Add(e.InnerException);
                Console.Error.WriteLine("[exception] " + type.Name + "." + message + ": " + e.InnerException);
            }
        }

        internal static Component CreateComponent(GameObject g, Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = g;
            if (component is RectTransform && !(g.transform is RectTransform))
            {
                Transform old = g.transform;
                RectTransform rt = (RectTransform)component;
                rt.localPosition = old.localPosition;
                rt.localRotation = old.localRotation;
                rt.localScale = old.localScale;
                Transform parent = old.parent;
                old.SetParent(null, false);
                foreach (Transform child in old.children.ToArray())
                {
                    child.SetParent(rt, false);
                }
                g.components[g.components.IndexOf(old)] = rt;
                g.transform = rt;
                rt.SetParent(parent, false);
                return rt;
            }
            g.components.Add(component);
            return component;
        }

        /// <summary>
        /// Awake on first activation, then OnEnable while enabled.
        /// </summary>
        internal static void Wake(Component component)
        {
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb == null || mb.destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enableSent && mb.gameObject.activeInHierarchy)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Disable(Component component)
        {
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb != null && mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> found = new List<GameObject> { root };
            for (int i = 0; i < found.Count; i++)
            {
                foreach (Transform child in found[i].transform.children)
                {
                    found.Add(child.gameObject);
                }
            }
            return found;
        }

        /// <summary>
        /// Walks the objects under root whose activeInHierarchy became nowActive, waking or
        /// disabling their behaviours.
        /// </summary>
        internal static void ActivationChanged(GameObject root, bool nowActive)
        {
            foreach (GameObject g in Subtree(root))
            {
                if (g.activeInHierarchy != nowActive || (g != root && !g.activeSelf))
                {
                    continue;
                }
                foreach (Component c in g.components.ToArray())
                {
                    if (nowActive)
                    {
                        Wake(c);
                    }
                    else
                    {
                        Disable(c);
                    }
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj != null)
            {
                _destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            GameObject g = obj as GameObject;
            Component component = obj as Component;
            if (g != null)
            {
                List<GameObject> subtree = Subtree(g);
                foreach (GameObject d in subtree)
                {
                    d.components.ForEach(Disable);
                }
                foreach (GameObject d in subtree)
                {
                    d.components.ForEach(c => DestroyComponent(c));
                    d.destroyed = true;
                    objects.Remove(d);
                }
                g.transform.SetParent(null, false);
            }
            else if (component != null && !(component is Transform))
            {
                Disable(component);
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                // A Transform reaching this branch is only marked destroyed and stays on its
                // object, whereas Unity refuses to destroy a Transform and logs an error.
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.awoken && !mb.destroyed)
                {
                    Send(mb, "OnDestroy");
                }
                invokes.RemoveAll(i => i.target == mb);
            }
            c.destroyed = true;
        }

        /// <summary>
        /// Instantiate: copies the hierarchy, copies the serialized fields with references into
        /// the copy remapped, then wakes the copy if it is active.
        /// </summary>
        internal static Object Clone(Object original)
        {
            GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneObject(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.rotation;
            if (copy.activeInHierarchy)
            {
                ActivationChanged(copy, true);
            }
            return map[original];
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.active = source.active;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                map[c] = c is Transform ? (c is RectTransform ? CreateComponent(copy, typeof(RectTransform)) : copy.transform) : CreateComponent(copy, c.GetType());
            }
            copy.transform.SetParent(parent, false);
            foreach (Transform child in source.transform.children)
            {
                CloneObject(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        static Dictionary<Type, List<FieldInfo>> _fields = new Dictionary<Type, List<FieldInfo>>();
        static readonly Assembly _engine = typeof(Engine).Assembly;

        /// <summary>
        /// Engine types copy every field not marked NonSerialized; the game's types copy public and
        /// [SerializeField] fields of serializable types.
        /// </summary>
        static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> fields;
            if (_fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) && t.Assembly != _engine)
                    {
                        continue;
                    }
                    if (t.Assembly == _engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)))
                    {
                        fields.Add(f);
                    }
                }
            }
            _fields[type] = fields;
            return fields;
        }

        static bool Serializable(Type t)
        {
            // Jagged and multidimensional arrays, and lists of lists, pass this check through the
            // recursion, so such fields are copied, whereas Unity does not serialize nested
            // collections.
            if (t.IsArray)
            {
                return Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            // A value type is accepted only from the engine's assembly, so a game struct marked
            // Serializable is not copied by Clone, though Unity serializes such structs.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Assembly == _engine) || (t.IsClass && t.IsSerializable && t.Assembly != typeof(object).Assembly);
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CloneValue(f.GetValue(source), map));
            }
        }

        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            // A null field of a game class stays null in the copy, whereas Unity cannot store null
            // for such serializable classes and gives the clone a new instance.
            if (value == null || value is string || value is Delegate || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (value is Array)
            {
                Array array = (Array)((Array)value).Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(CloneValue(array.GetValue(i), map), i);
                }
                return array;
            }
            if (value is IList || value is IDictionary)
            {
                object copy = Activator.CreateInstance(type);
                if (value is IList)
                {
                    foreach (object item in (IList)value)
                    {
                        ((IList)copy).Add(CloneValue(item, map));
                    }
                }
                else
                {
                    foreach (DictionaryEntry e in (IDictionary)value)
                    {
                        ((IDictionary)copy)[e.Key] = CloneValue(e.Value, map);
                    }
                }
                return copy;
            }
            if (type.IsSerializable && type.Assembly != typeof(object).Assembly)
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
