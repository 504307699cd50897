// Stand-in for UniVRM: VRMExporter, which writes a GameObject tree as a VRM 0.x glb: its transforms as nodes, each
// renderer's mesh (sub-meshes as primitives, skin, blend shapes as morph targets), materials with PNG textures, and
// extensions.VRM with the meta, the Animator's humanoid bones, the blend-shape groups and the spring bones.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UniGLTF;
using UnityEngine;
using VRMShaders;

namespace VRM
{
    public static class VRMExporter
    {
        /// <summary>
        /// The settings argument is ignored in this stub, while UniVRM's exporter uses its options
        /// to shape the glTF it writes.
        /// </summary>
        public static ExportingGltfData Export(GltfExportSettings settings, GameObject exportRoot, ITextureSerializer textureSerializer)
        {
            return new Writer(exportRoot, textureSerializer).Write();
        }

        private class Writer
        {
            private readonly GameObject root;
            private readonly ITextureSerializer serializer;
            private readonly ExportingGltfData data = new ExportingGltfData();
            private readonly List<Transform> nodes = new List<Transform>();
            private readonly Dictionary<Transform, int> nodeIndex = new Dictionary<Transform, int>();
            private readonly Dictionary<Material, int> materials = new Dictionary<Material, int>();
            private readonly Dictionary<Texture, int> textures = new Dictionary<Texture, int>();
            private readonly Dictionary<Mesh, int> meshes = new Dictionary<Mesh, int>();
            private readonly List<string> shaderNames = new List<string>();

            public Writer(GameObject root, ITextureSerializer serializer)
            {
                this.root = root;
                this.serializer = serializer ?? new RuntimeTextureSerializer();
            }

            public ExportingGltfData Write()
            {
                data.Json["asset"] = new JObject { ["version"] = "2.0", ["generator"] = "UniGLTF stand-in" };
                data.Json["extensionsUsed"] = new JArray { "VRM" };
                foreach (Transform child in root.transform)
                    Collect(child);
                var jsonNodes = data.Array("nodes");
                foreach (var t in nodes)
                    jsonNodes.Add(NodeJson(t));
                for (var i = 0; i < nodes.Count; i++)
                    AddRenderer(nodes[i], (JObject)jsonNodes[i]);
                var sceneNodes = new JArray();
                foreach (Transform child in root.transform)
                    sceneNodes.Add(nodeIndex[child]);
                data.Json["scene"] = 0;
                data.Json["scenes"] = new JArray { new JObject { ["nodes"] = sceneNodes } };
                data.Json["extensions"] = new JObject { ["VRM"] = Vrm() };
                return data;
            }

            private void Collect(Transform t)
            {
                nodeIndex[t] = nodes.Count;
                nodes.Add(t);
                foreach (Transform child in t)
                    Collect(child);
            }

            private JObject NodeJson(Transform t)
            {
                var p = t.localPosition;
                var r = t.localRotation;
                var s = t.localScale;
                var node = new JObject
                {
                    ["name"] = t.name,
                    ["translation"] = new JArray(-p.x, p.y, p.z),
                    ["rotation"] = new JArray(r.x, -r.y, -r.z, r.w),
                    ["scale"] = new JArray(s.x, s.y, s.z)
                };
                if (t.childCount > 0)
                {
                    var children = new JArray();
                    foreach (Transform child in t)
                        children.Add(nodeIndex[child]);
                    node["children"] = children;
                }
                return node;
            }

            private void AddRenderer(Transform t, JObject node)
            {
                var smr = t.GetComponent<SkinnedMeshRenderer>();
                Mesh mesh;
                Material[] mats;
                if (smr != null && smr.sharedMesh != null)
                {
                    mesh = smr.sharedMesh;
                    mats = smr.sharedMaterials;
                }
                else
                {
                    var filter = t.GetComponent<MeshFilter>();
                    var mr = t.GetComponent<MeshRenderer>();
                    if (filter == null || filter.sharedMesh == null || mr == null)
                        return;
                    mesh = filter.sharedMesh;
                    mats = mr.sharedMaterials;
                }
                node["mesh"] = MeshIndex(mesh, mats);
                if (smr == null || smr.bones.Length == 0)
                    return;
                var joints = new JArray();
                foreach (var bone in smr.bones)
                    joints.Add(bone != null && nodeIndex.TryGetValue(bone, out var bi) ? bi : nodeIndex[t]);
                var bind = mesh.bindposes;
                var f = new float[smr.bones.Length * 16];
                for (var j = 0; j < smr.bones.Length; j++)
                {
                    var m = ImporterContextMirror(j < bind.Length ? bind[j] : Matrix4x4.identity);
                    for (var k = 0; k < 16; k++)
                        f[j * 16 + k] = m[k];
                }
                var skin = new JObject { ["joints"] = joints, ["inverseBindMatrices"] = data.AddAccessor(f, "MAT4") };
                if (smr.rootBone != null && nodeIndex.TryGetValue(smr.rootBone, out var rootIndex))
                    skin["skeleton"] = rootIndex;
                var skins = data.Array("skins");
                skins.Add(skin);
                node["skin"] = skins.Count - 1;
            }

            private static Matrix4x4 ImporterContextMirror(Matrix4x4 m)
            {
                var s = Matrix4x4.Scale(new Vector3(-1f, 1f, 1f));
                return s * m * s;
            }

            private int MeshIndex(Mesh mesh, Material[] mats)
            {
                if (meshes.TryGetValue(mesh, out var cached))
                    return cached;
                var v = mesh.vertices;
                var n = mesh.normals;
                var uv = mesh.uv;
                var w = mesh.boneWeights;
                var pos = new float[v.Length * 3];
                for (var i = 0; i < v.Length; i++)
                {
                    pos[i * 3] = -v[i].x;
                    pos[i * 3 + 1] = v[i].y;
                    pos[i * 3 + 2] = v[i].z;
                }
                var attributes = new JObject { ["POSITION"] = data.AddAccessor(pos, "VEC3", true) };
                if (n.Length == v.Length)
                {
                    var nf = new float[n.Length * 3];
                    for (var i = 0; i < n.Length; i++)
                    {
                        nf[i * 3] = -n[i].x;
                        nf[i * 3 + 1] = n[i].y;
                        nf[i * 3 + 2] = n[i].z;
                    }
                    attributes["NORMAL"] = data.AddAccessor(nf, "VEC3");
                }
                if (uv.Length == v.Length)
                {
                    var uf = new float[uv.Length * 2];
                    for (var i = 0; i < uv.Length; i++)
                    {
                        uf[i * 2] = uv[i].x;
                        uf[i * 2 + 1] = 1f - uv[i].y;
                    }
                    attributes["TEXCOORD_0"] = data.AddAccessor(uf, "VEC2");
                }
                if (w.Length == v.Length)
                {
                    var ji = new int[w.Length * 4];
                    var wf = new float[w.Length * 4];
                    for (var i = 0; i < w.Length; i++)
                    {
                        ji[i * 4] = w[i].boneIndex0;
                        ji[i * 4 + 1] = w[i].boneIndex1;
                        ji[i * 4 + 2] = w[i].boneIndex2;
                        ji[i * 4 + 3] = w[i].boneIndex3;
                        wf[i * 4] = w[i].weight0;
                        wf[i * 4 + 1] = w[i].weight1;
                        wf[i * 4 + 2] = w[i].weight2;
                        wf[i * 4 + 3] = w[i].weight3;
                    }
                    attributes["JOINTS_0"] = data.AddAccessor(ji, "VEC4", false);
                    attributes["WEIGHTS_0"] = data.AddAccessor(wf, "VEC4");
                }
                var targets = new JArray();
                var targetNames = new JArray();
                // This stub writes only position deltas for each blend shape. UniVRM's mesh export
                // can also write normal deltas, depending on its export settings.
                for (var s = 0; s < mesh.blendShapeCount; s++)
                {
                    var frames = mesh.GetBlendShapeFrameCount(s);
                    var deltas = new Vector3[v.Length];
                    if (frames > 0)
                        mesh.GetBlendShapeFrameVertices(s, frames - 1, deltas, null, null);
                    var df = new float[deltas.Length * 3];
                    for (var i = 0; i < deltas.Length; i++)
                    {
                        df[i * 3] = -deltas[i].x;
                        df[i * 3 + 1] = deltas[i].y;
                        df[i * 3 + 2] = deltas[i].z;
                    }
                    targets.Add(new JObject { ["POSITION"] = data.AddAccessor(df, "VEC3", true) });
                    targetNames.Add(mesh.GetBlendShapeName(s));
                }
                var primitives = new JArray();
                for (var s = 0; s < mesh.subMeshCount; s++)
                {
                    var tris = mesh.GetTriangles(s);
                    var flipped = new int[tris.Length];
                    for (var i = 0; i + 2 < tris.Length; i += 3)
                    {
                        flipped[i] = tris[i];
                        flipped[i + 1] = tris[i + 2];
                        flipped[i + 2] = tris[i + 1];
                    }
                    var prim = new JObject
                    {
                        ["attributes"] = attributes.DeepClone(),
                        ["indices"] = data.AddAccessor(flipped, "SCALAR", true),
                        ["mode"] = 4
                    };
                    if (s < mats.Length && mats[s] != null)
                        prim["material"] = MaterialIndex(mats[s]);
                    if (targets.Count > 0)
                    {
                        prim["targets"] = targets.DeepClone();
                        prim["extras"] = new JObject { ["targetNames"] = targetNames.DeepClone() };
                    }
                    primitives.Add(prim);
                }
                var jsonMesh = new JObject { ["name"] = mesh.name, ["primitives"] = primitives };
                if (targets.Count > 0)
                    jsonMesh["extras"] = new JObject { ["targetNames"] = targetNames };
                var list = data.Array("meshes");
                list.Add(jsonMesh);
                meshes[mesh] = list.Count - 1;
                return list.Count - 1;
            }

            private int MaterialIndex(Material m)
            {
                if (materials.TryGetValue(m, out var cached))
                    return cached;
                var c = m.color;
                var pbr = new JObject { ["baseColorFactor"] = new JArray(c.r, c.g, c.b, c.a), ["metallicFactor"] = 0, ["roughnessFactor"] = 1 };
                if (m.mainTexture != null)
                    pbr["baseColorTexture"] = new JObject { ["index"] = TextureIndex(m.mainTexture) };
                var list = data.Array("materials");
                list.Add(new JObject { ["name"] = m.name, ["pbrMetallicRoughness"] = pbr });
                materials[m] = list.Count - 1;
                shaderNames.Add(m.shader != null ? m.shader.name : "VRM_USE_GLTFSHADER");
                return list.Count - 1;
            }

            private int TextureIndex(Texture tex)
            {
                if (textures.TryGetValue(tex, out var cached))
                    return cached;
                var (bytes, mime) = serializer.ExportBytesWithMime(tex);
                var images = data.Array("images");
                images.Add(new JObject { ["name"] = tex.name, ["bufferView"] = data.AddBufferView(bytes), ["mimeType"] = mime });
                var list = data.Array("textures");
                list.Add(new JObject { ["source"] = images.Count - 1 });
                textures[tex] = list.Count - 1;
                return list.Count - 1;
            }

            private JObject Vrm()
            {
                var vrm = new JObject { ["exporterVersion"] = "UniVRM stand-in", ["specVersion"] = "0.0" };
                vrm["meta"] = Meta();
                vrm["humanoid"] = new JObject { ["humanBones"] = HumanBones() };
                vrm["blendShapeMaster"] = new JObject { ["blendShapeGroups"] = BlendShapeGroups() };
                // No firstPerson block is written into extensions.VRM here, while UniVRM's
                // exporter also writes the firstPerson settings.
                vrm["secondaryAnimation"] = Secondary();
                // Each materialProperties entry here holds only a name and a shader. UniVRM's
                // entries also carry the material's float, vector and texture properties, keyword
                // and tag maps, and render queue.
                var props = new JArray();
                var mats = data.Array("materials");
                for (var i = 0; i < mats.Count; i++)
                    props.Add(new JObject { ["name"] = mats[i]["name"], ["shader"] = shaderNames[i] });
                vrm["materialProperties"] = props;
                return vrm;
            }

            private JObject Meta()
            {
                var meta = root.GetComponent<VRMMeta>();
                var m = meta != null ? meta.Meta : null;
                var json = new JObject
                {
                    ["title"] = m != null && !string.IsNullOrEmpty(m.Title) ? m.Title : root.name,
                    ["version"] = m?.Version ?? "",
                    ["author"] = m?.Author ?? "",
                    ["contactInformation"] = m?.ContactInformation ?? "",
                    ["reference"] = m?.Reference ?? "",
                    ["allowedUserName"] = (m?.AllowedUser ?? AllowedUser.OnlyAuthor).ToString(),
                    ["violentUssageName"] = (m?.ViolentUssage ?? UssageLicense.Disallow).ToString(),
                    ["sexualUssageName"] = (m?.SexualUssage ?? UssageLicense.Disallow).ToString(),
                    ["commercialUssageName"] = (m?.CommercialUssage ?? UssageLicense.Disallow).ToString(),
                    ["otherPermissionUrl"] = m?.OtherPermissionUrl ?? "",
                    ["licenseName"] = (m?.LicenseType ?? LicenseType.Redistribution_Prohibited).ToString(),
                    ["otherLicenseUrl"] = m?.OtherLicenseUrl ?? "",
                    ["texture"] = m != null && m.Thumbnail != null ? TextureIndex(m.Thumbnail) : -1
                };
                return json;
            }

            private JArray HumanBones()
            {
                var bones = new JArray();
                var animator = root.GetComponent<Animator>();
                if (animator == null)
                    return bones;
                for (var b = HumanBodyBones.Hips; b < HumanBodyBones.LastBone; b++)
                {
                    var t = animator.GetBoneTransform(b);
                    if (t == null || !nodeIndex.TryGetValue(t, out var index))
                        continue;
                    var name = b.ToString();
                    bones.Add(new JObject { ["bone"] = char.ToLowerInvariant(name[0]) + name.Substring(1), ["node"] = index, ["useDefaultValues"] = true });
                }
                return bones;
            }

            private JArray BlendShapeGroups()
            {
                var groups = new JArray();
                var proxy = root.GetComponent<VRMBlendShapeProxy>();
                if (proxy == null || proxy.BlendShapeAvatar == null)
                    return groups;
                foreach (var clip in proxy.BlendShapeAvatar.Clips)
                {
                    if (clip == null)
                        continue;
                    var binds = new JArray();
                    foreach (var v in clip.Values)
                    {
                        var t = root.transform.Find(v.RelativePath);
                        var smr = t != null ? t.GetComponent<SkinnedMeshRenderer>() : null;
                        if (smr != null && smr.sharedMesh != null && meshes.TryGetValue(smr.sharedMesh, out var mi))
                            binds.Add(new JObject { ["mesh"] = mi, ["index"] = v.Index, ["weight"] = v.Weight });
                    }
                    // materialValues is always an empty array in this stub, while UniVRM writes
                    // each clip's material value bindings there.
                    groups.Add(new JObject
                    {
                        ["name"] = clip.BlendShapeName,
                        ["presetName"] = clip.Preset.ToString().ToLowerInvariant(),
                        ["binds"] = binds,
                        ["materialValues"] = new JArray(),
                        ["isBinary"] = clip.IsBinary
                    });
                }
                return groups;
            }

            private JObject Secondary()
            {
                var colliderGroups = new JArray();
                var groupIndex = new Dictionary<VRMSpringBoneColliderGroup, int>();
                foreach (var g in root.GetComponentsInChildren<VRMSpringBoneColliderGroup>(true))
                {
                    if (!nodeIndex.TryGetValue(g.transform, out var node))
                        continue;
                    var colliders = new JArray();
                    foreach (var c in g.Colliders)
                        colliders.Add(new JObject { ["offset"] = new JObject { ["x"] = -c.Offset.x, ["y"] = c.Offset.y, ["z"] = c.Offset.z }, ["radius"] = c.Radius });
                    groupIndex[g] = colliderGroups.Count;
                    colliderGroups.Add(new JObject { ["node"] = node, ["colliders"] = colliders });
                }
                var boneGroups = new JArray();
                foreach (var s in root.GetComponentsInChildren<VRMSpringBone>(true))
                {
                    var bones = new JArray();
                    foreach (var b in s.RootBones)
                    {
                        if (b != null && nodeIndex.TryGetValue(b, out var bi))
                            bones.Add(bi);
                    }
                    var refs = new JArray();
                    foreach (var g in s.ColliderGroups ?? new VRMSpringBoneColliderGroup[0])
                    {
                        if (g != null && groupIndex.TryGetValue(g, out var gi))
                            refs.Add(gi);
                    }
                    boneGroups.Add(new JObject
                    {
                        ["comment"] = s.m_comment ?? "",
                        ["stiffiness"] = s.m_stiffnessForce,
                        ["gravityPower"] = s.m_gravityPower,
                        ["gravityDir"] = new JObject { ["x"] = -s.m_gravityDir.x, ["y"] = s.m_gravityDir.y, ["z"] = s.m_gravityDir.z },
                        ["dragForce"] = s.m_dragForce,
                        ["center"] = s.m_center != null && nodeIndex.TryGetValue(s.m_center, out var ci) ? ci : -1,
                        ["hitRadius"] = s.m_hitRadius,
                        ["bones"] = bones,
                        ["colliderGroups"] = refs
                    });
                }
                return new JObject { ["boneGroups"] = boneGroups, ["colliderGroups"] = colliderGroups };
            }
        }
    }
}
