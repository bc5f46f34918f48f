/*
 * Extension methods on GameObject that forward to its Transform. The path lookups return null
 * instead of throwing when nothing matches, and the setters cover world and local position,
 * rotation and scale. SetLayer resolves the layer name once and applies the number to the object
 * and all of its descendants.
 */
using UnityEngine;

namespace MeldaVik.Utility
{
    public static class GameObjectHelper
    {
        public static GameObject GetChild(this GameObject go, string path)
        {
            // Find takes a slash path such as "Panel/Title", which is resolved from the object's
            // direct children down.
            Transform child = go.transform.Find(path);
            return child != null ? child.gameObject : null;
        }

        public static T GetChildComponent<T>(this GameObject go, string path) where T : Component
        {
            GameObject child = GetChild(go, path);
            return child != null ? child.GetComponent<T>() : null;
        }

        public static void SetPosition(this GameObject go, Vector3 position)
        {
            go.transform.position = position;
        }

        public static void SetRotation(this GameObject go, Vector3 eulerAngles)
        {
            go.transform.eulerAngles = eulerAngles;
        }

        public static void SetLocalPosition(this GameObject go, Vector3 position)
        {
            go.transform.localPosition = position;
        }

        public static void SetLocalRotation(this GameObject go, Vector3 eulerAngles)
        {
            go.transform.localEulerAngles = eulerAngles;
        }

        public static void SetLocalScale(this GameObject go, Vector3 scale)
        {
            go.transform.localScale = scale;
        }

        // Sets the layer on the object and everything under it.
        public static void SetLayer(this GameObject go, string layerName)
        {
            // A layer name that does not exist gives -1 from NameToLayer.
            SetLayer(go, LayerMask.NameToLayer(layerName));
        }

        private static void SetLayer(GameObject go, int layer)
        {
            go.layer = layer;
            // Iterating a Transform visits only its direct children; the recursion covers deeper
            // levels.
            foreach (Transform child in go.transform)
            {
                SetLayer(child.gameObject, layer);
            }
        }
    }
}
