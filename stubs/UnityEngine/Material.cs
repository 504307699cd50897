// Stand-in for Unity's engine: Material and Shader, holding their properties and keywords; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Shaders are kept by name, and materials keep properties in a dictionary and keywords in a
    /// set; the copy constructor copies both collections, so a copy changes apart from its source.
    /// </summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        private Shader()
        {
        }

        // Every name finds a shader of that name.
        public static Shader Find(string name)
        {
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name, out var shader) || shader == null)
                    s_shaders[name] = shader = new Shader { name = name };
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out var id))
                    s_ids[name] = id = s_ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();
        private int m_RenderQueue = -1;

        private Material() : this(Shader.Find("Standard"))
        {
        }

        public Material(Shader shader)
        {
            if (shader == null)
                throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Props = new Dictionary<string, object>(source.m_Props);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
        }

        public Shader shader { get; set; }

        // -1 means the shader's own queue, Geometry (2000).
        public int renderQueue
        {
            get { return m_RenderQueue < 0 ? 2000 : m_RenderQueue; }
            set { m_RenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        /// <summary>
        /// Only properties set on this material count, plus _Color and _MainTex, while Unity asks
        /// the shader.
        /// </summary>
        public bool HasProperty(string name)
        {
            return m_Props.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        }

        public void SetFloat(string name, float value)
        {
            m_Props[name] = value;
        }

        public float GetFloat(string name)
        {
            return m_Props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        }

        public void SetColor(string name, Color value)
        {
            m_Props[name] = value;
        }

        public Color GetColor(string name)
        {
            return m_Props.TryGetValue(name, out var v) && v is Color c ? c : (name == "_Color" ? Color.white : Color.clear);
        }

        public void SetTexture(string name, Texture value)
        {
            m_Props[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return m_Props.TryGetValue(name, out var v) ? v as Texture : null;
        }

        public void SetBuffer(string name, ComputeBuffer value)
        {
            m_Props[name] = value;
        }

        // Nothing is drawn, so every pass is ready.
        public bool SetPass(int pass)
        {
            return true;
        }

        public void EnableKeyword(string keyword)
        {
            m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_Keywords.Contains(keyword);
        }
    }
}
