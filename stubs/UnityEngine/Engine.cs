// Stand-in for the Unity engine's player loop, as the host drives it: the scene's objects, the life
// cycle (Awake on activation, Start before the first Update, Update, then the coroutines), the
// fixed frame time, Instantiate's copying and the end-of-frame Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static int loadingDepth;
        internal static int frameCount;
        internal static float time;
        static int nextId;
        static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Runs once a frame after the coroutines, for the tween stand-in.</summary>
        public static event Action LateFrame;

        internal static int NextId() => ++nextId;

        /// <summary>The scene's root objects, in order.</summary>
        public static IEnumerable<GameObject> Roots => roots.Where(g => !g.destroyed).ToList();

        internal static void Register(GameObject g)
        {
            all.Add(g);
            roots.Add(g);
        }

        internal static IEnumerable<GameObject> AllObjects() => all.Where(g => !g.destroyed && g.inScene).ToList();

        internal static IEnumerable<Component> FindAll(Type type) =>
            AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Components).Where(type.IsInstanceOfType);

        /// <summary>While a scene is being built no life-cycle method runs; EndLoad then wakes it.</summary>
        public static void BeginLoad() => loadingDepth++;

        public static void EndLoad()
        {
            if (--loadingDepth > 0) return;
            foreach (GameObject root in roots.ToList()) UpdateActivation(root);
        }

        /// <summary>Takes an object out of the scene, as a prefab asset: no life cycle, not found.</summary>
        public static GameObject MakeAsset(GameObject g)
        {
            roots.Remove(g);
            SetInScene(g, false);
            return g;
        }

        static void SetInScene(GameObject g, bool value)
        {
            g.inScene = value;
            foreach (Transform c in g.transform.children) SetInScene(c.gameObject, value);
        }

        internal static void UpdateActivation(GameObject g)
        {
            if (g.destroyed) return;
            bool now = g.activeInHierarchy;
            if (now != g.wasActive)
            {
                g.wasActive = now;
                foreach (Component c in g.Components)
                {
                    if (!(c is MonoBehaviour mb)) continue;
                    if (now) Awaken(mb);
                    else
                    {
                        mb.StopAllCoroutines();
                        if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
                    }
                }
            }
            foreach (Transform c in g.transform.children.ToList()) UpdateActivation(c.gameObject);
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            c.gameObject.wasActive = true;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed) Call(mb, "OnEnable");
        }

        static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (methods.TryGetValue(key, out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                if (m != null) break;
            }
            return methods[key] = m;
        }

        /// <summary>Calls a life-cycle method by name; an exception is logged and the frame goes on.</summary>
        internal static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Sends a message such as OnApplicationPause to every active behaviour.</summary>
        public static void SendToAll(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in ActiveBehaviours()) Call(mb, name, args);
        }

        static List<MonoBehaviour> ActiveBehaviours() =>
            AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();

        /// <summary>
        /// One frame: Start where due, the frame's input events (the event system's part), Update,
        /// the coroutines, the tweens, then the destroys.
        /// </summary>
        public static void Frame(Action input = null)
        {
            frameCount++;
            time += FrameTime;
            var behaviours = ActiveBehaviours();
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started || !b.awoken || b.destroyed) continue;
                b.started = true;
                Call(b, "Start");
            }
            input?.Invoke();
            foreach (MonoBehaviour b in behaviours)
                if (b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (MonoBehaviour b in ActiveBehaviours())
            {
                foreach (Coroutine co in b.coroutines.ToList())
                    if (co.Due && !b.destroyed && b.gameObject.activeInHierarchy) co.Step();
                b.coroutines.RemoveAll(co => co.done);
            }
            LateFrame?.Invoke();
            foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
        }

        internal static void QueueDestroy(Object o)
        {
            if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (Transform c in g.transform.children.ToList()) DestroyNow(c.gameObject);
                foreach (Component c in g.Components) DestroyComponent(c);
                g.destroyed = true;
                Transform p = g.transform.parent;
                if (p != null) p.children.Remove(g.transform);
                roots.Remove(g);
                all.Remove(g);
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- Instantiate ----

        internal static GameObject CloneHierarchy(GameObject source, Transform parent)
        {
            loadingDepth++;
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            try
            {
                copy = CopyNode(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                copy.name = source.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, false);
                else
                {
                    copy.transform.position = source.transform.position;
                    copy.transform.eulerAngles = source.transform.eulerAngles;
                }
            }
            finally
            {
                loadingDepth--;
            }
            if (loadingDepth == 0) UpdateActivation(copy);
            return copy;
        }

        static GameObject CopyNode(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.activeSelf_ = source.activeSelf_;
            map[source] = copy;
            var st = (RectTransform)source.transform;
            var ct = (RectTransform)copy.transform;
            map[st] = ct;
            ct.sizeDelta = st.sizeDelta;
            ct.anchorMin = st.anchorMin;
            ct.anchorMax = st.anchorMax;
            ct.pivot = st.pivot;
            ct.localPos = st.localPos;
            ct.localScale = st.localScale;
            ct.localEulerAngles = st.localEulerAngles;
            foreach (Component c in source.Components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.children)
            {
                GameObject cg = CopyNode(child.gameObject, map);
                Vector3 anchored = cg.transform.localPos;
                cg.transform.SetParent(ct, false);
                cg.transform.localPos = anchored;
            }
            return copy;
        }

        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly HashSet<Type> bookkeeping = new HashSet<Type> { typeof(Object), typeof(Component), typeof(MonoBehaviour) };

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && !bookkeeping.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    bool engineField = t.Assembly == engineAssembly;
                    if (!engineField && !IsSerialized(f)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map, 0));
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute))) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType) return false;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.Assembly == engineAssembly || t.IsSerializable;
        }

        /// <summary>
        /// Copies a serialized value: references into the copied hierarchy point to the copies,
        /// lists, arrays, events and plain data are copied, anything else is shared.
        /// </summary>
        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 8) return value;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate single in d.GetInvocationList())
                {
                    object target = Remap(single.Target, map, depth + 1);
                    Delegate copy = target == single.Target ? single
                        : single.Method.IsStatic ? single : Delegate.CreateDelegate(single.GetType(), target, single.Method);
                    result = Delegate.Combine(result, copy);
                }
                return result;
            }
            if (value is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(Remap(item, map, depth + 1));
                return copy;
            }
            if (t.IsValueType) return value;
            bool closure = t.IsDefined(typeof(CompilerGeneratedAttribute));
            if (!(closure || t.Assembly == engineAssembly || t.IsSerializable)) return value;
            object clone = RuntimeHelpers.GetUninitializedObject(t);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(clone, Remap(f.GetValue(value), map, depth + 1));
            return clone;
        }
    }

    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
        public static float time => Engine.time;
        public static float realtimeSinceStartup => Engine.time;
        public static int frameCount => Engine.frameCount;
        public static float timeScale { get; set; } = 1f;
    }
}
