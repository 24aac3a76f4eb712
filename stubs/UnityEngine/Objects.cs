// Stand-in for the Unity engine's object model (UnityEngine): objects that can be destroyed, game objects
// with their components and transforms, and instantiation. Plain C#, no scene files.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }

    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool Destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        /// <summary>A destroyed object counts as null, as in the engine.</summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform.Children.ToArray())
                        DestroyImmediate(child.gameObject);
                    foreach (Component c in go.Components.ToArray())
                        c.Destroyed = true;
                    go.transform.SetParent(null, false);
                    GameObject.All.Remove(go);
                    break;
                case Component c:
                    c.gameObject.Components.Remove(c);
                    break;
            }
            obj.Destroyed = true;
        }

        /// <summary>
        /// Copies the object with its children and components; references inside the copied
        /// hierarchy point at the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && from is not Transform)
                    CopyFields(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent, false);
            foreach (var pair in map)
                if (pair.Value is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    mb.Wake();
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, hideFlags = source.hideFlags };
            copy.SetActive(source.activeSelf);
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[source] = copy;
            map[from] = to;
            foreach (Component c in source.Components)
                if (c is not Transform)
                    map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in from.Children)
                CopyTree(child.gameObject, map).transform.SetParent(to, false);
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(from);
                    f.SetValue(to, value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value);
                }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every live object, for the renderer stand-in.</summary>
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            All.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => _active = value;

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            Components.Add(c);
            return c;
        }

        /// <summary>Creates the component and, as the engine does, wakes it at once.</summary>
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
            (c as MonoBehaviour)?.Wake();
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in Components)
                if (c is T t) return t;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponents<T>() where T : Component => Components.FindAll(c => c is T).ConvertAll(c => (T)c).ToArray();

        public T[] GetComponentsInChildren<T>() where T : Component => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list) where T : Component
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.Components)
                if (c is T t) list.Add(t);
            foreach (Transform child in go.transform.Children)
                Collect(child.gameObject, includeInactive, list);
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => _parent;

        public Matrix4x4 localToWorldMatrix =>
            (_parent != null ? _parent.localToWorldMatrix : Matrix4x4.identity) * Matrix4x4.TRS(localPosition, localRotation, localScale);

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => _parent != null ? _parent.localToWorldMatrix.MultiplyPoint(localPosition) : localPosition;
            set => localPosition = _parent != null ? _parent.worldToLocalMatrix.MultiplyPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => _parent != null ? _parent.rotation * localRotation : localRotation;
            set => localRotation = _parent != null ? _parent.rotation.Inverse() * value : value;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            _parent?.Children.Remove(this);
            _parent = newParent;
            _parent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        /// <summary>Turns the forward axis towards the point.</summary>
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        /// <summary>Finds a descendant by a slash-separated path of child names.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.Children.Find(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }
    }
}
