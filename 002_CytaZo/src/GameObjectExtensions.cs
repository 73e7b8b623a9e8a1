/*
 * Depth-first search of a transform hierarchy by name that checks the start transform itself
 * first, returns the first match in child order, or null.
 */
using UnityEngine;

namespace CytaZo
{
    public static class GameObjectExtensions
    {
        public static Transform FindInChildren(this Transform parent, string name)
        {
            if (parent.name == name)
                return parent;

            foreach (Transform child in parent)
            {
                Transform result = child.FindInChildren(name);
                if (result != null)
                    return result;
            }

            return null;
        }
    }
}
