/*
 * Stand-in for UnityEngine's object model (the engine the game runs on): objects live in memory, a
 * GameObject holds components and a transform hierarchy, Instantiate deep-copies a hierarchy, and
 * Destroy takes effect at the end of the world's tick (StandIn.Host). Prefabs (assets and clones
 * made by PrefabAPI) are inert: their behaviours never wake or tick. No rendering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : ReferenceEquals(other, null) && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Instantiate(original, (Vector3?)position, (Quaternion?)rotation, parent);

        private static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            // Passing a component throws here; Unity's Instantiate also accepts a component and
            // returns the matching component on the cloned GameObject.
            var source = original as GameObject ?? throw new NotSupportedException("The stand-in instantiates GameObjects only.");
            var copy = Cloner.Clone(source, source.name + "(Clone)", false, parent, position, rotation);
            if (!Host.Quiet) Host.Record("spawn", source.name, ("at", copy.transform.position), ("scale", copy.transform.lossyScale.x), ("parent", parent ? Host.Clean(parent.name) : "-"));
            return copy as T;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) Host.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else obj.destroyed = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only runs the constructor; Unity's CreateInstance also calls the new object's Awake
        /// and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        /// <summary>Set on the root of an asset or a PrefabAPI clone: everything under it stays inert.</summary>
        internal bool prefabRoot;
        private int objectLayer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (Host.BuildingAssets) prefabRoot = true;
        }

        public GameObject() : this("New Game Object") { }

        public Transform transform { get; }
        public int layer { get => objectLayer; set => objectLayer = value; }
        internal bool IsPrefab => transform.root.gameObject.prefabRoot;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Deactivating sends no OnDisable to the behaviours underneath, and reactivating wakes
            // only components that were never woken, so OnEnable is not resent; Unity calls
            // OnDisable and OnEnable on each such toggle.
            if (activeSelf == value) return;
            activeSelf = value;
            if (value && activeInHierarchy) WakeHierarchy();
        }

        internal void WakeHierarchy()
        {
            if (IsPrefab || destroyed || !activeInHierarchy) return;
            foreach (var c in components.ToArray()) c.Wake();
            foreach (var child in transform.children.ToArray()) child.gameObject.WakeHierarchy();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (!IsPrefab && activeInHierarchy) c.Wake();
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) c.DestroyNow();
            transform.SetParentRaw(null);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal bool woken;
        internal void Wake()
        {
            if (woken) return;
            woken = true;
            OnWake();
        }
        internal virtual void OnWake() { }
        internal virtual void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            gameObject.components.RemoveAll(c => ReferenceEquals(c, this));
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                // The message goes out whenever the behaviour has woken, even if its GameObject is
                // inactive; Unity calls OnEnable and OnDisable only while the object is active in
                // the hierarchy.
                if (this is MonoBehaviour mb && mb.woken) mb.Send(value ? Messages.OnEnable : Messages.OnDisable);
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    /// <summary>Unity calls its messages (Awake, Start, Update...) by name, private or not.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        private Messages messages;

        internal override void OnWake()
        {
            messages = Messages.Of(GetType());
            Send(messages.Awake);
            if (enabled) Send(Messages.OnEnable);
            if (messages.Ticks) Host.Register(this);
        }

        internal void Send(string message) => Send(messages?.Find(message));
        internal void Send(MethodInfo method)
        {
            if (method == null || destroyed) return;
            // A message returning IEnumerator is invoked and its result dropped, so the body of a
            // coroutine Start never runs; Unity starts it as a coroutine.
            try { method.Invoke(this, null); }
            catch (TargetInvocationException e) { Host.Fail(this, method.Name, e.InnerException); }
        }

        internal Messages Messages => messages;

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Only OnDestroy is sent; Unity calls OnDisable before OnDestroy when it destroys an
            // enabled behaviour on an active object.
            if (woken) Send(messages.OnDestroy);
            base.DestroyNow();
        }
    }

    internal sealed class Messages
    {
        public const string OnEnable = "OnEnable", OnDisable = "OnDisable";
        private static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
        private readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        public MethodInfo Awake, Start, Update, FixedUpdate, LateUpdate, OnDestroy;
        public bool Ticks => Start != null || Update != null || FixedUpdate != null || LateUpdate != null;

        public static Messages Of(Type type)
        {
            if (cache.TryGetValue(type, out var m)) return m;
            m = new Messages();
            foreach (var name in new[] { "Awake", "Start", "Update", "FixedUpdate", "LateUpdate", "OnDestroy", OnEnable, OnDisable })
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (mi != null) { m.methods[name] = mi; break; }
                }
            m.Awake = m.Find("Awake"); m.Start = m.Find("Start"); m.Update = m.Find("Update");
            m.FixedUpdate = m.Find("FixedUpdate"); m.LateUpdate = m.Find("LateUpdate"); m.OnDestroy = m.Find("OnDestroy");
            return cache[type] = m;
        }

        public MethodInfo Find(string name) => methods.TryGetValue(name, out var mi) ? mi : null;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
            set => localPosition = parentTransform == null ? value : Vector3.InverseScale(Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position), parentTransform.lossyScale);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SetParentRaw(newParent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = parentTransform == null ? scale : Vector3.InverseScale(scale, parentTransform.lossyScale);
            }
            if (newParent != null && !newParent.gameObject.IsPrefab) gameObject.WakeHierarchy();
        }

        internal void SetParentRaw(Transform newParent)
        {
            parentTransform?.children.RemoveAll(c => ReferenceEquals(c, this));
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

    }

    /// <summary>Instantiate's deep copy: the hierarchy with each component's serialized (public) fields,
    /// references inside the copy pointed at their copies.</summary>
    internal static class Cloner
    {
        public static GameObject Clone(GameObject source, string name, bool asPrefab, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject copy;
            using (Host.AssetScope(asPrefab))
                copy = CopyObject(source, map, pairs);
            copy.name = name;
            copy.prefabRoot = asPrefab;
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            if (parent != null) copy.transform.SetParentRaw(parent);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!copy.IsPrefab) copy.WakeHierarchy();
            return copy;
        }

        private static GameObject CopyObject(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var d = (Component)Activator.CreateInstance(c.GetType());
                d.gameObject = copy;
                copy.components.Add(d);
                if (c is Behaviour b) ((Behaviour)d).enabled = b.enabled;
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in source.transform.children)
                CopyObject(child.gameObject, map, pairs).transform.SetParentRaw(copy.transform);
            return copy;
        }

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Serialized(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(f => !f.IsInitOnly));
            return fieldCache[type] = list.ToArray();
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in Serialized(from.GetType())) f.SetValue(to, Remap(f.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                // References to anything that is neither an Object nor a list or array are handed
                // over as they are, so the clone shares plain class instances with its source,
                // whereas Unity deep-copies serializable class fields.
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive) f.SetValue(value, Remap(f.GetValue(value), map));
            return value;
        }
    }
}
