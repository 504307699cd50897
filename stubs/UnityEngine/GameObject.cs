// Stand-in for Unity's engine: GameObject, its components and its active state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        private bool _activeSelf = true;
        private string _tag = "Untagged";

        /// <summary>
        /// Any int is stored in this stub; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Array.Empty<Type>())
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.gameObject = this;
            this.components.Add(t);
            SceneRoots.roots.Add(this);
            foreach (var c in components)
            {
                if (c != typeof(RectTransform) && c != typeof(Transform))
                    AddComponent(c);
            }
        }

        internal GameObject(string name, bool asset) : this(name)
        {
            if (asset)
                MarkAsset();
        }

        internal void MarkAsset()
        {
            isAsset = true;
            SceneRoots.roots.Remove(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !_activeSelf)
                    return false;
                var p = transform.parent;
                return p == null ? !isAsset : p.gameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get { return _tag; }
            // Any string is accepted in this stub, whereas Unity throws when the tag is not
            // defined in the Tag Manager.
            set { _tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return _tag == tag;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            Lifecycle.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (destroyed)
                throw new MissingReferenceException("The object of type 'GameObject' has been destroyed");
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt != null && rt != type && !rt.IsAbstract && GetComponent(rt) == null)
                        AddComponent(rt);
                }
            }
            var c = AddComponentSilently(type);
            Lifecycle.Refresh(c);
            return c;
        }

        // Adds a component without running its Awake; used while building prefabs and clones.
        internal Component AddComponentSilently(Type type)
        {
            if (type == typeof(Transform))
                return transform;
            if (type == typeof(RectTransform))
                return transform is RectTransform r ? r : transform.SwapToRect();
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Lifecycle.Register(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (c != null && !c.destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c != null && !c.destroyed && c is T).Cast<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => c != null && !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            Collect(this, type, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                return;
            list.AddRange(go.GetComponents(type));
            foreach (var child in go.transform.children.ToArray())
                Collect(child.gameObject, type, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                    list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                foreach (var root in SceneRoots.roots.ToArray())
                {
                    if (root.name != first || !root.activeInHierarchy)
                        continue;
                    var rest = path.Substring(first.Length).TrimStart('/');
                    var t = rest.Length == 0 ? root.transform : root.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            return SceneRoots.AllGameObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // In this stub an undefined tag just gives an empty array, where Unity throws.
            return SceneRoots.AllGameObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            var all = new List<GameObject>();
            Flatten(this, all);
            foreach (var go in all)
            {
                foreach (var c in go.components.ToArray())
                    Lifecycle.Disable(c, true);
            }
            foreach (var go in all)
            {
                foreach (var c in go.components.ToArray())
                {
                    Lifecycle.Destroyed(c);
                    c.destroyed = true;
                }
                go.destroyed = true;
            }
            var p = transform.parent;
            if (p != null)
                p.children.Remove(transform);
            SceneRoots.roots.Remove(this);
        }

        internal static void Flatten(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var c in go.transform.children)
                Flatten(c.gameObject, list);
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    // The one scene: its root objects, in creation order.
    internal static class SceneRoots
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var r in roots.ToArray())
            {
                if (!r.destroyed)
                    GameObject.Flatten(r, list);
            }
            return list.Where(g => !g.destroyed);
        }
    }
}
