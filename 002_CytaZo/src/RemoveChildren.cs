/*
 * On Start, destroys every child of parentObject if removeOnStart is set, falling back to this
 * component's own object when parentObject is unset.
 */
using UnityEngine;

namespace CytaZo
{
    public class RemoveChildren : MonoBehaviour
    {
        public GameObject parentObject;
        public bool removeOnStart = true;
        private void Start()
        {
            if (parentObject == null)
            {
                parentObject = gameObject;
            }

            if (removeOnStart)
            {
                RemoveAllChildren();
            }
        }

        private void RemoveAllChildren()
        {
            // Walks from the last index down so each immediate destroy doesn't shift the indices
            // still to visit.
            for (int i = parentObject.transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(parentObject.transform.GetChild(i).gameObject);
            }
        }
    }
}
