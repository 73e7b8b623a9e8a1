// Stand-in for Unity's GameObject: components, activation with the lifecycle messages Unity sends,
// and the component look-ups the project's code calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            PlayerLoopHost.SceneObjects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => _activeSelf;
        public bool isStatic { get; set; }
        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        // Objects that become active in the hierarchy get Awake/OnEnable, those that stop being
        // active get OnDisable and lose their coroutines.
        public void SetActive(bool value)
        {
            if (_activeSelf == value || IsDestroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            Lifecycle.HierarchyActivityChanged(this, was);
        }

        internal void SetActiveSelfSilently(bool value) => _activeSelf = value;

        internal void ActivateIfNeeded()
        {
            if (activeInHierarchy) Lifecycle.HierarchyActivityChanged(this, false);
        }

        // Awake and OnEnable run at once when the object is active in the hierarchy, as in Unity.
        public T AddComponent<T>() where T : Component => (T)AddComponentWithRequired(typeof(T));

        // Like Unity, the components a [RequireComponent] names are added first when missing.
        private Component AddComponentWithRequired(Type type)
        {
            foreach (var required in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
                if (!Components.Any(required.m_Type0.IsInstanceOfType)) AddComponentWithRequired(required.m_Type0);
            var component = AddComponentSilently(type);
            if (component is MonoBehaviour mb && activeInHierarchy) Lifecycle.Activate(mb);
            return component;
        }

        internal Component AddComponentSilently(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, nonPublic: true);
            if (component is MonoBehaviour) FillSerializedNulls(component, 0);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        // As a scene load leaves them, serialized fields are never null: a string is "", an array
        // or list empty, and a [Serializable] class of the project's a new instance (filled the same
        // way, to Unity's depth limit). Object references stay null.
        private static void FillSerializedNulls(object target, int depth)
        {
            if (depth > 7) return;
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsNotSerialized && !field.IsInitOnly;
                    if (!serialized || field.GetValue(target) != null) continue;
                    var type = field.FieldType;
                    object value = null;
                    if (type == typeof(string)) value = "";
                    else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                    else if (type.IsClass && !type.IsAbstract && type.IsSerializable && type.Namespace?.StartsWith("System") != true && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(type);
                        FillSerializedNulls(value, depth + 1);
                    }
                    if (value != null) field.SetValue(target, value);
                }
            }
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        // Depth first from this object, skipping inactive objects unless includeInactive, as Unity does.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.Components.OfType<T>());
            foreach (var child in go.transform.Children) Collect(child.gameObject, includeInactive, found);
        }
    }
}
