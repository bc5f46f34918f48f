// Stands in for the Unity engine: Transform (hierarchy, local/world placement) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        [NonSerialized] Vector3 lp;
        [NonSerialized] Quaternion lr = Quaternion.identity;
        [NonSerialized] Vector3 ls = Vector3.one;

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 localEulerAngles
        {
            get { return lr.eulerAngles; }
            set { lr = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentField == null ? lp : parentField.TransformPoint(lp); }
            set { lp = parentField == null ? value : parentField.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentField == null ? lr : parentField.rotation * lr; }
            set { lr = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Here the world scale is only the per-axis product of the local scales up the chain, with
        /// no account taken of rotation; Unity's lossyScale also reflects rotated parents, so the
        /// two differ under a rotated parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => parentField == null ? ls : Vector3.Scale(parentField.lossyScale, ls);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lr * Vector3.Scale(ls, p) + lp;
            return parentField == null ? v : parentField.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(lr) * ((parentField == null ? p : parentField.InverseTransformPoint(p)) - lp);
            return new Vector3(ls.x == 0 ? 0 : v.x / ls.x, ls.y == 0 ? 0 : v.y / ls.y, ls.z == 0 ? 0 : v.z / ls.z);
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            if (worldPosition != position)
            {
                rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
            }
        }

        // Both in the object's own space.
        public void Rotate(Vector3 eulers) => lr = lr * Quaternion.Euler(eulers);

        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);

        public Transform parent
        {
            get { return parentField; }
            set { SetParent(value, true); }
        }

        public Transform root => parentField == null ? this : parentField.root;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField)
            {
                return;
            }
            bool was = gameObject.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 s = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(s.x == 0 ? 0 : ws.x / s.x, s.y == 0 ? 0 : ws.y / s.y, s.z == 0 ? 0 : ws.z / s.z);
            }
            if (was != gameObject.activeInHierarchy)
            {
                gameObject.Propagate(!was);
            }
        }

        public void SetSiblingIndex(int index)
        {
            // With no parent, nothing changes in this stub; Unity moves a root object among the
            // scene's root objects.
            if (parentField != null)
            {
                parentField.children.Remove(this);
                parentField.children.Insert(Math.Clamp(index, 0, parentField.children.Count), this);
            }
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // A path of child names, "A/B/C", inactive children included.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal void CopyLocal(Transform from)
        {
            lp = from.lp;
            lr = from.lr;
            ls = from.ls;
            Cloner.CopyFields(from, this, new Dictionary<Object, Object>());
        }

        // A UI object's Transform becomes a RectTransform in the same place in the tree.
        internal void ReplaceWith(Transform n)
        {
            n.gameObjectField = gameObjectField;
            n.lp = lp;
            n.lr = lr;
            n.ls = ls;
            n.parentField = parentField;
            n.children = children;
            foreach (Transform c in children)
            {
                c.parentField = n;
            }
            if (parentField != null)
            {
                parentField.children[parentField.children.IndexOf(this)] = n;
            }
            gameObjectField.components[gameObjectField.components.IndexOf(this)] = n;
            gameObjectField.transformField = n;
            destroyed = true;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public Vector2 size => new Vector2(width, height);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        Rect ParentRect => parentField is RectTransform p ? p.rect : new Rect();

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = new Vector2(pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
