// Stand-in for Unity's renderers, MeshFilter and Mesh: materials, sorting and bounds are kept; nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [NonSerialized] private bool instanced;

        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int sortingLayerID;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// This is true whenever the renderer is enabled and its object is active, whereas Unity's
        /// isVisible is true only while some camera renders it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        /// <summary>World-space box of the sprite or mesh; a zero-size box at the position when there is none.</summary>
        public Bounds bounds
        {
            get
            {
                return TryGetLocalBounds(out Bounds local)
                    ? Shapes.WorldBounds(transform, local.center, local.size)
                    : new Bounds(transform.position, Vector3.zero);
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value ?? new Material[0]; }
        }

        /// <summary>This renderer's own copy of its first material (made on first use, blank if none was set).</summary>
        public Material material
        {
            get { return materials.FirstOrDefault(); }
            set { sharedMaterial = value; instanced = true; }
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    if (m_Materials.Length == 0)
                    {
                        m_Materials = new[] { new Material((Shader)null) };
                    }
                    m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }

        internal virtual bool TryGetLocalBounds(out Bounds local)
        {
            local = default(Bounds);
            return false;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default(Bounds);
            return filter != null && filter.sharedMesh != null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            local = sharedMesh != null ? sharedMesh.bounds : default(Bounds);
            return sharedMesh != null;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Vector2 m_Size;

        public Color color = Color.white;
        public bool flipX;
        public bool flipY;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                m_Size = value != null ? (Vector2)value.bounds.size : Vector2.zero;
            }
        }

        public Vector2 size
        {
            get { return m_Size.x == 0f && m_Size.y == 0f && m_Sprite != null ? (Vector2)m_Sprite.bounds.size : m_Size; }
            set { m_Size = value; }
        }

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            local = m_Sprite != null ? m_Sprite.bounds : default(Bounds);
            return m_Sprite != null;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            // This returns the shared mesh itself, whereas Unity's MeshFilter.mesh makes and keeps
            // an instance copy on first read, so edits made through it here reach every user of
            // the mesh.
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];

        public Bounds bounds { get; set; }

        public int[] triangles { get; set; } = new int[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value ?? new Vector3[0];
                RecalculateBounds();
            }
        }

        public int vertexCount => m_Vertices.Length;

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default(Bounds);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
