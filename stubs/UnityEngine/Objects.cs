// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Resources):
// a world list of live GameObjects, components, tags, layers, active state, destroy and instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        // Every live GameObject, in creation order.
        internal static readonly List<GameObject> world = new List<GameObject>();

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        }

        // Immediate (Unity waits for the end of the frame): a GameObject leaves the world with its children and components.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("不能销毁 Transform 组件: " + obj.name);
                return;
            }
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            if (obj is GameObject go)
            {
                go.transform.SetParentRaw(null);
                Kill(go);
                return;
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Only the destroyed flags are set and the object leaves world. No OnDisable or OnDestroy
        /// runs here, unlike Unity, which calls them on the scripts of a destroyed object.
        /// </summary>
        private static void Kill(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
            {
                Kill(child.gameObject);
            }
            foreach (var c in go.components)
            {
                c.destroyed = true;
            }
            go.destroyed = true;
            world.Remove(go);
        }

        // All live objects of type t (GameObjects and components), inactive ones included.
        internal static IEnumerable<Object> AllOfType(Type t, bool activeOnly)
        {
            foreach (var go in world.ToArray())
            {
                if (go.destroyed || activeOnly && !go.activeInHierarchy)
                {
                    continue;
                }
                if (t.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (var c in go.components.ToArray())
                {
                    if (t.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)AllOfType(typeof(T), true).FirstOrDefault();
        }

        // A GameObject (or a component's GameObject) is copied with its children and components; references between
        // objects inside the copied tree point to the copies, as in Unity. The copy has no parent and the same world pose.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = source.transform.position;
            clone.transform.localRotation = source.transform.rotation;
            foreach (var pair in map)
            {
                if (pair.Value is Transform || pair.Value is GameObject)
                {
                    continue;
                }
                for (var t = pair.Value.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(pair.Value) is Object o && map.TryGetValue(o, out var mapped))
                        {
                            f.SetValue(pair.Value, mapped);
                        }
                    }
                }
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.SetActive(src.activeSelf);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                // MemberwiseClone copies every field, including private non-serialized ones.
                // Unity's Instantiate copies only serialized fields. Awake and OnEnable also never
                // run on the copy here, unlike Unity.
                var copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            }
            return go;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        private bool _active = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            world.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes. No OnEnable or OnDisable is called, unlike Unity, and children
        /// follow only through activeInHierarchy.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            // Awake and OnEnable are not called on the new component, unlike Unity, which runs
            // them at once on an active GameObject.
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Tags match by plain string equality, so an undefined tag just gives null here, unlike
        /// Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return world.FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return world.Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Runs the routine up to its first yield now; the engine resumes it each frame (see Engine).
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("协程无法启动, 物体未激活: " + name);
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Resume();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines)
            {
                if (co.owner == this)
                {
                    co.done = true;
                }
            }
        }
    }

    public static class Resources
    {
        // As in Unity, the array's element type is the type asked for, so callers may cast it (e.g. to GameObject[]).
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            // Only GameObjects in world and their components are searched, unlike Unity, which
            // also returns loaded assets and prefabs.
            var found = Object.AllOfType(type, false).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
    }
}
