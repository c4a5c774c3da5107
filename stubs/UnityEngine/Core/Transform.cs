// Stand-in for the Unity engine's Transform: parent/children in sibling order and the local-to-world pose chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        List<Transform> _children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        internal IReadOnlyList<Transform> Children => _children;

        internal virtual void OnHierarchyChanged() { }

        public Transform parent => _parent;

        public virtual Vector3 localPosition
        {
            get => _localPosition;
            internal set => _localPosition = value;
        }

        public Quaternion localRotation
        {
            internal get => _localRotation.Normalized();
            set => _localRotation = value.Normalized();
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : Quaternion.Mul(_parent.rotation, localRotation);
            set => localRotation = _parent == null ? value : Quaternion.Mul(Quaternion.Inverse(_parent.rotation), value);
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 position) => this.position + rotation * Vector3.Scale(lossyScale, position);

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 s = lossyScale;
            Vector3 p = Quaternion.Inverse(rotation) * (position - this.position);
            return new Vector3(s.x == 0 ? 0 : p.x / s.x, s.y == 0 ? 0 : p.y / s.y, s.z == 0 ? 0 : p.z / s.z);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = Quaternion.Mul(localRotation, Quaternion.Euler(xAngle, yAngle, zAngle));
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == parent) return true;
            return false;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            var before = Host.ActiveStates(gameObject);
            _parent?.RemoveChild(this);
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
                parent.OnHierarchyChanged();
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                _localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            OnHierarchyChanged();
            Host.ActiveChanged(before);
        }

        internal void RemoveChild(Transform child)
        {
            _children.Remove(child);
            OnHierarchyChanged();
        }

        internal void DetachRaw() => _parent = null;

        internal Transform Root()
        {
            Transform t = this;
            while (t._parent != null) t = t._parent;
            return t;
        }

        // A RectTransform added in place of this one takes over its place and pose.
        internal void TakeOver(Transform old)
        {
            _parent = old._parent;
            _children = old._children;
            _localPosition = old._localPosition;
            _localRotation = old._localRotation;
            _localScale = old._localScale;
            if (_parent != null) _parent._children[_parent._children.IndexOf(old)] = this;
            foreach (Transform c in _children) c._parent = this;
        }

        /// <summary>
        /// A root transform always reports 0 here and ignores SetSiblingIndex. In Unity, root
        /// transforms have an order among their scene's roots that these calls read and change.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
            _parent.OnHierarchyChanged();
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        internal override string Describe() => "pos " + position;
    }
}
