// Stand-in for Unity (UnityEngine): Transform hierarchy with local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parentTransform == null ? m_LocalPosition : parentTransform.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? m_LocalRotation : parentTransform.rotation * m_LocalRotation;
            set => m_LocalRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        internal Vector3 lossyScale => parentTransform == null ? m_LocalScale : Vector3.Scale(parentTransform.lossyScale, m_LocalScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// TransformPoint, InverseTransformPoint and lossyScale are internal here, while Unity
        /// makes them public.
        /// </summary>
        internal Vector3 TransformPoint(Vector3 p)
        {
            var local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// With worldPositionStays the world position, rotation and scale are kept; otherwise the local ones.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var (pos, rot, scale) = (position, rotation, lossyScale);
            Adopt(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Core.Refresh(go);
        }

        internal void Adopt(Transform parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Turn(Quaternion.Euler(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);

        void Turn(Quaternion q, Space space)
        {
            if (space == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        /// A target at the transform's own position leaves the rotation as it is.
        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir.magnitude > 1e-6f) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }

    public sealed class RectTransform : Transform { }
}
