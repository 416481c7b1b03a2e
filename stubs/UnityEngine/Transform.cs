// Stand-in for the Unity engine: UnityEngine.Transform, the position, rotation and scale of a GameObject relative
// to its parent, and the hierarchy of children. World values are worked out through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World values are found by walking up _parent: position and TransformPoint apply each level's
    /// scale, then rotation, then offset, and the inverse methods undo them from the root down.
    /// SetParent keeps both parents' child lists in step, re-derives local values from the saved
    /// world ones when asked, and tells the frame loop of each reparenting.
    /// </summary>
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        Vector3 _localPosition = Vector3.zero;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // Scales are multiplied per axis with parent rotation ignored, while Unity's value
            // also reflects rotation. Under a parent with scale (2, 1, 1) turned 90 degrees about
            // z, a unit child gives (2, 1, 1) here and about (1, 2, 1) in Unity.
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = _localPosition + _localRotation * Vector3.Scale(position, _localScale);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = _parent == null ? position : _parent.InverseTransformPoint(position);
            return Divide(Quaternion.Inverse(_localRotation) * (p - _localPosition), _localScale);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }

        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = _localRotation * Vector3.Scale(vector, _localScale);
            return _parent == null ? v : _parent.TransformVector(v);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = _parent == null ? vector : _parent.InverseTransformVector(vector);
            return Divide(Quaternion.Inverse(_localRotation) * v, _localScale);
        }

        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulerAngles, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulerAngles);
            if (relativeTo == Space.Self) _localRotation = _localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(direction, worldUp);
        }

        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            if (target != null) LookAt(target.position, worldUp);
        }

        public void LookAt(Transform target) { LookAt(target, Vector3.up); }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        // Moves the transform under another parent (null: to the top); with worldPositionStays the world position,
        // rotation and scale are kept, else the local ones.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            for (Transform p = parent; p != null; p = p._parent)
            {
                if (p == this)
                {
                    Debug.LogError("Can't make '" + name + "' a child of itself or of one of its children.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (_parent != null) _parent._children.Remove(this);
            _parent = parent;
            if (parent != null) parent._children.Add(this);
            if (worldPositionStays)
            {
                _localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
                rotation = worldRotation;
                position = worldPosition;
            }
            if (parent != null && parent._gameObject._inScene && !_gameObject._inScene) FrameLoop.MoveToScene(_gameObject);
            FrameLoop.RefreshTree(_gameObject);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent != null) t = t._parent;
                return t;
            }
        }

        public int childCount { get { return _children.Count; } }

        public Transform GetChild(int index) { return _children[index]; }

        // The child at a path of child names ("a/b"), or null.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
            {
                if (t == parent) return true;
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform child in _children.ToArray()) child.SetParent(null, true);
        }

        /// <summary>
        /// A transform without a parent reports 0 here, while Unity gives its index among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return _parent != null ? _parent._children.IndexOf(this) : 0; }

        public void SetSiblingIndex(int index)
        {
            // Root transforms are not reordered here, while Unity moves them within the scene's
            // root list.
            if (_parent == null) return;
            List<Transform> siblings = _parent._children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }
    }
}
