using System.Collections.Generic;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Splits a mesh into one mesh per sub-mesh, and merges the sub-meshes of a renderer that
    /// draw with the same material.
    /// </summary>
    public static class MeshSplitUtil
    {
        /// <summary>
        /// True when two of the renderer's sub-meshes are drawn with the same material.
        /// </summary>
        public static bool HasSubMeshSameMaterial(SkinnedMeshRenderer smr)
        {
            var materials = smr.sharedMaterials;
            int count = Mathf.Min(materials.Length, smr.sharedMesh.subMeshCount);
            var seen = new HashSet<Material>();
            for (int i = 0; i < count; i++)
            {
                if (materials[i] != null && !seen.Add(materials[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the renderer a copy of its mesh with one sub-mesh per distinct material: the
        /// triangles of the sub-meshes that share a material are joined, in their first order.
        /// </summary>
        public static void OptimizeSkinnedMeshRenderer(SkinnedMeshRenderer smr)
        {
            var source = smr.sharedMesh;
            var materials = smr.sharedMaterials;
            var finalMaterials = new List<Material>();
            var finalTriangles = new List<List<int>>();
            for (int i = 0; i < source.subMeshCount; i++)
            {
                var material = i < materials.Length ? materials[i] : null;
                int index = material != null ? finalMaterials.IndexOf(material) : -1;
                if (index < 0)
                {
                    finalMaterials.Add(material);
                    finalTriangles.Add(new List<int>());
                    index = finalMaterials.Count - 1;
                }
                finalTriangles[index].AddRange(source.GetTriangles(i));
            }

            var mesh = CopyVertices(source, null);
            mesh.name = source.name;
            mesh.subMeshCount = finalTriangles.Count;
            for (int i = 0; i < finalTriangles.Count; i++)
            {
                mesh.SetTriangles(finalTriangles[i], i);
            }

            smr.sharedMesh = mesh;
            smr.sharedMaterials = finalMaterials.ToArray();
        }

        /// <summary>
        /// One mesh per sub-mesh, holding only the vertices that sub-mesh uses, with the same
        /// bind poses and blend shapes. Mesh i is named after the source and i.
        /// </summary>
        public static Mesh[] SplitMeshBySubmeshes(Mesh source)
        {
            var result = new Mesh[source.subMeshCount];
            for (int s = 0; s < source.subMeshCount; s++)
            {
                var triangles = source.GetTriangles(s);
                var map = new Dictionary<int, int>();
                var used = new List<int>();
                foreach (var v in triangles)
                {
                    if (!map.ContainsKey(v))
                    {
                        map[v] = used.Count;
                        used.Add(v);
                    }
                }

                var mesh = CopyVertices(source, used);
                mesh.name = source.name + "_" + s;
                var newTriangles = new int[triangles.Length];
                for (int i = 0; i < triangles.Length; i++)
                {
                    newTriangles[i] = map[triangles[i]];
                }
                mesh.SetTriangles(newTriangles, 0);
                result[s] = mesh;
            }
            return result;
        }

        // A new mesh of the given vertices of source (all when null), without triangles.
        private static Mesh CopyVertices(Mesh source, List<int> used)
        {
            var vertices = source.vertices;
            var normals = source.normals;
            var uv = source.uv;
            var weights = source.boneWeights;
            if (used == null)
            {
                used = new List<int>(vertices.Length);
                for (int i = 0; i < vertices.Length; i++)
                {
                    used.Add(i);
                }
            }

            var mesh = new Mesh();
            mesh.vertices = Pick(vertices, used);
            if (normals.Length == vertices.Length)
            {
                mesh.normals = Pick(normals, used);
            }
            if (uv.Length == vertices.Length)
            {
                mesh.uv = Pick(uv, used);
            }
            if (weights.Length == vertices.Length)
            {
                mesh.boneWeights = Pick(weights, used);
            }
            mesh.bindposes = source.bindposes;

            var deltaVertices = new Vector3[vertices.Length];
            var deltaNormals = new Vector3[vertices.Length];
            var deltaTangents = new Vector3[vertices.Length];
            for (int shape = 0; shape < source.blendShapeCount; shape++)
            {
                for (int frame = 0; frame < source.GetBlendShapeFrameCount(shape); frame++)
                {
                    source.GetBlendShapeFrameVertices(shape, frame, deltaVertices, deltaNormals, deltaTangents);
                    mesh.AddBlendShapeFrame(source.GetBlendShapeName(shape), source.GetBlendShapeFrameWeight(shape, frame),
                        Pick(deltaVertices, used), Pick(deltaNormals, used), Pick(deltaTangents, used));
                }
            }
            return mesh;
        }

        private static T[] Pick<T>(T[] values, List<int> used)
        {
            var result = new T[used.Count];
            for (int i = 0; i < used.Count; i++)
            {
                result[i] = values[used[i]];
            }
            return result;
        }
    }
}
