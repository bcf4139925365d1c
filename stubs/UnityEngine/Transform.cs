// Stand-in for UnityEngine's Transform: parent/children, local values composed into world values through
// the parents, setting parent keeps the world position, rotation and scale, Find/FindChild by name or path.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal List<Transform> m_children = new List<Transform>();
        private Vector3 m_local_position = Vector3.zero;
        private Quaternion m_local_rotation = Quaternion.identity;
        private Vector3 m_local_scale = Vector3.one;

        public Vector3 localPosition
        {
            get { return m_local_position; }
            set { m_local_position = value; }
        }

        public Quaternion localRotation
        {
            get { return m_local_rotation; }
            set { m_local_rotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_local_scale; }
            set { m_local_scale = value; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_local_position : m_parent.point_to_world(m_local_position); }
            set { m_local_position = m_parent == null ? value : m_parent.point_to_local(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_local_rotation : m_parent.rotation * m_local_rotation; }
            set { m_local_rotation = m_parent == null ? value : Quaternion.inverse(m_parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (value == m_parent)
                {
                    return;
                }
                Vector3 world_position = position;
                Quaternion world_rotation = rotation;
                Vector3 world_scale = lossy_scale();
                if (m_parent != null)
                {
                    m_parent.m_children.Remove(this);
                }
                m_parent = value;
                if (value != null)
                {
                    value.m_children.Add(this);
                    Vector3 p = value.lossy_scale();
                    m_local_scale = new Vector3(safe_div(world_scale.x, p.x), safe_div(world_scale.y, p.y), safe_div(world_scale.z, p.z));
                }
                else
                {
                    m_local_scale = world_scale;
                }
                position = world_position;
                rotation = world_rotation;
                EngineCore.refresh(m_game_object);
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index outside the children throws the list's ArgumentOutOfRangeException here,
            // whereas Unity throws a UnityException for a child out of bounds.
            return m_children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(m_children).GetEnumerator();
        }

        // A descendant by name, or by a path of names separated by '/'.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.m_children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public void Translate(float x, float y, float z)
        {
            position = position + rotation * new Vector3(x, y, z);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            m_local_rotation = m_local_rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        internal Vector3 point_to_world(Vector3 p)
        {
            Vector3 q = m_local_position + m_local_rotation * Vector3.Scale(m_local_scale, p);
            return m_parent == null ? q : m_parent.point_to_world(q);
        }

        internal Vector3 point_to_local(Vector3 p)
        {
            Vector3 q = m_parent == null ? p : m_parent.point_to_local(p);
            q = Quaternion.inverse(m_local_rotation) * (q - m_local_position);
            return new Vector3(safe_div(q.x, m_local_scale.x), safe_div(q.y, m_local_scale.y), safe_div(q.z, m_local_scale.z));
        }

        internal Vector3 lossy_scale()
        {
            Vector3 s = m_local_scale;
            return m_parent == null ? s : Vector3.Scale(m_parent.lossy_scale(), s);
        }

        internal GameObject root_object()
        {
            Transform t = this;
            while (t.m_parent != null)
            {
                t = t.m_parent;
            }
            return t.m_game_object;
        }

        // This transform and all its descendants, depth first.
        internal List<Transform> all()
        {
            List<Transform> list = new List<Transform>();
            add_all(list);
            return list;
        }

        private void add_all(List<Transform> list)
        {
            list.Add(this);
            foreach (Transform child in m_children)
            {
                child.add_all(list);
            }
        }

        private static float safe_div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}
