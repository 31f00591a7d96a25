// Stand-in for the Unity engine's Transform and RectTransform: position, scale and rotation about
// z through the parent chain, the child list and sibling order, and the plain RectTransform state
// (no layout engine). Every GameObject's transform is a RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        /// <summary>The local position less the anchor's reference point (the anchored position).</summary>
        internal Vector3 localPos;
        Vector3 localScaleValue = Vector3.one;
        float localRotZ;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            Vector3 pos = position, scale = lossyScale;
            float rot = WorldRotation;
            parentTransform?.children.Remove(this);
            if (parentTransform == null) Engine.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                gameObject.inScene = newParent.gameObject.inScene;
            }
            else if (gameObject.inScene) Engine.roots.Add(gameObject);
            if (worldPositionStays)
            {
                Vector3 ps = ParentScale;
                localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                localRotZ = rot - ParentRotation;
                position = pos;
            }
            if (Engine.loadingDepth == 0) Engine.UpdateActivation(gameObject);
        }

        static float Div(float a, float b) => Math.Abs(b) < 1e-9f ? a : a / b;

        float ParentRotation => parentTransform == null ? 0 : parentTransform.WorldRotation;
        Vector3 ParentScale => parentTransform == null ? Vector3.one : parentTransform.lossyScale;
        internal float WorldRotation => ParentRotation + localRotZ;

        public Vector3 localPosition { get { return localPos + AnchorReference; } set { localPos = value - AnchorReference; } }

        internal virtual Vector3 AnchorReference => Vector3.zero;
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 p = ParentScale;
                return new Vector3(p.x * localScaleValue.x, p.y * localScaleValue.y, p.z * localScaleValue.z);
            }
        }

        /// <summary>Maps a point of this transform's local space to world space.</summary>
        public Vector3 TransformPoint(Vector3 local)
        {
            Vector3 s = lossyScale;
            Vector2 r = Rotate(new Vector2(local.x * s.x, local.y * s.y), WorldRotation);
            return position + new Vector3(r.x, r.y, local.z * s.z);
        }

        /// <summary>Maps a world point to this transform's local space.</summary>
        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 s = lossyScale;
            Vector3 d = world - position;
            Vector2 r = Rotate(new Vector2(d.x, d.y), -WorldRotation);
            return new Vector3(Div(r.x, s.x), Div(r.y, s.y), Div(d.z, s.z));
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Vector3 eulerAngles
        {
            get { return new Vector3(0, 0, Normalize(WorldRotation)); }
            // Only the z angle is kept and the x and y given here are dropped, unlike Unity, where
            // a Transform turns on all three axes.
            set { localRotZ = value.z - ParentRotation; }
        }

        public Vector3 localEulerAngles
        {
            get { return new Vector3(0, 0, Normalize(localRotZ)); }
            set { localRotZ = value.z; }
        }

        static float Normalize(float degrees)
        {
            float d = degrees % 360f;
            return d < 0 ? d + 360f : d;
        }

        internal static Vector2 Rotate(Vector2 v, float degrees)
        {
            if (degrees == 0) return v;
            double a = degrees * Math.PI / 180.0;
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in current.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public int GetSiblingIndex() => parentTransform == null ? Engine.roots.IndexOf(gameObject) : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, unlike Unity, where SetSiblingIndex also
            // reorders root objects in the scene.
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    /// <summary>
    /// A rectangle placed by its anchors in the parent's rectangle: its size is sizeDelta plus the
    /// part of the parent's size between the anchors, and anchoredPosition is its pivot's offset from
    /// the anchors' reference point. No layout groups.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        internal override Vector3 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector3.zero;
                Rect r = p.rect;
                Vector2 a = anchorMin + (anchorMax - anchorMin) * pivot;
                return new Vector3(r.x + r.width * a.x, r.y + r.height * a.y, 0);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return localPos; }
            set { localPos = new Vector3(value.x, value.y, localPos.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - sizeDelta * pivot; }
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + sizeDelta * pivot;
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + sizeDelta * (Vector2.one - pivot); }
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + sizeDelta * pivot;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p) size += p.rect.size * (anchorMax - anchorMin);
                return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
            }
        }

        /// <summary>True when the screen point lies inside this rectangle as it stands on screen.</summary>
        internal bool ContainsScreenPoint(Vector2 point)
        {
            Vector3 local = InverseTransformPoint(new Vector3(point.x, point.y, position.z));
            Rect r = rect;
            return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
        }
    }
}
