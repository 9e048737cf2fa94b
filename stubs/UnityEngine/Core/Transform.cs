// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform — hierarchy, siblings, local/world
// position maths and the UI rect computed from anchors, pivot, sizeDelta and the parent's rect (a root spans the screen).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        internal Quaternion localRot = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: a transform cannot be parented to its own child."); return; }
            var go = gameObject;
            bool wasLive = go.Live;
            AttachTo(p, worldPositionStays);
            bool nowLive = go.Live;
            if (!wasLive && nowLive) go.Activate();
            else if (wasLive && !nowLive) PlayerLoop.Deactivate(go);
        }
        // Moves this transform under p (null = root) without running lifecycle.
        internal void AttachTo(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            SetParentRaw(p);
            if (!worldPositionStays) return;
            rotation = wr;
            var ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            position = wp;
        }
        internal void SetParentRaw(Transform p)
        {
            if (_parent != null) _parent.children.Remove(this); else PlayerLoop.RemoveRoot(gameObject);
            _parent = p;
            if (p != null) p.children.Add(this); else PlayerLoop.AddRoot(gameObject);
        }
        internal void Detach()
        {
            if (_parent != null) _parent.children.Remove(this); else PlayerLoop.RemoveRoot(gameObject);
            _parent = null;
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null)
                {
                    // Unity's Find returns null for a missing child; this stub does so only when
                    // this transform's object is not content or is destroyed, and otherwise
                    // creates each missing path part as a new content object under the current
                    // transform.
                    if (!gameObject.content || gameObject.destroyed) return null;
                    var go = new GameObject(part) { content = true };
                    go.transform.SetParent(t, false);
                    next = go.transform;
                }
                t = next;
            }
            return t;
        }

        public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : PlayerLoop.RootIndex(gameObject);
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) { PlayerLoop.MoveRoot(gameObject, index); return; }
            var list = _parent.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // Local position; a RectTransform derives it from its anchored position.
        public virtual Vector3 localPosition { get; set; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRot : _parent.rotation * localRot;
            set => localRot = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        /// <summary>
        /// The point is scaled by lossy scale, then rotated and offset, so this matches Unity's
        /// matrix-based TransformPoint only when no rotated child sits under a non-uniformly scaled
        /// parent; the skew Unity keeps in that case is not modelled here.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _anchoredPosition, _sizeDelta = new Vector2(100f, 100f);
        float _z;

        internal RectTransform() { }

        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }

        bool IsRoot => parent == null;
        // The rect this one is anchored in, in the parent's local space (a root: the screen, scaled by its own scale).
        Rect ParentRectLocal
        {
            get
            {
                if (parent is RectTransform p) return p.rect;
                var s = localScale;
                return new Rect(0, 0, Screen.width / (s.x == 0 ? 1 : s.x), Screen.height / (s.y == 0 ? 1 : s.y));
            }
        }
        Vector2 AnchorMinEff => IsRoot ? Vector2.zero : _anchorMin;
        Vector2 AnchorMaxEff => IsRoot ? Vector2.one : _anchorMax;
        Vector2 SizeDeltaEff => IsRoot ? Vector2.zero : _sizeDelta;

        public Rect rect
        {
            get
            {
                var pr = ParentRectLocal;
                var size = Vector2.Scale(pr.size, AnchorMaxEff - AnchorMinEff) + SizeDeltaEff;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRectLocal;
                var amin = AnchorMinEff; var amax = AnchorMaxEff;
                var a = amin + Vector2.Scale(amax - amin, _pivot);
                var p = pr.min + Vector2.Scale(pr.size, a);
                if (IsRoot) p = Vector2.Scale(p, localScale);
                return p;
            }
        }
        public override Vector3 localPosition
        {
            get { var r = AnchorReference + _anchoredPosition; return new Vector3(r.x, r.y, _z); }
            set { _anchoredPosition = (Vector2)value - AnchorReference; _z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set { var d = value - offsetMin; _sizeDelta -= d; _anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot); }
        }
        public Vector2 offsetMax
        {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set { var d = value - offsetMax; _sizeDelta += d; _anchoredPosition += Vector2.Scale(d, _pivot); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var s = _sizeDelta;
            s[i] = size - ParentRectLocal.size[i] * (AnchorMaxEff[i] - AnchorMinEff[i]);
            _sizeDelta = s;
        }

        internal void CopyFrom(RectTransform src)
        {
            var r = src;
            _anchorMin = r._anchorMin; _anchorMax = r._anchorMax; _pivot = r._pivot;
            _anchoredPosition = r._anchoredPosition; _sizeDelta = r._sizeDelta; _z = r._z;
            localRot = r.localRot; localScale = r.localScale;
        }
    }
}
