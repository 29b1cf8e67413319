// Stand-in for the Unity engine (UnityEngine): objects, components and the hierarchy.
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
        private string objectName;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set
            {
                if (this is Component c) { c.gameObject.name = value; }
                else { objectName = value; }
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        /// <summary>
        /// Takes effect at once and calls no OnDestroy; Unity defers destruction to the end of the
        /// frame and calls OnDestroy.
        /// </summary>
        public static void Destroy(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            // A Transform falls through and destroys its whole game object; Unity refuses to
            // destroy a Transform component.
            if (o is Component c && !(o is Transform))
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            if (go == null) { return; }
            go.transform.SetParent(null);
            GameObject.roots.Remove(go);
            go.MarkDestroyed();
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            go.transform.root.gameObject.kept = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = source.CloneTree(map);
            // Clones copy every field, and this remaps any field holding a cloned object; Unity
            // copies only serialized fields.
            foreach (Component c in map.Values.OfType<Component>())
            {
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped))
                        {
                            f.SetValue(c, mapped);
                        }
                    }
                }
            }
            GameObject.roots.Add(copy);
            copy.Awaken();
            return (T)map[original];
        }

        public static T FindObjectOfType<T>() where T : class
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : class
        {
            return GameObject.roots.ToList().SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> roots = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool kept;
        public Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "GameObject") : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            if (inScene) { roots.Add(this); }
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only Awake is run, and only once per component; Unity also calls OnEnable and OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) { Awaken(); }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (activeInHierarchy && roots.Contains(transform.root.gameObject)) { c.Awaken(); }
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeSelf) { return; }
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        /// <summary>
        /// Matches the exact name only; Unity also accepts a path made of a parent name, a slash
        /// and a child name.
        /// </summary>
        public static GameObject Find(string name)
        {
            return FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        }

        internal void Awaken()
        {
            if (!activeInHierarchy) { return; }
            foreach (Component c in components.ToList()) { c.Awaken(); }
            foreach (Transform child in transform.children.ToList()) { child.gameObject.Awaken(); }
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (Component c in components) { c.destroyed = true; }
            foreach (Transform child in transform.children) { child.gameObject.MarkDestroyed(); }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, false) { activeSelf = activeSelf };
            copy.components.Clear();
            map[this] = copy;
            foreach (Component c in components)
            {
                var cc = (Component)c.Clone();
                cc.gameObject = copy;
                cc.awake = false;
                cc.started = false;
                copy.components.Add(cc);
                map[c] = cc;
            }
            copy.transform = (Transform)map[transform];
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = null;
            foreach (Transform child in transform.children)
            {
                child.gameObject.CloneTree(map).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awake, started;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual object Clone() { return MemberwiseClone(); }

        internal void Awaken()
        {
            if (awake) { return; }
            awake = true;
            Player.Call(this, "Awake");
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        internal Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        /// <summary>
        /// Looks only at direct children by name; Unity also accepts a slash-separated path.
        /// </summary>
        public Transform Find(string childName) { return children.FirstOrDefault(c => c.gameObject.name == childName); }

        public Transform GetChild(int index) { return children[index]; }

        /// <summary>
        /// worldPositionStays is ignored and localPosition is kept as it is; when the flag is true,
        /// Unity adjusts the local position so the world position stays the same.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (parentTransform != null) { parentTransform.children.Remove(this); }
            else { GameObject.roots.Remove(gameObject); }
            parentTransform = newParent;
            if (newParent != null) { newParent.children.Add(this); }
            else if (!gameObject.destroyed) { GameObject.roots.Add(gameObject); }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<IEnumerator> coroutines = new List<IEnumerator>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (Player.Step(routine)) { coroutines.Add(routine); }
            return new Coroutine();
        }

        internal override object Clone()
        {
            var c = (MonoBehaviour)MemberwiseClone();
            c.coroutines = new List<IEnumerator>();
            return c;
        }
    }

    public class Coroutine { }

    public class WaitForSeconds
    {
        internal float until;

        /// <summary>
        /// The wait is counted from construction; Unity counts it from when the coroutine yields
        /// the object.
        /// </summary>
        public WaitForSeconds(float seconds) { until = Time.time + seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
