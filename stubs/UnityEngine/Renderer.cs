// Stand-in for UnityEngine's Renderer, MeshRenderer, MeshFilter, LineRenderer, TextMesh, Material, Shader
// and Texture: they keep their state; nothing is drawn. Renderer.material gives the renderer its own copy
// of a shared material the first time it is read, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader s;
            // Any name gets a shader, created and cached on first request, unlike Unity, whose
            // Shader.Find returns null for a shader it cannot find.
            if (!s_shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                s_shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
        public int renderQueue = 2000;
        internal Shader m_shader;

        public Material(Shader shader)
        {
            m_shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            m_shader = source.m_shader;
            color = source.color;
            renderQueue = source.renderQueue;
            name = source.name;
        }
    }

    public class Texture : Object
    {
        private int m_width;
        private int m_height;

        // Host: a texture of that size in pixels.
        public Texture(int width, int height)
        {
            m_width = width;
            m_height = height;
        }

        public int width
        {
            get { return m_width; }
        }

        public int height
        {
            get { return m_height; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material m_material;
        [NonSerialized] private bool m_own_material;

        public Material material
        {
            get
            {
                if (!m_own_material && m_material != null)
                {
                    m_material = new Material(m_material);
                    m_material.name += " (Instance)";
                    m_own_material = true;
                }
                return m_material;
            }
            set
            {
                m_material = value;
                m_own_material = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[2];
        private Color m_start_color = new Color(1f, 1f, 1f, 1f);
        private Color m_end_color = new Color(1f, 1f, 1f, 1f);
        private float m_start_width = 1f;
        private float m_end_width = 1f;

        public void SetVertexCount(int count)
        {
            Array.Resize(ref m_positions, count);
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_positions[index] = position;
        }

        public void SetColors(Color start, Color end)
        {
            m_start_color = start;
            m_end_color = end;
        }

        public void SetWidth(float start, float end)
        {
            m_start_width = start;
            m_end_width = end;
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public float characterSize = 1f;
    }
}
