// Stand-in for Unity's engine: transforms. Positions follow the parent; rotation is each object's own.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new();
        Vector3 eulerAngles;

        public Vector3 localPosition;
        public Vector3 localScale = new(1f, 1f, 1f);

        public Vector3 position
        {
            // Only the parent's position is added; Unity also applies the parent's rotation and
            // scale.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        // Read back in 0 to 360, as Unity gives them.
        public Vector3 localEulerAngles
        {
            get => new(Wrap(eulerAngles.x), Wrap(eulerAngles.y), Wrap(eulerAngles.z));
            set => eulerAngles = value;
        }

        public Vector3 forward
        {
            get
            {
                float pitch = eulerAngles.x * Mathf.Deg2Rad, yaw = eulerAngles.y * Mathf.Deg2Rad;
                return new Vector3(Mathf.Sin(yaw) * Mathf.Cos(pitch), -Mathf.Sin(pitch), Mathf.Cos(yaw) * Mathf.Cos(pitch));
            }
        }

        public Vector3 right
        {
            get
            {
                float yaw = eulerAngles.y * Mathf.Deg2Rad;
                return new Vector3(Mathf.Cos(yaw), 0f, -Mathf.Sin(yaw));
            }
        }

        Vector3 up
        {
            get
            {
                float pitch = eulerAngles.x * Mathf.Deg2Rad, yaw = eulerAngles.y * Mathf.Deg2Rad;
                return new Vector3(Mathf.Sin(yaw) * Mathf.Sin(pitch), Mathf.Cos(pitch), Mathf.Cos(yaw) * Mathf.Sin(pitch));
            }
        }

        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public void LookAt(Vector3 target)
        {
            Vector3 d = target - position;
            float flat = Mathf.Sqrt(d.x * d.x + d.z * d.z);
            eulerAngles = new Vector3(-Mathf.Atan2(d.y, flat) * Mathf.Rad2Deg, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0f);
        }

        /// <summary>
        /// Angles simply add here; Unity's Rotate turns about the object's own axes.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => eulerAngles += new Vector3(xAngle, yAngle, zAngle);

        // Local space: x along right, y along up, z along forward.
        public void Translate(Vector3 translation) => position += right * translation.x + up * translation.y + forward * translation.z;

        internal void SetParent(Transform newParent)
        {
            if (parent == null) PlayerLoop.roots.Remove(gameObject);
            else parent.children.Remove(this);
            // localPosition is kept, so the world position moves; Unity's SetParent keeps the
            // world position by default.
            parent = newParent;
            if (parent == null) PlayerLoop.roots.Add(gameObject);
            else parent.children.Add(this);
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in children.ToArray())
            {
                foreach (Transform t in child.SelfAndDescendants()) yield return t;
            }
        }

        static float Wrap(float angle) => ((angle % 360f) + 360f) % 360f;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }
}
