// Stand-in for Unity's UnityEngine objects (not the engine): GameObject, components, lifecycle messages by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int ids;
        [NonSerialized] int id = ++ids;
        [NonSerialized] internal bool dead;
        string _name;
        public virtual string name { get => _name; set => _name = value; }
        internal virtual bool IsDead => dead;
        internal Object Dup() { var o = (Object)MemberwiseClone(); o.id = ++ids; return o; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.IsDead, bn = b is null || b.IsDead;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.IsDead;
        public override bool Equals(object o) => o is Object u ? this == u : o is null && IsDead;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object o) => Destroy(o, 0);
        public static void Destroy(Object o, float t) { if (o) EngineLoop.Destroy(o, t); }
        public static void DontDestroyOnLoad(Object o)
        {
            var g = o as GameObject ?? (o as Component)?.gameObject;
            // This stub marks the root of whatever hierarchy the object is in, whereas Unity
            // applies DontDestroyOnLoad only to root objects and ignores a child with a warning.
            if (g) g.transform.root.gameObject.keep = true;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, true, g => { g.transform.position = position; g.transform.rotation = rotation; });
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type t) =>
            GameObject.all.Where(g => g && g.activeInHierarchy).SelectMany(g => g.comps.Where(c => c && t.IsInstanceOfType(c)).Cast<Object>()
                .Concat(t.IsInstanceOfType(g) ? new[] { g } : new Object[0])).ToArray();
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        [NonSerialized] internal List<Component> comps = new List<Component>();
        [NonSerialized] internal bool keep;
        bool _active = true;
        public string tag = "Untagged";
        public GameObject(string name, params Type[] types)
        {
            this.name = name; all.Add(this);
            comps.Add(new Transform { go = this });
            foreach (var t in types) AddComponent(t);
        }
        internal GameObject(bool raw) { }
        public Transform transform => (Transform)comps[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !dead && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool v) { if (_active == v) return; _active = v; EngineLoop.Refresh(this); }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) is null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(t);
            c.go = this;
            if (c is Transform n) { transform.Swap(n); return n; }
            comps.Add(c);
            EngineLoop.Added(c);
            return c;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => comps.FirstOrDefault(c => c && t.IsInstanceOfType(c));
        public T[] GetComponents<T>() => comps.Where(c => c).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.Subtree().Where(x => includeInactive || x.gameObject.activeInHierarchy).SelectMany(x => x.gameObject.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        // Calls the named method on every script of this object (test hook for OnTriggerEnter and the like).
        public void SendMessage(string method, object value = null)
        {
            foreach (var c in comps.ToArray()) if (c is Behaviour b) EngineLoop.Send(b, method, value);
        }
        public static GameObject Find(string name)
        {
            var p = name.TrimStart('/').Split('/', 2);
            return all.Where(g => g && g.name == p[0] && (name[0] != '/' || g.transform.parent is null))
                .Select(g => p.Length > 1 ? g.transform.Find(p[1])?.gameObject : g).FirstOrDefault(g => g && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        internal override bool IsDead => dead || go is null || go.dead;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string method, object value = null) => go.SendMessage(method, value);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        [NonSerialized] internal bool awoken, live, started;
        public bool enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; EngineLoop.Refresh(this); } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal List<Coroutine> routines = new List<Coroutine>();
        public Coroutine StartCoroutine(IEnumerator e) => EngineLoop.Start(this, e, null);
        public Coroutine StartCoroutine(string method, object value = null)
        {
            var m = EngineLoop.Find(GetType(), method, value == null ? 0 : 1);
            return EngineLoop.Start(this, (IEnumerator)m.Invoke(this, value == null ? null : new[] { value }), method);
        }
        public void StopCoroutine(IEnumerator e) => routines.RemoveAll(c => c.root == e && c.Stop());
        public void StopCoroutine(string method) => routines.RemoveAll(c => c.method == method && c.Stop());
        public void StopAllCoroutines() => routines.RemoveAll(c => c.Stop());
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] Transform _parent;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal void Swap(Transform n)
        {
            n.localPosition = localPosition; n.localRotation = localRotation; n.localScale = localScale;
            n.kids = kids; n._parent = _parent; go.comps[0] = n;
            if (_parent != null) _parent.kids[_parent.kids.IndexOf(this)] = n;
            foreach (var k in kids) k._parent = n;
        }
        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent is null ? this : _parent.root;
        public int childCount => kids.Count;
        public Transform GetChild(int i) => kids[i];
        internal void Adopt(Transform k) { k._parent = this; kids.Add(k); }
        public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
        internal IEnumerable<Transform> Subtree() => new[] { this }.Concat(kids.ToList().SelectMany(k => k.Subtree()));
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent)) return;
            Vector3 pos = position; Quaternion rot = rotation;
            _parent?.kids.Remove(this);
            _parent = p;
            p?.kids.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            EngineLoop.Refresh(go);
        }
        /// <summary>
        /// A root object always reports index 0 here, and SetSiblingIndex below does nothing for
        /// it; in Unity both act on the object's order among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => _parent?.kids.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int i)
        {
            if (_parent is null) return;
            var k = _parent.kids; k.Remove(this); k.Insert(Mathf.Clamp(i, 0, k.Count), this);
        }
        public Transform Find(string path)
        {
            var t = this;
            foreach (var n in path.Split('/')) { t = t.kids.FirstOrDefault(k => k.name == n); if (t is null) return null; }
            return t;
        }
        public Vector3 position { get => _parent is null ? localPosition : _parent.TransformPoint(localPosition); set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
        public Quaternion rotation { get => _parent is null ? localRotation : _parent.rotation * localRotation; set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        /// <summary>
        /// This applies the combined lossyScale before the combined rotation, so it matches Unity's
        /// full matrix only while no rotated parent carries a non-uniform scale; otherwise results
        /// differ from Unity.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(rotation) * (p - position); var s = lossyScale;
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }
        public void Translate(Vector3 d) => position += rotation * d;
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 p) { if (p != position) rotation = Quaternion.LookRotation(p - position, Vector3.up); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100), pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The rect ignores anchors and the parent's size, so its size is always sizeDelta; in
        /// Unity that holds only when the anchors meet at one point.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type t) { m_Type0 = t; } }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    public class SpaceAttribute : Attribute { public SpaceAttribute(float h = 8) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
}
