// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour and
// MonoBehaviour, with Instantiate copying a hierarchy and its serialized fields, and deferred
// Destroy. The life cycle itself is driven by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";
        internal readonly int id = Engine.NextId();

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static Object Instantiate(Object original) => Instantiate<Object>(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            // Only a GameObject or a Component can be copied here, and any other Object throws,
            // whereas Unity's Instantiate also copies other kinds such as a ScriptableObject.
            if (source == null) throw new ArgumentException("Instantiate needs a GameObject or a Component");
            GameObject copy = Engine.CloneHierarchy(source, parent);
            if (original is GameObject) return copy as T;
            return copy.GetComponent(original.GetType()) as T;
        }

        /// <summary>Destroyed at the end of the frame, as the engine does.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj) Engine.DestroyNow(obj);
        }

        /// <summary>
        /// Does nothing here; in Unity it keeps the object's root alive through a scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        public static Object FindObjectOfType(Type type) => Engine.FindAll(type).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object[] FindObjectsOfType(Type type) => Engine.FindAll(type).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        internal bool wasActive;
        internal bool inScene = true;
        readonly RectTransform rectTransform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            rectTransform = new RectTransform();
            rectTransform.Attach(this);
            components.Add(rectTransform);
            Engine.Register(this);
            if (Engine.loadingDepth == 0) Engine.UpdateActivation(this);
        }

        public Transform transform => rectTransform;
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored, unlike Unity, where setting a tag that is not defined in the
        /// project's tag list throws.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => inScene && !destroyed && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            activeSelf_ = value;
            if (Engine.loadingDepth == 0) Engine.UpdateActivation(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (Engine.loadingDepth == 0 && activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        public static GameObject Find(string name) => Engine.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        internal IEnumerable<Component> Components => components.Where(c => !c.destroyed).ToList();
    }

    public class Component : Object
    {
        GameObject owner;
        internal void Attach(GameObject g) { owner = g; }
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public string tag => owner.tag;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        /// <summary>
        /// This and GetComponentInChildren search every GameObject on the way, active or not,
        /// unlike Unity, whose default GetComponentInParent and GetComponentInChildren skip
        /// inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        public T GetComponentInChildren<T>()
        {
            var c = owner.GetComponent<T>();
            if (c != null) return c;
            for (int i = 0; i < transform.childCount; i++)
            {
                c = transform.GetChild(i).GetComponentInChildren<T>();
                if (c != null) return c;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy && Engine.loadingDepth == 0 && mb.awoken)
                    Engine.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// A coroutine starts even when the GameObject is inactive, unlike Unity, which refuses to
        /// start it there and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines) co.done = true;
            coroutines.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators, stepped once a frame after the Updates. A
    /// yielded number or null waits one frame, a WaitForSeconds waits that long, a yielded
    /// IEnumerator runs to its end first.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int resumeFrame;
        float resumeTime = -1, resumeRealtime = -1;
        Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Due =>
            !done && Engine.frameCount >= resumeFrame && (resumeTime < 0 || Time.time >= resumeTime - 1e-4f)
            && (resumeRealtime < 0 || Time.realtimeSinceStartup >= resumeRealtime - 1e-4f) && (waitFor == null || waitFor.done);

        internal void Step()
        {
            resumeTime = resumeRealtime = -1;
            waitFor = null;
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    object y = top.Current;
                    if (y is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    resumeFrame = Engine.frameCount + 1;
                    if (y is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                    else if (y is WaitForSecondsRealtime r) resumeRealtime = Time.realtimeSinceStartup + r.seconds;
                    else if (y is Coroutine c) waitFor = c;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            done = true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
