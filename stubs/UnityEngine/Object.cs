// Stand-in for Unity's UnityEngine.Object and ScriptableObject: names, Unity's null for destroyed
// objects, DestroyImmediate, finding scene objects and Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        public virtual string name { get => _name ?? ""; set => _name = value; }

        // Set once Destroy has been carried out; Unity then compares the object equal to null.
        internal bool IsDestroyed;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.IsDestroyed, bNull = b is null || b.IsDestroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsDestroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void DestroyImmediate(Object obj)
        {
            if (obj is not null) Lifecycle.Destroy(obj);
        }

        // There are no scene loads, so every object already survives them.
        public static void DontDestroyOnLoad(Object target) { }

        // Like Unity by default, only components on objects active in the hierarchy are found.
        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (var go in PlayerLoopHost.SceneObjects)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T asT) return asT;
                foreach (var c in go.Components)
                    if (c is T found) return found;
            }
            return null;
        }

        // Clones the component's whole GameObject hierarchy under `parent`, as Unity does with a prefab:
        // new component instances get the serialized fields of the original, with references inside
        // the cloned hierarchy pointed at their clones.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only GameObjects and Components can be cloned here, and any other object, such as a
            // ScriptableObject, throws; Unity's Instantiate copies any Object.
            var source = original switch
            {
                GameObject g => g,
                Component c => c.gameObject,
                _ => throw new NotSupportedException($"Instantiate of {original.GetType()} is not supported by the stand-in")
            };
            var map = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from && from is not Transform) CopySerializedFields(from, (Component)pair.Value, map);
            clone.transform.SetParent(parent, false);
            clone.ActivateIfNeeded();
            return (T)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name + (map.Count == 0 ? "(Clone)" : ""));
            clone.SetActiveSelfSilently(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            foreach (var c in source.Components)
            {
                if (c is Transform) continue;
                var copy = clone.AddComponentSilently(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                map[c] = copy;
            }
            foreach (var child in source.transform.Children.ToArray())
                CloneHierarchy(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        private static void CopySerializedFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly;
                    if (!serialized) continue;
                    // Values are copied by reference, so a List or a [Serializable] class field is
                    // shared by the original and the clone, and only arrays get their Object
                    // elements pointed at the clones; Unity deep-copies such serialized data and
                    // also remaps references inside lists.
                    var value = field.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) value = mapped;
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object item && map.TryGetValue(item, out var m)) copy.SetValue(m, i);
                        value = copy;
                    }
                    field.SetValue(to, value);
                }
            }
        }
    }

    public class ScriptableObject : Object { }
}
