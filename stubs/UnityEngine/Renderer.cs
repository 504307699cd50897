// Stand-in for Unity's engine: Renderer, MeshRenderer, SkinnedMeshRenderer and MeshFilter; they hold their mesh and
// materials, and BakeMesh really skins the mesh. Nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        private bool m_Instanced;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // As in Unity, the first read gives this renderer its own copies of the materials.
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                m_Instanced = false;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                m_Instanced = false;
            }
        }

        private void Instance()
        {
            if (m_Instanced)
                return;
            m_Instanced = true;
            for (var i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null)
                    m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        private bool m_Instanced;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set
            {
                m_Mesh = value;
                m_Instanced = false;
            }
        }

        // As in Unity, the first read gives this filter its own copy of the mesh.
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced && m_Mesh != null)
                {
                    m_Mesh = Instantiate(m_Mesh);
                    m_Mesh.name = m_Mesh.name.Replace("(Clone)", " Instance");
                }
                m_Instanced = true;
                return m_Mesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private Transform[] m_Bones = new Transform[0];
        [SerializeField] private Transform m_RootBone;
        [SerializeField] private float[] m_BlendShapeWeights = new float[0];
        [SerializeField] private bool m_UpdateWhenOffscreen;
        [SerializeField] private bool m_HasLocalBounds;
        [SerializeField] private Vector3 m_BoundsCenter;
        [SerializeField] private Vector3 m_BoundsExtent;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Transform[] bones
        {
            get { return (Transform[])m_Bones.Clone(); }
            set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        public Transform rootBone
        {
            get { return m_RootBone; }
            set { m_RootBone = value; }
        }

        /// <summary>
        /// This value is only stored. Nothing in this stub reads it, since no bounds are recomputed
        /// and nothing is drawn, whereas Unity uses it to keep updating the bounds while the
        /// renderer is offscreen.
        /// </summary>
        public bool updateWhenOffscreen
        {
            get { return m_UpdateWhenOffscreen; }
            set { m_UpdateWhenOffscreen = value; }
        }

        // Until set, the mesh's own bounds.
        public Bounds localBounds
        {
            get
            {
                if (m_HasLocalBounds || m_Mesh == null)
                    return new Bounds(m_BoundsCenter, m_BoundsExtent * 2f);
                return m_Mesh.bounds;
            }
            set
            {
                m_HasLocalBounds = true;
                m_BoundsCenter = value.center;
                m_BoundsExtent = value.extents;
            }
        }

        public float GetBlendShapeWeight(int index)
        {
            return index >= 0 && index < m_BlendShapeWeights.Length ? m_BlendShapeWeights[index] : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            var count = m_Mesh != null ? m_Mesh.blendShapeCount : 0;
            if (index < 0 || index >= count)
            {
                Debug.LogError("Array index (" + index + ") is out of bounds (size=" + count + ")");
                return;
            }
            if (m_BlendShapeWeights.Length < count)
                Array.Resize(ref m_BlendShapeWeights, count);
            m_BlendShapeWeights[index] = value;
        }

        // The mesh as posed now: blend shapes applied, then skinned by the bones, in this renderer's
        // space without its scale.
        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null)
                throw new ArgumentNullException(nameof(mesh));
            if (m_Mesh == null)
            {
                mesh.Clear();
                return;
            }
            m_Mesh.Morphed(m_BlendShapeWeights, out var positions, out var normals);
            var weights = m_Mesh.boneWeights;
            var bindposes = m_Mesh.bindposes;
            if (weights.Length == positions.Length && m_Bones.Length > 0)
            {
                var toLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                var skin = new Matrix4x4[m_Bones.Length];
                for (var b = 0; b < m_Bones.Length; b++)
                {
                    var bind = b < bindposes.Length ? bindposes[b] : Matrix4x4.identity;
                    skin[b] = m_Bones[b] != null ? toLocal * m_Bones[b].localToWorldMatrix * bind : Matrix4x4.identity;
                }
                for (var v = 0; v < positions.Length; v++)
                {
                    var w = weights[v];
                    var m = Blend(skin, w);
                    positions[v] = m.MultiplyPoint3x4(positions[v]);
                    if (normals != null)
                        normals[v] = m.MultiplyVector(normals[v]).normalized;
                }
            }
            // Only the vertices, the normals, the first UV set and the triangles reach the baked
            // mesh. Unity's bake also carries the source mesh's other vertex data, such as
            // tangents and colors.
            var submeshes = m_Mesh.subMeshCount;
            mesh.Clear();
            mesh.vertices = positions;
            if (normals != null)
                mesh.normals = normals;
            mesh.uv = m_Mesh.uv;
            mesh.subMeshCount = submeshes;
            for (var s = 0; s < submeshes; s++)
                mesh.SetTriangles(m_Mesh.GetTriangles(s), s);
        }

        private static Matrix4x4 Blend(Matrix4x4[] skin, BoneWeight w)
        {
            var m = new Matrix4x4();
            Add(ref m, skin, w.boneIndex0, w.weight0);
            Add(ref m, skin, w.boneIndex1, w.weight1);
            Add(ref m, skin, w.boneIndex2, w.weight2);
            Add(ref m, skin, w.boneIndex3, w.weight3);
            return m;
        }

        private static void Add(ref Matrix4x4 m, Matrix4x4[] skin, int bone, float weight)
        {
            if (weight == 0f || bone < 0 || bone >= skin.Length)
                return;
            for (var i = 0; i < 16; i++)
                m[i] += skin[bone][i] * weight;
        }
    }
}
