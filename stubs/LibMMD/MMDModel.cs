// Stand-in for LibMMD: MMDModel (LibMMD.Unity3D), the component that builds a PMX model's GameObjects: the bone tree,
// the skinned mesh with one sub-mesh (or, split, one renderer) per material, vertex morphs as blend shapes, the
// materials with their textures, and an Animator whose humanoid bones come from the MMD bone names.
using System.Collections.Generic;
using System.IO;
using LibMMD.Model;
using UnityEngine;

namespace LibMMD.Unity3D
{
    public class MMDModel : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
        public RawMMDModel RawMMDModel { get; private set; }
        public Transform ModelRootTransform { get; private set; }
        // Stand-in bones that replace original ones; this builder makes none.
        public Dictionary<Transform, Transform> Alt_OriginalBoneDictionary { get; } = new Dictionary<Transform, Transform>();
        public Dictionary<Transform, int> OriginalBone_IndexDictionary { get; } = new Dictionary<Transform, int>();

        // Textures are looked up relative to textureDir (the PMX file's folder); none are loaded without it.
        public void LoadModel(RawMMDModel model, string textureDir, bool meshSplit)
        {
            RawMMDModel = model;
            ModelRootTransform = transform;
            BuildBones(model);
            var materials = BuildMaterials(model, textureDir);
            if (meshSplit)
            {
                for (var p = 0; p < model.Parts.Length; p++)
                {
                    var part = model.Parts[p];
                    var tris = new int[part.TriangleIndexNum];
                    System.Array.Copy(model.Triangles, part.BaseShift, tris, 0, tris.Length);
                    AddRenderer(model, part.Name, new[] { tris }, new[] { materials[p] });
                }
            }
            else
            {
                var subs = new int[model.Parts.Length][];
                for (var p = 0; p < subs.Length; p++)
                {
                    subs[p] = new int[model.Parts[p].TriangleIndexNum];
                    System.Array.Copy(model.Triangles, model.Parts[p].BaseShift, subs[p], 0, subs[p].Length);
                }
                AddRenderer(model, string.IsNullOrEmpty(model.Name) ? "Mesh" : model.Name, subs, materials);
            }
            BuildHumanoid();
        }

        private void BuildBones(RawMMDModel model)
        {
            var n = model.Bones.Length;
            bones = new Transform[n];
            OriginalBone_IndexDictionary.Clear();
            for (var i = 0; i < n; i++)
            {
                bones[i] = new GameObject(model.Bones[i].Name).transform;
                OriginalBone_IndexDictionary[bones[i]] = i;
            }
            for (var i = 0; i < n; i++)
            {
                var p = ValidParent(model, i);
                bones[i].SetParent(p >= 0 ? bones[p] : transform, false);
                bones[i].localPosition = model.Bones[i].Position - (p >= 0 ? model.Bones[p].Position : Vector3.zero);
                bones[i].localRotation = Quaternion.identity;
                bones[i].localScale = Vector3.one;
            }
        }

        // -1 for a root, an out-of-range parent, or a parent chain that loops back.
        private static int ValidParent(RawMMDModel model, int i)
        {
            var p = model.Bones[i].ParentIndex;
            var n = model.Bones.Length;
            if (p < 0 || p >= n || p == i)
                return -1;
            for (int q = p, steps = 0; q >= 0 && q < n; q = model.Bones[q].ParentIndex, steps++)
            {
                if (q == i || steps > n)
                    return -1;
            }
            return p;
        }

        private static Material[] BuildMaterials(RawMMDModel model, string textureDir)
        {
            var textures = new Texture2D[model.Textures.Length];
            for (var t = 0; t < textures.Length; t++)
            {
                if (string.IsNullOrEmpty(textureDir))
                    continue;
                var file = Path.Combine(textureDir, model.Textures[t]);
                if (!File.Exists(file))
                    continue;
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                if (tex.LoadImage(File.ReadAllBytes(file)))
                    textures[t] = tex;
            }
            var materials = new Material[model.Parts.Length];
            for (var p = 0; p < materials.Length; p++)
            {
                var part = model.Parts[p];
                var m = new Material(Shader.Find("Standard")) { name = part.Name, color = part.DiffuseColor };
                if (part.TextureIndex >= 0 && part.TextureIndex < textures.Length && textures[part.TextureIndex] != null)
                    m.mainTexture = textures[part.TextureIndex];
                materials[p] = m;
            }
            return materials;
        }

        // One renderer over the vertices that the given sub-meshes use, re-indexed.
        private void AddRenderer(RawMMDModel model, string name, int[][] subMeshes, Material[] materials)
        {
            var map = new Dictionary<int, int>();
            var used = new List<int>();
            foreach (var sub in subMeshes)
            {
                foreach (var v in sub)
                {
                    if (v < 0 || v >= model.Vertices.Length)
                        throw new InvalidDataException("PMX face index out of range: " + v);
                    if (!map.ContainsKey(v))
                    {
                        map[v] = used.Count;
                        used.Add(v);
                    }
                }
            }
            // An unsplit model keeps every vertex, in file order.
            if (subMeshes.Length != 1)
            {
                map.Clear();
                used.Clear();
                for (var v = 0; v < model.Vertices.Length; v++)
                {
                    map[v] = v;
                    used.Add(v);
                }
            }

            var positions = new Vector3[used.Count];
            var normals = new Vector3[used.Count];
            var uv = new Vector2[used.Count];
            var weights = new BoneWeight[used.Count];
            for (var i = 0; i < used.Count; i++)
            {
                var v = model.Vertices[used[i]];
                positions[i] = v.Position;
                normals[i] = v.Normal;
                uv[i] = v.UvCoordinate;
                weights[i] = Weight(v, bones.Length);
            }

            var mesh = new Mesh { name = name };
            mesh.vertices = positions;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.boneWeights = weights;
            mesh.subMeshCount = subMeshes.Length;
            for (var s = 0; s < subMeshes.Length; s++)
            {
                var tris = new int[subMeshes[s].Length];
                for (var i = 0; i < tris.Length; i++)
                    tris[i] = map[subMeshes[s][i]];
                mesh.SetTriangles(tris, s);
            }
            var bindposes = new Matrix4x4[bones.Length];
            for (var b = 0; b < bones.Length; b++)
                bindposes[b] = bones[b].worldToLocalMatrix * transform.localToWorldMatrix;
            mesh.bindposes = bindposes;
            AddBlendShapes(model, mesh, map);

            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var smr = go.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = mesh;
            smr.bones = bones;
            smr.rootBone = bones.Length > 0 ? bones[0] : transform;
            smr.sharedMaterials = materials;
        }

        private static BoneWeight Weight(Vertex v, int boneCount)
        {
            int Bone(int i) => v.BoneIndices[i] >= 0 && v.BoneIndices[i] < boneCount ? v.BoneIndices[i] : 0;
            float W(int i) => v.BoneIndices[i] >= 0 && v.BoneIndices[i] < boneCount ? v.BoneWeights[i] : 0f;
            return new BoneWeight
            {
                boneIndex0 = Bone(0), weight0 = W(0),
                boneIndex1 = Bone(1), weight1 = W(1),
                boneIndex2 = Bone(2), weight2 = W(2),
                boneIndex3 = Bone(3), weight3 = W(3)
            };
        }

        // Vertex morphs, and group morphs over vertex morphs, that move any of the mesh's vertices.
        private static void AddBlendShapes(RawMMDModel model, Mesh mesh, Dictionary<int, int> map)
        {
            var count = mesh.vertexCount;
            var added = new HashSet<string>();
            foreach (var morph in model.Morphs)
            {
                var deltas = new Vector3[count];
                var moves = false;
                if (morph.Type == Morph.MorphType.Vertex)
                {
                    moves = Accumulate(morph, 1f, deltas, map);
                }
                else if (morph.Type == Morph.MorphType.Group)
                {
                    foreach (var d in morph.MorphDatas)
                    {
                        if (d.Index >= 0 && d.Index < model.Morphs.Length && model.Morphs[d.Index].Type == Morph.MorphType.Vertex)
                            moves |= Accumulate(model.Morphs[d.Index], d.Weight, deltas, map);
                    }
                }
                if (!moves || !added.Add(morph.Name))
                    continue;
                mesh.AddBlendShapeFrame(morph.Name, 100f, deltas, null, null);
            }
        }

        private static bool Accumulate(Morph morph, float weight, Vector3[] deltas, Dictionary<int, int> map)
        {
            var moves = false;
            foreach (var d in morph.MorphDatas)
            {
                if (!map.TryGetValue(d.Index, out var v))
                    continue;
                deltas[v] += d.Offset * weight;
                moves = true;
            }
            return moves;
        }

        private void BuildHumanoid()
        {
            var animator = GetComponent<Animator>();
            if (animator == null)
                animator = gameObject.AddComponent<Animator>();
            var byName = new Dictionary<string, Transform>();
            foreach (var b in bones)
            {
                if (!byName.ContainsKey(b.name))
                    byName[b.name] = b;
            }
            foreach (var (bone, name) in MMDHumanoid.Names)
            {
                if (byName.TryGetValue(name, out var t))
                    animator.SetBoneTransform(bone, t);
            }
            if (animator.GetBoneTransform(HumanBodyBones.Hips) == null && byName.TryGetValue("下半身", out var hips))
                animator.SetBoneTransform(HumanBodyBones.Hips, hips);
        }
    }
}
