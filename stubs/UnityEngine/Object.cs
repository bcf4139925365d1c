// Stand-in for UnityEngine's Object: a name, a destroyed object reads as false and == null,
// Destroy at the end of the frame, Instantiate (see Cloner.cs), DontDestroyOnLoad, FindObjectOfType.
using System;

namespace UnityEngine
{
    public class Object
    {
        private string m_name = "";

        // Set when the engine has really destroyed the object (at the end of the frame).
        [NonSerialized] internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool a_null = !a;
            bool b_null = !b;
            if (a_null || b_null)
            {
                return a_null && b_null;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            EngineCore.queue_destroy(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
            if (go)
            {
                go.transform.root_object().m_kept = true;
            }
        }

        public static Object FindObjectOfType(Type type)
        {
            // Only components are looked for here, unlike Unity, which also returns a GameObject
            // when given that type.
            foreach (GameObject go in EngineCore.live_objects())
            {
                if (go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        internal Object shallow_copy()
        {
            return (Object)MemberwiseClone();
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.instantiate(original, null, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.instantiate(original, position, rotation);
        }
    }
}
