// Stand-in for Unity's Transform: the parent/child hierarchy with local position, rotation and scale,
// and world position and rotation computed through the hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new();

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        // Setting the parent keeps the world position and rotation, as in Unity.
        public Transform parent
        {
            get => ParentTransform;
            set => SetParent(value, true);
        }

        internal Transform ParentTransform;

        public Transform root => ParentTransform is null ? this : ParentTransform.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => ParentTransform is null ? localPosition : ParentTransform.TransformPoint(localPosition);
            set => localPosition = ParentTransform is null ? value : ParentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => ParentTransform is null ? localRotation : ParentTransform.rotation * localRotation;
            set => localRotation = ParentTransform is null ? value : Quaternion.Inverse(ParentTransform.rotation) * value;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return ParentTransform is null ? inParent : ParentTransform.TransformPoint(inParent);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = ParentTransform is null ? point : ParentTransform.InverseTransformPoint(point);
            var unscaled = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(unscaled.x / localScale.x, unscaled.y / localScale.y, unscaled.z / localScale.z);
        }

        internal void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == ParentTransform) return;
            var worldPosition = position;
            var worldRotation = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            DetachFromParent();
            ParentTransform = newParent;
            newParent?.Children.Add(this);
            // Only the world position and rotation are restored, and localScale keeps its old
            // value, whereas Unity also adjusts the local scale so the world scale stays the same
            // under the new parent.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            Lifecycle.HierarchyActivityChanged(gameObject, wasActive);
        }

        internal void DetachFromParent()
        {
            ParentTransform?.Children.Remove(this);
            ParentTransform = null;
        }
    }
}
