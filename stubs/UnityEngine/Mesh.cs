// Stand-in for Unity's engine: Mesh and BoneWeight, holding real vertex, index, skin and blend-shape arrays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct BoneWeight
    {
        [SerializeField] private float m_Weight0;
        [SerializeField] private float m_Weight1;
        [SerializeField] private float m_Weight2;
        [SerializeField] private float m_Weight3;
        [SerializeField] private int m_BoneIndex0;
        [SerializeField] private int m_BoneIndex1;
        [SerializeField] private int m_BoneIndex2;
        [SerializeField] private int m_BoneIndex3;

        public float weight0 { get => m_Weight0; set => m_Weight0 = value; }
        public float weight1 { get => m_Weight1; set => m_Weight1 = value; }
        public float weight2 { get => m_Weight2; set => m_Weight2 = value; }
        public float weight3 { get => m_Weight3; set => m_Weight3 = value; }
        public int boneIndex0 { get => m_BoneIndex0; set => m_BoneIndex0 = value; }
        public int boneIndex1 { get => m_BoneIndex1; set => m_BoneIndex1 = value; }
        public int boneIndex2 { get => m_BoneIndex2; set => m_BoneIndex2 = value; }
        public int boneIndex3 { get => m_BoneIndex3; set => m_BoneIndex3 = value; }
    }

    public sealed class Mesh : Object
    {
        [Serializable]
        private class BlendShapeFrame
        {
            public float weight;
            public Vector3[] deltaVertices;
            public Vector3[] deltaNormals;
            public Vector3[] deltaTangents;
        }

        [Serializable]
        private class BlendShape
        {
            public string name;
            public List<BlendShapeFrame> frames = new List<BlendShapeFrame>();
        }

        [Serializable]
        private class SubMesh
        {
            public int[] indices;
        }

        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        [SerializeField] private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        [SerializeField] private List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh { indices = new int[0] } };
        [SerializeField] private List<BlendShape> m_Shapes = new List<BlendShape>();
        [SerializeField] private Bounds m_Bounds;

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = Copy(value);
                RecalculateBounds();
            }
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = Copy(value); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = Copy(value); }
        }

        public BoneWeight[] boneWeights
        {
            get { return (BoneWeight[])m_BoneWeights.Clone(); }
            set { m_BoneWeights = Copy(value); }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])m_Bindposes.Clone(); }
            set { m_Bindposes = Copy(value); }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("subMeshCount can't be negative");
                while (m_SubMeshes.Count > value)
                    m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value)
                    m_SubMeshes.Add(new SubMesh { indices = new int[0] });
            }
        }

        // All submeshes' triangles, one after another; setting it leaves one submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in m_SubMeshes)
                    all.AddRange(s.indices);
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetTriangles(value, 0);
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])Sub(submesh).indices.Clone();
        }

        public int[] GetIndices(int submesh)
        {
            return GetTriangles(submesh);
        }

        /// <summary>
        /// Bounds are left as they were, so the triangles setter does not refresh them either; in
        /// Unity, SetTriangles and the triangles setter recalculate the bounds by default.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (triangles.Length % 3 != 0)
                throw new ArgumentException("Triangle index count must be a multiple of 3");
            foreach (var i in triangles)
            {
                if (i < 0 || i >= m_Vertices.Length)
                    throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices");
            }
            Sub(submesh).indices = (int[])triangles.Clone();
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles.ToArray(), submesh);
        }

        public int blendShapeCount
        {
            get { return m_Shapes.Count; }
        }

        public string GetBlendShapeName(int shapeIndex)
        {
            return Shape(shapeIndex).name;
        }

        public int GetBlendShapeIndex(string blendShapeName)
        {
            return m_Shapes.FindIndex(s => s.name == blendShapeName);
        }

        public int GetBlendShapeFrameCount(int shapeIndex)
        {
            return Shape(shapeIndex).frames.Count;
        }

        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex)
        {
            return Shape(shapeIndex).frames[frameIndex].weight;
        }

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (deltaVertices == null || deltaVertices.Length != m_Vertices.Length)
                throw new ArgumentException("Mesh.AddBlendShapeFrame: wrong length of deltaVertices array");
            var shape = m_Shapes.Find(s => s.name == shapeName);
            if (shape == null)
            {
                shape = new BlendShape { name = shapeName };
                m_Shapes.Add(shape);
            }
            else if (shape.frames.Count > 0 && frameWeight <= shape.frames[shape.frames.Count - 1].weight)
            {
                throw new ArgumentException("Mesh.AddBlendShapeFrame: frame weight must be greater than the previous frame's");
            }
            shape.frames.Add(new BlendShapeFrame
            {
                weight = frameWeight,
                deltaVertices = (Vector3[])deltaVertices.Clone(),
                deltaNormals = deltaNormals != null ? (Vector3[])deltaNormals.Clone() : new Vector3[m_Vertices.Length],
                deltaTangents = deltaTangents != null ? (Vector3[])deltaTangents.Clone() : new Vector3[m_Vertices.Length]
            });
        }

        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var frame = Shape(shapeIndex).frames[frameIndex];
            if (deltaVertices != null)
                Array.Copy(frame.deltaVertices, deltaVertices, Math.Min(deltaVertices.Length, frame.deltaVertices.Length));
            if (deltaNormals != null)
                Array.Copy(frame.deltaNormals, deltaNormals, Math.Min(deltaNormals.Length, frame.deltaNormals.Length));
            if (deltaTangents != null)
                Array.Copy(frame.deltaTangents, deltaTangents, Math.Min(deltaTangents.Length, frame.deltaTangents.Length));
        }

        // Area-weighted average of the face normals around each vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var s in m_SubMeshes)
            {
                for (var i = 0; i + 2 < s.indices.Length; i += 3)
                {
                    int a = s.indices[i], b = s.indices[i + 1], c = s.indices[i + 2];
                    var face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += face;
                    n[b] += face;
                    n[c] += face;
                }
            }
            for (var i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_BoneWeights = new BoneWeight[0];
            m_SubMeshes = new List<SubMesh> { new SubMesh { indices = new int[0] } };
            m_Shapes.Clear();
            m_Bounds = new Bounds();
        }

        private SubMesh Sub(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return m_SubMeshes[submesh];
        }

        private BlendShape Shape(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= m_Shapes.Count)
                throw new ArgumentException("Index (" + shapeIndex + ") must be from 0 to " + (m_Shapes.Count - 1) + ".");
            return m_Shapes[shapeIndex];
        }

        private static T[] Copy<T>(T[] value)
        {
            return value == null ? new T[0] : (T[])value.Clone();
        }

        // Positions and normals with the blend shapes applied at the given weights (0..100 per shape),
        // as SkinnedMeshRenderer reads them.
        internal void Morphed(float[] weights, out Vector3[] positions, out Vector3[] normals)
        {
            positions = (Vector3[])m_Vertices.Clone();
            normals = m_Normals.Length == m_Vertices.Length ? (Vector3[])m_Normals.Clone() : null;
            for (var s = 0; s < m_Shapes.Count && s < weights.Length; s++)
            {
                var frames = m_Shapes[s].frames;
                if (weights[s] == 0f || frames.Count == 0)
                    continue;
                // Between two frames the deltas are interpolated; below the first they scale from zero.
                var hi = frames.FindIndex(f => f.weight >= weights[s]);
                if (hi < 0)
                    hi = frames.Count - 1;
                var lo = hi - 1;
                var loWeight = lo >= 0 ? frames[lo].weight : 0f;
                var t = frames[hi].weight == loWeight ? 1f : (weights[s] - loWeight) / (frames[hi].weight - loWeight);
                for (var v = 0; v < positions.Length; v++)
                {
                    var dv = frames[hi].deltaVertices[v] * t;
                    var dn = frames[hi].deltaNormals[v] * t;
                    if (lo >= 0)
                    {
                        dv += frames[lo].deltaVertices[v] * (1f - t);
                        dn += frames[lo].deltaNormals[v] * (1f - t);
                    }
                    positions[v] += dv;
                    if (normals != null)
                        normals[v] += dn;
                }
            }
        }
    }
}
