// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour and MonoBehaviour,
// with the engine's object model (fake null, hierarchy, activation, components) driven by the player loop in EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model in memory. Destroyed objects compare equal to null,
    /// GameObjects form trees whose roots and lifecycle calls go through PlayerLoop, Instantiate
    /// clones by reflection, and components are looked up by type.
    /// </summary>
    public class Object
    {
        static int _nextId;
        readonly int _id = --_nextId;
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public int GetInstanceID() => _id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Called when a plain (non-GameObject, non-Component) object is destroyed; textures and the like free here.
        protected virtual void OnObjectDestroyed() { }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.DestroyLater(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, so prefabs made by EngineHost.CreatePrefab are
        /// destroyed like scene objects. Unity refuses to destroy an asset unless this argument is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            DestroyNow(obj);
        }
        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform t: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: c.gameObject.RemoveComponent(c); break;
                default: obj.destroyed = true; obj.OnObjectDestroyed(); break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child object's root is marked persistent, which keeps the whole tree. Unity
            // accepts only root GameObjects, or components on them, and warns for others.
            go = go.transform.root.gameObject;
            go.persistent = true;
        }

        public static Object Instantiate(Object original) => Instantiate(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and Components can be cloned here. Unity also instantiates other
            // Object types such as ScriptableObject, where this throws ArgumentException.
            if (src == null) throw new ArgumentException("Instantiate of " + original.GetType().Name + " is not supported by the stand-in.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = src.CloneTree(map);
            clone.name = src.name + "(Clone)";
            clone.transform.AttachTo(parent, instantiateInWorldSpace);
            GameObject.CopyFields(map);
            clone.Activate();
            return original is Component c ? (Object)map[c] : clone;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in PlayerLoop.Live())
            {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) return go;
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled)) return c;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, persistent, asset, content;
        internal readonly long order = PlayerLoop.NextOrder();
        internal RectTransform rectTransform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            content = PlayerLoop.Building;
            // Every GameObject gets a RectTransform as its transform. In Unity, ordinary
            // GameObjects have a plain Transform.
            rectTransform = new RectTransform();
            rectTransform.Bind(this);
            this.components.Add(rectTransform);
            PlayerLoop.AddRoot(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        public Transform transform => rectTransform;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (rectTransform.parent == null || rectTransform.parent.gameObject.activeInHierarchy);

        internal bool IsAsset => transform.root.gameObject.asset;
        internal bool IsContent => content || IsAsset;
        // Lifecycle runs only on live objects: in a scene (not an asset), active in hierarchy, not destroyed.
        internal bool Live => !destroyed && activeInHierarchy && !IsAsset;

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                var path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string first = i < 0 ? path : path.Substring(0, i);
                foreach (var go in PlayerLoop.Live())
                {
                    if (go.transform.parent != null || go.name != first || !go.activeInHierarchy) continue;
                    if (i < 0) return go;
                    var t = go.transform.Find(path.Substring(i + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in PlayerLoop.Live())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = Live;
            active = value;
            bool now = Live;
            if (!was && now) Activate();
            else if (was && !now) PlayerLoop.Deactivate(this);
        }
        // Runs Awake/OnEnable on every component of the tree that is live and has not had them.
        internal void Activate()
        {
            if (!Live) return;
            foreach (var c in components.ToArray())
                if (!c.destroyed && c is MonoBehaviour mb) PlayerLoop.Wake(mb);
            foreach (var child in rectTransform.children.ToArray())
                if (!child.destroyed) child.gameObject.Activate();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform)) return rectTransform;
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent: " + componentType + " is not a concrete Component type.");
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.Bind(this);
            components.Add(c);
            if (c is MonoBehaviour mb && Live) PlayerLoop.Wake(mb);
            return c;
        }
        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb) PlayerLoop.Kill(mb);
            c.destroyed = true;
            components.Remove(c);
        }

        internal static bool Fillable(Type t) => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters;

        internal Component GetComponent(Type type, bool fill)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            // When nothing matches, Unity returns null. This stub instead adds the missing
            // component when the object is scene or prefab content and the type is a concrete
            // Component type.
            return fill && IsContent && !destroyed && Fillable(type) ? AddComponent(type) : null;
        }
        public Component GetComponent(Type type) => GetComponent(type, true);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T), true);
        public Component[] GetComponents(Type type) => components.FindAll(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var found = FindInChildren(type, includeInactive);
            // Unity returns null when nothing is found. Here, on content objects with no match
            // even among inactive children, a new child GameObject named after the type is made
            // and given the component.
            if (found != null || !IsContent || destroyed || !Fillable(type) || FindInChildren(type, true) != null) return found;
            var child = new GameObject(type.Name) { content = true };
            child.transform.AttachTo(transform, false);
            var c = child.AddComponent(type);
            return c;
        }
        Component FindInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
                foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            foreach (var ch in rectTransform.children)
            {
                var r = ch.gameObject.FindInChildren(type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(typeof(T), includeInactive, c => list.Add((T)(object)c));
            return list.ToArray();
        }
        void CollectInChildren(Type type, bool includeInactive, Action<Component> add)
        {
            if (includeInactive || activeInHierarchy)
                foreach (var c in components) if (type.IsInstanceOfType(c)) add(c);
            foreach (var ch in rectTransform.children) ch.gameObject.CollectInChildren(type, includeInactive, add);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (c is T found) return found;
            return default;
        }

        // Calls the named method (any visibility, none or one parameter) on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo found = null;
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == methodName && m.GetParameters().Length <= 1) { found = m; break; }
                    if (found == null) continue;
                    PlayerLoop.Call(c, found, found.GetParameters().Length == 0 ? null : new[] { value });
                    received = true;
                    break;
                }
            }
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            if (Live) PlayerLoop.Deactivate(this);
            foreach (var ch in rectTransform.children.ToArray()) ch.gameObject.DestroyTree();
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) PlayerLoop.Kill(mb);
            foreach (var c in components) c.destroyed = true;
            destroyed = true;
            rectTransform.Detach();
        }

        // Clones this tree (no lifecycle yet); map records original -> clone for objects and components.
        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var clone = new GameObject(name) { active = active, content = content || IsAsset || PlayerLoop.Building };
            map[this] = clone;
            map[rectTransform] = clone.rectTransform;
            clone.rectTransform.CopyFrom(rectTransform);
            foreach (var c in components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Bind(clone);
                clone.components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in rectTransform.children)
            {
                var cc = ch.gameObject.CloneTree(map);
                cc.rectTransform.AttachTo(clone.rectTransform, false);
            }
            return clone;
        }

        static readonly Dictionary<Type, FieldInfo[]> _fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] CopyableFields(Type type)
        {
            if (_fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(IDictionary).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(SerializeField), false)))
                        list.Add(f);
            }
            return _fieldCache[type] = list.ToArray();
        }
        internal static void CopyFields(Dictionary<object, object> map)
        {
            foreach (var kv in new List<KeyValuePair<object, object>>(map))
            {
                if (!(kv.Key is Component src) || src is Transform || !(kv.Value is Component)) continue;
                var dst = (Component)kv.Value;
                foreach (var f in CopyableFields(src.GetType())) f.SetValue(dst, Remap(f.GetValue(src), map));
                if (src is Behaviour b) ((Behaviour)dst).enabledRaw = b.enabledRaw;
            }
        }
        static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Object) return v;
            if (v is Array arr)
            {
                var na = (Array)arr.Clone();
                if (!arr.GetType().GetElementType().IsPrimitive)
                    for (int i = 0; i < arr.Length; i++) na.SetValue(Remap(arr.GetValue(i), map), i);
                return na;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) nl.Add(Remap(e, map));
                return nl;
            }
            if (v is Events.UnityEventBase ev) return ev.CloneWithListeners();
            var t = v.GetType();
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(v is string) && t.Assembly != typeof(object).Assembly)
            {
                var copy = _memberwiseClone.Invoke(v, null);
                map[v] = copy;
                foreach (var f in CopyableFields(t)) f.SetValue(copy, Remap(f.GetValue(v), map));
                return copy;
            }
            return v;
        }
    }


    public class MissingReferenceException : Exception { public MissingReferenceException(string m) : base(m) { } }

    public class Component : Object
    {
        GameObject _go;
        internal void Bind(GameObject go) => _go = go;
        public GameObject gameObject => _go;
        public Transform transform => _go.rectTransform;
        public override string name { get => _go.name; set => _go.name = value; }

        public Component GetComponent(Type type) => _go.GetComponent(type);
        public T GetComponent<T>() => _go.GetComponent<T>();
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>() => _go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledRaw = true;
        public bool enabled
        {
            get => enabledRaw;
            set
            {
                if (enabledRaw == value) return;
                enabledRaw = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.Live) PlayerLoop.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => enabledRaw && !destroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal PlayerLoop.State state = new PlayerLoop.State();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || !gameObject.activeInHierarchy || gameObject.IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => PlayerLoop.Stop(this, c => c == routine);
        public void StopAllCoroutines() => PlayerLoop.Stop(this, c => true);
    }
}
