// Stand-in for the Unity engine: Transform (hierarchy, local/world position, rotation and scale with Unity's conventions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        // world values, cached until this or an ancestor changes
        bool m_dirty = true;
        Vector3 m_position;
        Quaternion m_rotation;
        Vector3 m_lossyScale;
        Matrix4x4 m_localToWorld, m_worldToLocal;
        bool m_inverseDirty = true;

        protected Transform() { }

        public bool hasChanged { get; set; } = true;

        void Changed()
        {
            hasChanged = true;
            MarkDirty();
        }

        void MarkDirty()
        {
            if (m_dirty) return;      // its descendants are dirty already
            m_dirty = true;
            for (int i = 0; i < m_children.Count; i++) m_children[i].MarkDirty();
        }

        void Compute()
        {
            if (!m_dirty) return;
            var local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
            if (m_parent == null)
            {
                m_position = m_localPosition;
                m_rotation = m_localRotation;
                m_lossyScale = m_localScale;
                m_localToWorld = local;
            }
            else
            {
                m_parent.Compute();
                m_localToWorld = MulAffine(ref m_parent.m_localToWorld, ref local);
                m_position = m_parent.m_localToWorld.MultiplyPoint3x4(m_localPosition);
                m_rotation = m_parent.m_rotation * m_localRotation;
                m_lossyScale = Vector3.Scale(m_parent.m_lossyScale, m_localScale);
            }
            m_dirty = false;
            m_inverseDirty = true;
        }

        /// <summary>a * b for matrices whose last row is (0,0,0,1), written out (the hierarchy's hot path).</summary>
        static Matrix4x4 MulAffine(ref Matrix4x4 a, ref Matrix4x4 b)
        {
            Matrix4x4 r = default;
            r.m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20;
            r.m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21;
            r.m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22;
            r.m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03;
            r.m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20;
            r.m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21;
            r.m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22;
            r.m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13;
            r.m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20;
            r.m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21;
            r.m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22;
            r.m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23;
            r.m33 = 1f;
            return r;
        }

        // ---------- local ----------
        public Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; Changed(); } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = Normalize(value); Changed(); } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; Changed(); } }

        static Quaternion Normalize(Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (m < 1e-20f) return Quaternion.identity;
            if (Mathf.Abs(m - 1f) < 1e-6f) return q;
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        // ---------- world ----------
        public Vector3 position
        {
            get { Compute(); return m_position; }
            set
            {
                m_localPosition = m_parent == null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value);
                Changed();
            }
        }

        public Quaternion rotation
        {
            get { Compute(); return m_rotation; }
            set
            {
                value = Normalize(value);
                m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
                Changed();
            }
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale { get { Compute(); return m_lossyScale; } }
        public Matrix4x4 localToWorldMatrix { get { Compute(); return m_localToWorld; } }
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Compute();
                if (m_inverseDirty) { m_worldToLocal = m_localToWorld.inverse; m_inverseDirty = false; }
                return m_worldToLocal;
            }
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.rotation = rotation; this.position = position; }

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---------- hierarchy ----------
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent) return;
            if ((object)parent != null && parent.m_destroyed) parent = null;
            for (var p = parent; p != null; p = p.m_parent)
                if (p == this) { Debug.LogError("Can't make a Transform a child of itself or of its descendants."); return; }
            Vector3 wp = default, ws = default; Quaternion wr = default;
            if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                if (parent == null) { m_localPosition = wp; m_localRotation = wr; m_localScale = ws; }
                else
                {
                    m_localPosition = parent.worldToLocalMatrix.MultiplyPoint3x4(wp);
                    m_localRotation = Normalize(Quaternion.Inverse(parent.rotation) * wr);
                    var ps = parent.lossyScale;
                    m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
            }
            m_dirty = false; Changed();
            OnParentChanged();
            m_gameObject.UpdateActiveInHierarchy();
        }

        static float Div(float a, float b) => Mathf.Abs(b) < 1e-12f ? a : a / b;

        internal virtual void OnParentChanged() { }

        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (var c in t.m_children) if (c.m_gameObject.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            if (parent == null) return false;
            for (var t = this; t != null; t = t.m_parent) if (t == parent) return true;
            return false;
        }

        public void SetSiblingIndex(int index)
        {
            // A Transform without a parent keeps its place in this stub, whereas Unity moves a
            // root object to the given index among its scene's root objects.
            if (m_parent == null) return;
            var l = m_parent.m_children;
            l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        /// <summary>Copies local values and the place in the hierarchy from another Transform (used when a RectTransform replaces it).</summary>
        internal void CopyFrom(Transform old)
        {
            m_localPosition = old.m_localPosition; m_localRotation = old.m_localRotation; m_localScale = old.m_localScale;
            m_parent = old.m_parent;
            if (m_parent != null) { int i = m_parent.m_children.IndexOf(old); if (i >= 0) m_parent.m_children[i] = this; else m_parent.m_children.Add(this); }
            foreach (var c in old.m_children) { c.m_parent = this; m_children.Add(c); }
            m_dirty = false; Changed();
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
