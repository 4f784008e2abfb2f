// Stand-in for UnityEngine.Transform: the hierarchy and its local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using M = UnityEngine.CoreMath;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = new Vector3(0, 0, 0);
        internal Quaternion m_localRotation = new Quaternion(0, 0, 0, 1);
        internal Vector3 m_localScale = new Vector3(1, 1, 1);
        bool m_hasChanged = true;

        protected Transform() { }

        #region Local and world values
        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; MarkChanged(); } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = M.Normalize(value); MarkChanged(); } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; MarkChanged(); } }
        public Vector3 localEulerAngles { get { return M.ToEuler(m_localRotation); } set { localRotation = M.Euler(value); } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : M.Mul(m_parent.rotation, m_localRotation); }
            set { localRotation = m_parent == null ? value : M.Mul(M.Inverse(m_parent.rotation), value); }
        }
        public Vector3 eulerAngles { get { return M.ToEuler(rotation); } set { rotation = M.Euler(value); } }
        /// <summary>
        /// This multiplies the scales axis by axis and ignores the parents' rotation. Unity derives
        /// lossyScale from the whole transform matrix, so the two can differ under a rotated parent
        /// with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => m_parent == null ? m_localScale : M.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 up { get { return M.Rotate(rotation, new Vector3(0, 1, 0)); } set { rotation = M.FromToRotation(new Vector3(0, 1, 0), value); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public bool hasChanged { get { return m_hasChanged; } set { m_hasChanged = value; } }
        void MarkChanged()
        {
            m_hasChanged = true;
            foreach (Transform c in m_children) c.MarkChanged();
        }
        #endregion

        #region Conversions and movement
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = M.Add(m_localPosition, M.Rotate(m_localRotation, M.Scale(m_localScale, p)));
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            return M.InvScale(M.Rotate(M.Inverse(m_localRotation), M.Sub(inParent, m_localPosition)), m_localScale);
        }
        public Vector3 TransformDirection(Vector3 d) { return M.Rotate(rotation, d); }
        public Vector3 InverseTransformDirection(Vector3 d) { return M.Rotate(M.Inverse(rotation), d); }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) { position = M.Add(position, relativeTo == Space.World ? translation : TransformDirection(translation)); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = M.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = M.Mul(m_localRotation, q);
            else rotation = M.Mul(q, rotation);
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = M.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = M.Mul(m_localRotation, q);
            else rotation = M.Mul(q, rotation);
        }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = M.Sub(worldPosition, position);
            if (M.Length(dir) > 1e-6f) rotation = M.LookRotation(dir, worldUp);
        }
        #endregion

        #region Hierarchy
        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index)
        {
            // For an index out of range, Unity throws a UnityException with this message. This
            // stub throws ArgumentOutOfRangeException instead, so a catch written for one
            // exception type misses the other.
            if (index < 0 || index >= m_children.Count) throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            return m_children[index];
        }
        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (m_destroyed) return;
            if (Engine.s_assetScope == 0 && (Engine.IsAssetGO(m_gameObject) || parent != null && Engine.IsAssetGO(parent.m_gameObject)))
            {
                Debug.LogError("Setting the parent of a transform which resides in a Prefab Asset is disabled to prevent data corruption (GameObject: '" + name + "').");
                return;
            }
            SetParentInternal(parent, worldPositionStays);
            Engine.Refresh(m_gameObject);
        }

        internal void SetParentInternal(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent) return;
            for (Transform t = parent; t != null; t = t.m_parent)
                if (t == this) { Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children."); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            int sceneHandle = Engine.RootOf(m_gameObject).m_sceneHandle;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = parent;
            Engine.s_hierarchyVersion++;
            if (parent != null) parent.m_children.Add(this);
            else m_gameObject.m_sceneHandle = sceneHandle;
            if (worldPositionStays)
            {
                m_localPosition = parent == null ? pos : parent.InverseTransformPoint(pos);
                m_localRotation = parent == null ? rot : M.Normalize(M.Mul(M.Inverse(parent.rotation), rot));
                m_localScale = parent == null ? scale : M.InvScale(scale, parent.lossyScale);
            }
            MarkChanged();
        }

        /// <summary>Finds a descendant by name or by path "a/b" (direct children at each step).</summary>
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        /// <summary>
        /// This enumerates a copy of the child list taken when iteration starts. Reparenting
        /// children inside a foreach therefore still visits every original child. Unity's
        /// enumerator reads the live children by index and can skip a child that is moved away
        /// mid-loop.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

        /// <summary>AddComponent&lt;RectTransform&gt;: the new transform takes this one's place, values and children.</summary>
        internal void ReplaceWith(Transform t)
        {
            t.m_localPosition = m_localPosition; t.m_localRotation = m_localRotation; t.m_localScale = m_localScale;
            t.m_parent = m_parent;
            Engine.s_hierarchyVersion++;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = t;
            foreach (Transform c in m_children) { c.m_parent = t; t.m_children.Add(c); }
            m_children.Clear();
            GameObject go = m_gameObject;
            go.m_components.Remove(this);
            go.AttachTransform(t);
            m_destroyed = true;
        }
        #endregion
    }

    public partial class RectTransform : Transform { }
}
