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
        public T AddComponent<T>() where T : Component
        {
            var component = (T)AddComponentSilently(typeof(T));
            if (component is MonoBehaviour mb && activeInHierarchy) Lifecycle.Activate(mb);
            return component;
        }

        internal Component AddComponentSilently(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, nonPublic: true);
            component.gameObject = this;
            Components.Add(component);
            return component;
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
