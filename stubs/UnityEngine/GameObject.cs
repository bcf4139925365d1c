// Stand-in for UnityEngine's GameObject: components, tag, layer, activeness with Unity 4's rules
// (active reads activeInHierarchy, an inactive parent hides its children), Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> m_components = new List<Component>();
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_active_self = true;
        // Prefab roots live outside the scene; kept roots survive scene loads.
        [NonSerialized] internal bool m_prefab;
        [NonSerialized] internal bool m_kept;
        private string m_tag = "Untagged";
        /// <summary>
        /// A plain field that takes any int, unlike Unity, whose layer setter accepts only 0 to 31
        /// and logs an error otherwise.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_game_object = this;
            m_components.Add(m_transform);
            EngineCore.register(this);
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public string tag
        {
            get { return m_tag; }
            // Any string is stored as the tag, and CompareTag only compares strings, so a tag that
            // is not defined just gives false here; Unity throws when a tag not defined in the tag
            // manager is set or compared.
            set { m_tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_tag == tag;
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_game_object.m_active_self)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // Unity 4: reading gives activeInHierarchy, writing is SetActive.
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (m_active_self == value)
            {
                return;
            }
            m_active_self = value;
            EngineCore.refresh(this);
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (Transform t in m_transform.all())
            {
                t.m_game_object.m_active_self = state;
            }
            EngineCore.refresh(this);
        }

        internal bool is_prefab
        {
            get { return m_transform.root_object().m_prefab; }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
            {
                if (c.GetType().Name == type && !c.m_destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            foreach (Transform t in m_transform.all())
            {
                if (t.m_game_object.activeInHierarchy)
                {
                    T c = t.m_game_object.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            foreach (Transform t in m_transform.all())
            {
                if (includeInactive || t.m_game_object.activeInHierarchy)
                {
                    foreach (Component c in t.m_game_object.m_components)
                    {
                        if (c is T && !c.m_destroyed)
                        {
                            found.Add((T)c);
                        }
                    }
                }
            }
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)add_component(typeof(T));
        }

        internal Component add_component(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(r.m_type) == null)
                {
                    add_component(r.m_type);
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_game_object = this;
            m_components.Add(c);
            EngineCore.wake(c);
            return c;
        }

        // An active scene object of that name (prefabs are not in the scene).
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineCore.live_objects())
            {
                // Only the whole name is compared; Unity's Find also reads a name containing '/'
                // as a path through the hierarchy, which finds nothing here unless an object has
                // that exact name.
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
