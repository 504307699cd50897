// Stand-in for UniGLTF: ImporterContext and RuntimeGltfInstance. Loading builds the glTF scene as GameObjects: nodes
// with their transforms, meshes from the BIN chunk (sub-mesh per primitive, skins, morph targets as blend shapes),
// materials and their PNG/JPG textures. glTF's right-handed space is mirrored on X into Unity's, as UniVRM does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UniGLTF
{
    public class RuntimeGltfInstance : MonoBehaviour
    {
        public GameObject Root { get; internal set; }
        public List<Transform> Nodes { get; } = new List<Transform>();
        public List<Renderer> Renderers { get; } = new List<Renderer>();

        // The renderers are hidden until this is called, as in UniVRM.
        public void ShowMeshes()
        {
            foreach (var r in Renderers)
            {
                if (r != null)
                    r.enabled = true;
            }
        }
    }

    public class ImporterContext : IDisposable
    {
        public GltfData Data { get; }

        protected RuntimeGltfInstance instance;
        private readonly Dictionary<int, Texture2D> textures = new Dictionary<int, Texture2D>();
        private readonly List<Material> materials = new List<Material>();
        private readonly Dictionary<int, (Mesh mesh, bool morphs)> meshes = new Dictionary<int, (Mesh, bool)>();

        public ImporterContext(GltfData data)
        {
            Data = data;
        }

        /// <summary>
        /// UniGLTF's LoadAsync takes an optional await caller that decides how the work is spread
        /// over frames. This stub takes none: after one Task.Yield it builds materials, nodes and
        /// meshes in a single pass.
        /// </summary>
        public async Task<RuntimeGltfInstance> LoadAsync()
        {
            await Task.Yield();
            var rootName = string.IsNullOrEmpty(Data.TargetPath) ? "gltf" : Path.GetFileNameWithoutExtension(Data.TargetPath);
            var root = new GameObject(rootName);
            instance = root.AddComponent<RuntimeGltfInstance>();
            instance.Root = root;
            LoadMaterials();
            LoadNodes(root.transform);
            OnLoadHierarchy();
            return instance;
        }

        // Run after the hierarchy exists; the VRM importer adds its components here.
        protected virtual void OnLoadHierarchy()
        {
        }

        /// <summary>
        /// Empty in this stub. In UniGLTF, disposing the importer releases the textures, materials
        /// and meshes it made that were not handed over to the loaded instance.
        /// </summary>
        public void Dispose()
        {
        }

        public Texture2D GetTexture(int textureIndex)
        {
            if (textureIndex < 0)
                return null;
            if (textures.TryGetValue(textureIndex, out var cached))
                return cached;
            Texture2D tex = null;
            var texArray = Data.Array("textures");
            if (textureIndex < texArray.Count && texArray[textureIndex]["source"] != null)
            {
                var imageIndex = (int)texArray[textureIndex]["source"];
                var image = (JObject)Data.Array("images")[imageIndex];
                if (image["bufferView"] != null)
                {
                    tex = new Texture2D(2, 2) { name = (string)image["name"] ?? "texture_" + imageIndex };
                    if (!tex.LoadImage(Data.GetBufferViewBytes((int)image["bufferView"])))
                        Debug.LogWarning("glTF image " + imageIndex + " could not be decoded");
                }
            }
            textures[textureIndex] = tex;
            return tex;
        }

        private void LoadMaterials()
        {
            var shaders = Data.Json.SelectToken("extensions.VRM.materialProperties") as JArray;
            var array = Data.Array("materials");
            for (var i = 0; i < array.Count; i++)
            {
                var m = (JObject)array[i];
                var shaderName = shaders != null && i < shaders.Count ? (string)shaders[i]["shader"] : null;
                var material = new Material(Shader.Find(string.IsNullOrEmpty(shaderName) || shaderName == "VRM_USE_GLTFSHADER" ? "UniGLTF/UniUnlit" : shaderName))
                {
                    name = (string)m["name"] ?? "material_" + i
                };
                if (m.SelectToken("pbrMetallicRoughness.baseColorFactor") is JArray c && c.Count == 4)
                    material.color = new Color((float)c[0], (float)c[1], (float)c[2], (float)c[3]);
                var texIndex = m.SelectToken("pbrMetallicRoughness.baseColorTexture.index");
                if (texIndex != null)
                    material.mainTexture = GetTexture((int)texIndex);
                materials.Add(material);
            }
        }

        private Material MaterialAt(int index)
        {
            if (index >= 0 && index < materials.Count)
                return materials[index];
            var fallback = new Material(Shader.Find("UniGLTF/UniUnlit")) { name = "default" };
            materials.Add(fallback);
            return fallback;
        }

        private void LoadNodes(Transform root)
        {
            var nodes = Data.Array("nodes");
            var names = new HashSet<string>();
            for (var i = 0; i < nodes.Count; i++)
            {
                var name = (string)nodes[i]["name"];
                if (string.IsNullOrEmpty(name))
                    name = "node_" + i;
                // Unique names keep the Animator's bone paths unambiguous.
                if (!names.Add(name))
                {
                    name = name + "_" + i;
                    names.Add(name);
                }
                instance.Nodes.Add(new GameObject(name).transform);
            }
            var hasParent = new bool[nodes.Count];
            for (var i = 0; i < nodes.Count; i++)
            {
                if (!(nodes[i]["children"] is JArray children))
                    continue;
                foreach (var c in children)
                {
                    var ci = (int)c;
                    if (ci < 0 || ci >= nodes.Count || hasParent[ci] || ci == i)
                        throw new InvalidDataException("glTF node " + ci + " has more than one parent");
                    hasParent[ci] = true;
                    instance.Nodes[ci].SetParent(instance.Nodes[i], false);
                }
            }
            var sceneIndex = (int?)Data.Json["scene"] ?? 0;
            var scenes = Data.Array("scenes");
            var rootNodes = new List<int>();
            if (sceneIndex < scenes.Count && scenes[sceneIndex]["nodes"] is JArray sceneNodes)
            {
                foreach (var n in sceneNodes)
                    rootNodes.Add((int)n);
            }
            for (var i = 0; i < nodes.Count; i++)
            {
                if (!hasParent[i] && !rootNodes.Contains(i))
                    rootNodes.Add(i);
            }
            foreach (var n in rootNodes)
                instance.Nodes[n].SetParent(root, false);

            for (var i = 0; i < nodes.Count; i++)
                SetTransform((JObject)nodes[i], instance.Nodes[i]);
            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i]["mesh"] != null)
                    AddRenderer((JObject)nodes[i], instance.Nodes[i]);
            }
        }

        private static void SetTransform(JObject node, Transform t)
        {
            if (node["matrix"] is JArray m && m.Count == 16)
            {
                var mat = new Matrix4x4();
                for (var k = 0; k < 16; k++)
                    mat[k] = (float)m[k];
                mat = Mirror(mat);
                t.localPosition = mat.GetColumn(3);
                Vector3 c0 = mat.GetColumn(0), c1 = mat.GetColumn(1), c2 = mat.GetColumn(2);
                t.localScale = new Vector3(c0.magnitude, c1.magnitude, c2.magnitude);
                t.localRotation = c2.sqrMagnitude > 0 && c1.sqrMagnitude > 0 ? Quaternion.LookRotation(c2, c1) : Quaternion.identity;
                return;
            }
            if (node["translation"] is JArray tr)
                t.localPosition = new Vector3(-(float)tr[0], (float)tr[1], (float)tr[2]);
            if (node["rotation"] is JArray r)
                t.localRotation = new Quaternion((float)r[0], -(float)r[1], -(float)r[2], (float)r[3]);
            if (node["scale"] is JArray s)
                t.localScale = new Vector3((float)s[0], (float)s[1], (float)s[2]);
        }

        // S M S with S the X mirror: carries a glTF matrix into Unity's space and back.
        internal static Matrix4x4 Mirror(Matrix4x4 m)
        {
            var s = Matrix4x4.Scale(new Vector3(-1f, 1f, 1f));
            return s * m * s;
        }

        private void AddRenderer(JObject node, Transform t)
        {
            var meshIndex = (int)node["mesh"];
            var (mesh, morphs) = LoadMesh(meshIndex);
            var primitives = (JArray)Data.Array("meshes")[meshIndex]["primitives"];
            var mats = new Material[primitives.Count];
            for (var p = 0; p < mats.Length; p++)
                mats[p] = MaterialAt((int?)primitives[p]["material"] ?? -1);

            Renderer renderer;
            if (node["skin"] != null || morphs)
            {
                var smr = t.gameObject.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMesh = mesh;
                if (node["skin"] != null)
                {
                    var skin = (JObject)Data.Array("skins")[(int)node["skin"]];
                    var joints = (JArray)skin["joints"];
                    var bones = new Transform[joints.Count];
                    for (var j = 0; j < bones.Length; j++)
                        bones[j] = instance.Nodes[(int)joints[j]];
                    smr.bones = bones;
                    smr.rootBone = skin["skeleton"] != null ? instance.Nodes[(int)skin["skeleton"]] : bones.Length > 0 ? bones[0] : t;
                    var bindposes = new Matrix4x4[bones.Length];
                    if (skin["inverseBindMatrices"] != null)
                    {
                        var f = Data.ReadFloats((int)skin["inverseBindMatrices"], out _);
                        for (var j = 0; j < bindposes.Length; j++)
                        {
                            var m = new Matrix4x4();
                            for (var k = 0; k < 16; k++)
                                m[k] = f[j * 16 + k];
                            bindposes[j] = Mirror(m);
                        }
                    }
                    else
                    {
                        for (var j = 0; j < bindposes.Length; j++)
                            bindposes[j] = Matrix4x4.identity;
                    }
                    mesh.bindposes = bindposes;
                }
                renderer = smr;
            }
            else
            {
                t.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                renderer = t.gameObject.AddComponent<MeshRenderer>();
            }
            renderer.sharedMaterials = mats;
            renderer.enabled = false;
            instance.Renderers.Add(renderer);
        }

        // One Unity mesh per glTF mesh: primitives that share their vertex accessors share the vertices, others
        // are appended; each primitive is a sub-mesh.
        private (Mesh, bool) LoadMesh(int index)
        {
            if (meshes.TryGetValue(index, out var cached))
                return cached;
            var gltfMesh = (JObject)Data.Array("meshes")[index];
            var primitives = (JArray)gltfMesh["primitives"];
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var weights = new List<BoneWeight>();
            var subMeshes = new List<int[]>();
            var targetDeltas = new List<List<Vector3>>();
            var starts = new Dictionary<int, int>();
            var hasNormals = true;
            foreach (JObject prim in primitives)
            {
                var attrs = (JObject)prim["attributes"];
                var posAccessor = (int)attrs["POSITION"];
                if (!starts.TryGetValue(posAccessor, out var start))
                {
                    start = positions.Count;
                    starts[posAccessor] = start;
                    var p = Data.ReadFloats(posAccessor, out _);
                    var count = p.Length / 3;
                    for (var v = 0; v < count; v++)
                        positions.Add(new Vector3(-p[v * 3], p[v * 3 + 1], p[v * 3 + 2]));
                    if (attrs["NORMAL"] != null)
                    {
                        var n = Data.ReadFloats((int)attrs["NORMAL"], out _);
                        for (var v = 0; v < count; v++)
                            normals.Add(new Vector3(-n[v * 3], n[v * 3 + 1], n[v * 3 + 2]));
                    }
                    else
                    {
                        hasNormals = false;
                    }
                    if (attrs["TEXCOORD_0"] != null)
                    {
                        var uv = Data.ReadFloats((int)attrs["TEXCOORD_0"], out _);
                        for (var v = 0; v < count; v++)
                            uvs.Add(new Vector2(uv[v * 2], 1f - uv[v * 2 + 1]));
                    }
                    else
                    {
                        for (var v = 0; v < count; v++)
                            uvs.Add(Vector2.zero);
                    }
                    if (attrs["JOINTS_0"] != null && attrs["WEIGHTS_0"] != null)
                    {
                        var j = Data.ReadInts((int)attrs["JOINTS_0"]);
                        var w = Data.ReadFloats((int)attrs["WEIGHTS_0"], out _);
                        for (var v = 0; v < count; v++)
                        {
                            var sum = w[v * 4] + w[v * 4 + 1] + w[v * 4 + 2] + w[v * 4 + 3];
                            var k = sum > 0f ? 1f / sum : 0f;
                            weights.Add(new BoneWeight
                            {
                                boneIndex0 = j[v * 4], weight0 = w[v * 4] * k,
                                boneIndex1 = j[v * 4 + 1], weight1 = w[v * 4 + 1] * k,
                                boneIndex2 = j[v * 4 + 2], weight2 = w[v * 4 + 2] * k,
                                boneIndex3 = j[v * 4 + 3], weight3 = w[v * 4 + 3] * k
                            });
                        }
                    }
                    else
                    {
                        for (var v = 0; v < count; v++)
                            weights.Add(new BoneWeight { weight0 = 1f });
                    }
                    if (prim["targets"] is JArray targets)
                    {
                        for (var ti = 0; ti < targets.Count; ti++)
                        {
                            while (targetDeltas.Count <= ti)
                                targetDeltas.Add(new List<Vector3>());
                            var list = targetDeltas[ti];
                            while (list.Count < start)
                                list.Add(Vector3.zero);
                            if (targets[ti]["POSITION"] != null)
                            {
                                var d = Data.ReadFloats((int)targets[ti]["POSITION"], out _);
                                for (var v = 0; v < count; v++)
                                    list.Add(new Vector3(-d[v * 3], d[v * 3 + 1], d[v * 3 + 2]));
                            }
                        }
                    }
                }
                int[] indices;
                if (prim["indices"] != null)
                {
                    indices = Data.ReadInts((int)prim["indices"]);
                }
                else
                {
                    indices = new int[positions.Count - start];
                    for (var v = 0; v < indices.Length; v++)
                        indices[v] = v;
                }
                // The mirror turns the faces over: b and c swap.
                var tris = new int[indices.Length - indices.Length % 3];
                for (var f = 0; f < tris.Length; f += 3)
                {
                    tris[f] = indices[f] + start;
                    tris[f + 1] = indices[f + 2] + start;
                    tris[f + 2] = indices[f + 1] + start;
                }
                subMeshes.Add(tris);
            }

            var mesh = new Mesh { name = (string)gltfMesh["name"] ?? "mesh_" + index };
            mesh.vertices = positions.ToArray();
            if (hasNormals && normals.Count == positions.Count)
                mesh.normals = normals.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.boneWeights = weights.ToArray();
            mesh.subMeshCount = subMeshes.Count;
            for (var s = 0; s < subMeshes.Count; s++)
                mesh.SetTriangles(subMeshes[s], s);
            if (!hasNormals)
                mesh.RecalculateNormals();

            var names = gltfMesh.SelectToken("extras.targetNames") as JArray ?? primitives[0].SelectToken("extras.targetNames") as JArray;
            for (var ti = 0; ti < targetDeltas.Count; ti++)
            {
                var list = targetDeltas[ti];
                while (list.Count < positions.Count)
                    list.Add(Vector3.zero);
                var name = names != null && ti < names.Count ? (string)names[ti] : ti.ToString();
                if (mesh.GetBlendShapeIndex(name) >= 0)
                    name = name + "_" + ti;
                mesh.AddBlendShapeFrame(name, 100f, list.ToArray(), null, null);
            }
            var result = (mesh, targetDeltas.Count > 0);
            meshes[index] = result;
            return result;
        }

        // The Unity mesh loaded for a glTF mesh, or null if no node uses it.
        protected Mesh MeshAt(int gltfMeshIndex)
        {
            return meshes.TryGetValue(gltfMeshIndex, out var m) ? m.mesh : null;
        }
    }
}
