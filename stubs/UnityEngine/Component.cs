// Stand-in for UnityEngine's Component and Behaviour: the owning GameObject, its shortcuts
// (transform, renderer, rigidbody, collider, animation), tag and lookups; Behaviour.enabled.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_game_object;

        public override string name
        {
            get { return m_game_object.name; }
            set { m_game_object.name = value; }
        }

        /// <summary>
        /// These accessors still answer through a destroyed component, because destroying one
        /// leaves m_game_object set; Unity throws MissingReferenceException instead.
        /// </summary>
        public GameObject gameObject
        {
            get { return m_game_object; }
        }

        public Transform transform
        {
            get { return m_game_object.m_transform; }
        }

        public Renderer renderer
        {
            get { return m_game_object.renderer; }
        }

        public Rigidbody rigidbody
        {
            get { return m_game_object.rigidbody; }
        }

        public Collider collider
        {
            get { return m_game_object.collider; }
        }

        public Animation animation
        {
            get { return m_game_object.animation; }
        }

        public string tag
        {
            get { return m_game_object.tag; }
        }

        public bool CompareTag(string tag)
        {
            return m_game_object.CompareTag(tag);
        }

        public T GetComponent<T>() where T : Component
        {
            return m_game_object.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return m_game_object.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return m_game_object.GetComponentsInChildren<T>();
        }

        // Per-frame work of the engine's own components (animation, audio), run after the coroutines.
        internal virtual void engine_update()
        {
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    EngineCore.refresh_enabled(this);
                }
            }
        }
    }
}
