// Stand-in for the PMX exporters (PMXExport, COM3D2): the shared PMX 2.0 writer. It writes the given skinned meshes
// and their bones in the bind pose: names, vertices (BDEF4), faces, PNG textures, materials, bones (humanoid bones
// under their MMD names), blend shapes as vertex morphs, and the two display frames MMD requires.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LibMMD;
using UnityEngine;

namespace PMXExport
{
    internal static class PmxFileWriter
    {
        private class BoneEntry
        {
            public Transform transform;
            public string name;
            public Vector3 position;
            public int parent;
        }

        // Returns the path written.
        public static string Write(string path, string modelName, string comment, Transform root, IList<SkinnedMeshRenderer> skins, Animator humanoid)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            var smrs = new List<SkinnedMeshRenderer>();
            foreach (var s in skins)
            {
                if (s != null && s.sharedMesh != null)
                    smrs.Add(s);
            }

            // Bind-pose bone positions in the root's space, from the renderers' bind poses.
            var bindPositions = new Dictionary<Transform, Vector3>();
            foreach (var smr in smrs)
            {
                var bones = smr.bones;
                var bind = smr.sharedMesh.bindposes;
                for (var b = 0; b < bones.Length && b < bind.Length; b++)
                {
                    if (bones[b] != null && !bindPositions.ContainsKey(bones[b]))
                        bindPositions[bones[b]] = RootPoint(root, smr.transform, bind[b].inverse.GetColumn(3));
                }
            }
            var wanted = new HashSet<Transform>();
            foreach (var t in bindPositions.Keys)
            {
                for (var a = t; a != null && a != root; a = a.parent)
                    wanted.Add(a);
            }

            var humanNames = new Dictionary<Transform, string>();
            if (humanoid != null)
            {
                for (var b = HumanBodyBones.Hips; b < HumanBodyBones.LastBone; b++)
                {
                    var t = humanoid.GetBoneTransform(b);
                    var mmd = MMDHumanoid.NameOf(b);
                    if (t != null && mmd != null && !humanNames.ContainsKey(t))
                        humanNames[t] = mmd;
                }
            }

            var entries = new List<BoneEntry> { new BoneEntry { transform = root, name = "全ての親", position = Vector3.zero, parent = -1 } };
            var boneIndex = new Dictionary<Transform, int>();
            void Walk(Transform t, int parent)
            {
                var index = parent;
                if (wanted.Contains(t))
                {
                    index = entries.Count;
                    boneIndex[t] = index;
                    entries.Add(new BoneEntry
                    {
                        transform = t,
                        name = humanNames.TryGetValue(t, out var n) ? n : t.name,
                        position = bindPositions.TryGetValue(t, out var p) ? p : root.InverseTransformPoint(t.position),
                        parent = parent
                    });
                }
                foreach (Transform child in t)
                    Walk(child, index);
            }
            foreach (Transform child in root)
                Walk(child, 0);

            var textures = new List<string>();
            var textureIndex = new Dictionary<Texture, int>();
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int TextureOf(Material m)
            {
                var tex = m != null ? m.mainTexture as Texture2D : null;
                if (tex == null)
                    return -1;
                if (textureIndex.TryGetValue(tex, out var ti))
                    return ti;
                var baseName = string.IsNullOrEmpty(tex.name) ? "texture" : string.Join("_", tex.name.Split(Path.GetInvalidFileNameChars()));
                var file = "tex/" + baseName + ".png";
                for (var k = 1; !usedNames.Add(file); k++)
                    file = "tex/" + baseName + "_" + k + ".png";
                Directory.CreateDirectory(Path.Combine(dir, "tex"));
                File.WriteAllBytes(Path.Combine(dir, file), tex.EncodeToPNG());
                textures.Add(file);
                textureIndex[tex] = textures.Count - 1;
                return textures.Count - 1;
            }

            using (var stream = File.Create(path))
            using (var w = new BinaryWriter(stream))
            {
                w.Write(Encoding.ASCII.GetBytes("PMX "));
                w.Write(2.0f);
                w.Write((byte)8);
                w.Write(new byte[] { 0, 0, 4, 4, 4, 4, 4, 4 });
                Text(w, modelName);
                Text(w, modelName);
                Text(w, comment);
                Text(w, comment);

                var vertexCount = 0;
                foreach (var smr in smrs)
                    vertexCount += smr.sharedMesh.vertexCount;
                w.Write(vertexCount);
                var bases = new List<int>();
                var start = 0;
                foreach (var smr in smrs)
                {
                    bases.Add(start);
                    var mesh = smr.sharedMesh;
                    var v = mesh.vertices;
                    var n = mesh.normals;
                    var uv = mesh.uv;
                    var bw = mesh.boneWeights;
                    var bones = smr.bones;
                    int Map(int i) => i >= 0 && i < bones.Length && bones[i] != null && boneIndex.TryGetValue(bones[i], out var g) ? g : 0;
                    for (var i = 0; i < v.Length; i++)
                    {
                        Vec3(w, MMDSpace.ToMMDPosition(RootPoint(root, smr.transform, v[i])));
                        var normal = i < n.Length ? root.InverseTransformDirection(smr.transform.TransformDirection(n[i])) : Vector3.up;
                        Vec3(w, MMDSpace.Turn(normal));
                        var t = i < uv.Length ? MMDSpace.FlipUv(uv[i]) : Vector2.zero;
                        w.Write(t.x);
                        w.Write(t.y);
                        w.Write((byte)2);
                        if (i < bw.Length && bones.Length > 0)
                        {
                            w.Write(Map(bw[i].boneIndex0));
                            w.Write(Map(bw[i].boneIndex1));
                            w.Write(Map(bw[i].boneIndex2));
                            w.Write(Map(bw[i].boneIndex3));
                            w.Write(bw[i].weight0);
                            w.Write(bw[i].weight1);
                            w.Write(bw[i].weight2);
                            w.Write(bw[i].weight3);
                        }
                        else
                        {
                            var single = boneIndex.TryGetValue(smr.transform, out var own) ? own : 0;
                            w.Write(single);
                            w.Write(0);
                            w.Write(0);
                            w.Write(0);
                            w.Write(1f);
                            w.Write(0f);
                            w.Write(0f);
                            w.Write(0f);
                        }
                        w.Write(1f);
                    }
                    start += v.Length;
                }

                var faces = new List<int>();
                var parts = new List<(Material material, int count)>();
                for (var s = 0; s < smrs.Count; s++)
                {
                    var mesh = smrs[s].sharedMesh;
                    var mats = smrs[s].sharedMaterials;
                    for (var sub = 0; sub < mesh.subMeshCount; sub++)
                    {
                        var tris = mesh.GetTriangles(sub);
                        foreach (var i in tris)
                            faces.Add(i + bases[s]);
                        parts.Add((sub < mats.Length ? mats[sub] : null, tris.Length));
                    }
                }
                w.Write(faces.Count);
                foreach (var f in faces)
                    w.Write(f);

                var partTextures = new List<int>();
                foreach (var part in parts)
                    partTextures.Add(TextureOf(part.material));
                w.Write(textures.Count);
                foreach (var t in textures)
                    Text(w, t.Replace('/', '\\'));

                w.Write(parts.Count);
                for (var p = 0; p < parts.Count; p++)
                {
                    var m = parts[p].material;
                    var name = m != null ? m.name : "material_" + p;
                    Text(w, name);
                    Text(w, name);
                    var c = m != null ? m.color : Color.white;
                    w.Write(c.r);
                    w.Write(c.g);
                    w.Write(c.b);
                    w.Write(c.a);
                    w.Write(0f);
                    w.Write(0f);
                    w.Write(0f);
                    w.Write(5f);
                    w.Write(c.r * 0.5f);
                    w.Write(c.g * 0.5f);
                    w.Write(c.b * 0.5f);
                    w.Write((byte)0x0E);
                    w.Write(0f);
                    w.Write(0f);
                    w.Write(0f);
                    w.Write(1f);
                    w.Write(1f);
                    w.Write(partTextures[p]);
                    w.Write(-1);
                    w.Write((byte)0);
                    w.Write((byte)0);
                    w.Write(-1);
                    Text(w, "");
                    w.Write(parts[p].count);
                }

                w.Write(entries.Count);
                foreach (var e in entries)
                {
                    Text(w, e.name);
                    Text(w, e.transform.name);
                    Vec3(w, MMDSpace.ToMMDPosition(e.position));
                    w.Write(e.parent);
                    w.Write(0);
                    // Rotatable, movable, visible, operable; the tail is an offset.
                    w.Write((ushort)0x001E);
                    Vec3(w, Vector3.zero);
                }

                var morphs = new List<(string name, List<(int vertex, Vector3 offset)> offsets)>();
                for (var s = 0; s < smrs.Count; s++)
                {
                    var mesh = smrs[s].sharedMesh;
                    var deltas = new Vector3[mesh.vertexCount];
                    for (var shape = 0; shape < mesh.blendShapeCount; shape++)
                    {
                        var frames = mesh.GetBlendShapeFrameCount(shape);
                        if (frames == 0)
                            continue;
                        mesh.GetBlendShapeFrameVertices(shape, frames - 1, deltas, null, null);
                        var offsets = new List<(int, Vector3)>();
                        for (var i = 0; i < deltas.Length; i++)
                        {
                            if (deltas[i] != Vector3.zero)
                                offsets.Add((i + bases[s], MMDSpace.Turn(root.InverseTransformVector(smrs[s].transform.TransformVector(deltas[i]))) / MMDSpace.Scale));
                        }
                        var name = mesh.GetBlendShapeName(shape);
                        var existing = morphs.FindIndex(x => x.name == name);
                        if (existing >= 0)
                            morphs[existing].offsets.AddRange(offsets);
                        else
                            morphs.Add((name, offsets));
                    }
                }
                w.Write(morphs.Count);
                foreach (var (name, offsets) in morphs)
                {
                    Text(w, name);
                    Text(w, name);
                    w.Write((byte)4);
                    w.Write((byte)1);
                    w.Write(offsets.Count);
                    foreach (var (vertex, offset) in offsets)
                    {
                        w.Write(vertex);
                        Vec3(w, offset);
                    }
                }

                w.Write(2);
                Text(w, "Root");
                Text(w, "Root");
                w.Write((byte)1);
                w.Write(1);
                w.Write((byte)0);
                w.Write(0);
                Text(w, "表情");
                Text(w, "Exp");
                w.Write((byte)1);
                w.Write(morphs.Count);
                for (var i = 0; i < morphs.Count; i++)
                {
                    w.Write((byte)1);
                    w.Write(i);
                }

                w.Write(0);
                w.Write(0);
            }
            return path;
        }

        private static Vector3 RootPoint(Transform root, Transform space, Vector3 p)
        {
            return root.InverseTransformPoint(space.TransformPoint(p));
        }

        private static void Text(BinaryWriter w, string s)
        {
            var bytes = Encoding.Unicode.GetBytes(s ?? "");
            w.Write(bytes.Length);
            w.Write(bytes);
        }

        private static void Vec3(BinaryWriter w, Vector3 v)
        {
            w.Write(v.x);
            w.Write(v.y);
            w.Write(v.z);
        }
    }
}
