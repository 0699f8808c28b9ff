// Stands in for Unity's Transform, RectTransform and RectTransformUtility: the hierarchy with local
// and world position, rotation and scale, and the sibling order. On a screen-space overlay canvas
// world units are screen pixels.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition = Vector3.zero;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }

        public Transform parent { get { return parentInternal; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentInternal)) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SetParentSilently(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
            }
            gameObject.HierarchyChanged(wasActive);
        }

        static float Divide(float a, float b) { return b == 0 ? a : a / b; }

        internal void SetParentSilently(Transform p)
        {
            if (parentInternal != null) parentInternal.children.Remove(this);
            else EngineHost.roots.Remove(gameObject);
            parentInternal = p;
            if (p != null) p.children.Add(this);
            else EngineHost.roots.Add(gameObject);
        }

        List<Transform> Siblings { get { return parentInternal != null ? parentInternal.children : null; } }

        public int GetSiblingIndex() { return Siblings != null ? Siblings.IndexOf(this) : EngineHost.roots.IndexOf(gameObject); }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            // A root object keeps its place here; in Unity, SetSiblingIndex on a root reorders it
            // among the scene's root objects.
            if (siblings == null) return;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Vector3 position
        {
            get { return parentInternal != null ? parentInternal.TransformPoint(_localPosition) : _localPosition; }
            set { _localPosition = parentInternal != null ? parentInternal.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentInternal != null ? parentInternal.rotation * _localRotation : _localRotation; }
            set { _localRotation = parentInternal != null ? Quaternion.Inverse(parentInternal.rotation) * value : value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            // Multiplies the scales axis by axis and ignores parent rotations, which Unity's
            // lossyScale takes into account.
            get { return parentInternal != null ? Vector3.Scale(parentInternal.lossyScale, _localScale) : _localScale; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = _localRotation * Vector3.Scale(_localScale, point) + _localPosition;
            return parentInternal != null ? parentInternal.TransformPoint(p) : p;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentInternal != null ? parentInternal.InverseTransformPoint(point) : point;
            p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
            return new Vector3(Divide(p.x, _localScale.x), Divide(p.y, _localScale.y), Divide(p.z, _localScale.z));
        }

        internal virtual void CopyLocalTo(Transform other)
        {
            other._localPosition = _localPosition;
            other._localRotation = _localRotation;
            other._localScale = _localScale;
        }
    }

    public class RectTransform : Transform
    {
        Vector2 _sizeDelta = new Vector2(100, 100);
        Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            // There are no anchors here, so anchoredPosition is plain localPosition; in Unity it
            // is measured from the anchor reference point.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }
        public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }
        /// <summary>
        /// The size is sizeDelta alone; in Unity that holds only when the anchors coincide, and
        /// otherwise the anchors' spread is added.
        /// </summary>
        public Rect rect { get { return new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y); } }

        internal override void CopyLocalTo(Transform other)
        {
            base.CopyLocalTo(other);
            if (other is RectTransform r)
            {
                r._sizeDelta = _sizeDelta;
                r._pivot = _pivot;
            }
        }

        /// <summary>AddComponent&lt;RectTransform&gt; turns a plain Transform into a RectTransform in place.</summary>
        internal static RectTransform Replace(Transform old)
        {
            var r = new RectTransform();
            GameObject go = old.gameObject;
            r.gameObject = go;
            old.CopyLocalTo(r);
            r.parentInternal = old.parentInternal;
            if (old.parentInternal != null) old.parentInternal.children[old.parentInternal.children.IndexOf(old)] = r;
            foreach (Transform child in old.children)
            {
                child.parentInternal = r;
                r.children.Add(child);
            }
            go.components[go.components.IndexOf(old)] = r;
            go.SetTransform(r);
            return r;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local);
            return rect.rect.Contains(local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is ignored and true is always returned, which matches Unity only for a
            // screen-space overlay canvas; otherwise Unity projects through the camera and returns
            // false when the point misses the plane.
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
    }
}
