// Stand-in for UniVRM: VRMImporterContext and VrmUtility. On top of the glTF scene, extensions.VRM gives the root an
// Animator with the humanoid bones, a VRMMeta with the meta and thumbnail, a VRMBlendShapeProxy with the blend-shape
// groups, and the spring bones and collider groups of secondaryAnimation under a "secondary" child.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UniGLTF;
using UnityEngine;

namespace VRM
{
    public class VRMImporterContext : ImporterContext
    {
        public VRMImporterContext(GltfData data) : base(data)
        {
            if (data.Json.SelectToken("extensions.VRM") == null)
                throw new NotVrm0Exception();
        }

        /// <summary>
        /// Only the humanoid, meta, blend-shape and secondary parts of extensions.VRM are read in
        /// this stub. UniVRM's importer also builds the first-person and look-at setup from the
        /// firstPerson section.
        /// </summary>
        protected override void OnLoadHierarchy()
        {
            var root = instance.Root;
            var vrm = (JObject)Data.Json.SelectToken("extensions.VRM");
            LoadHumanoid(root, vrm);
            LoadMeta(root, vrm);
            LoadBlendShapes(root, vrm);
            LoadSecondary(root, vrm);
        }

        private Transform Node(JToken index)
        {
            if (index == null || index.Type != JTokenType.Integer)
                return null;
            var i = (int)index;
            return i >= 0 && i < instance.Nodes.Count ? instance.Nodes[i] : null;
        }

        private void LoadHumanoid(GameObject root, JObject vrm)
        {
            // In this stub, bone transforms are only registered on the Animator. UniVRM builds a
            // humanoid Avatar from the bones and assigns it to the Animator.
            var animator = root.AddComponent<Animator>();
            if (!(vrm.SelectToken("humanoid.humanBones") is JArray bones))
                return;
            foreach (var b in bones)
            {
                var name = (string)b["bone"];
                var node = Node(b["node"]);
                if (node != null && Enum.TryParse<HumanBodyBones>(name, true, out var bone) && bone != HumanBodyBones.LastBone)
                    animator.SetBoneTransform(bone, node);
            }
        }

        private void LoadMeta(GameObject root, JObject vrm)
        {
            var m = vrm["meta"] as JObject ?? new JObject();
            var meta = ScriptableObject.CreateInstance<VRMMetaObject>();
            meta.name = "Meta";
            meta.ExporterVersion = (string)vrm["exporterVersion"] ?? "";
            meta.Title = (string)m["title"] ?? "";
            meta.Version = (string)m["version"] ?? "";
            meta.Author = (string)m["author"] ?? "";
            meta.ContactInformation = (string)m["contactInformation"] ?? "";
            meta.Reference = (string)m["reference"] ?? "";
            meta.AllowedUser = Parse((string)m["allowedUserName"], AllowedUser.OnlyAuthor);
            meta.ViolentUssage = Parse((string)m["violentUssageName"], UssageLicense.Disallow);
            meta.SexualUssage = Parse((string)m["sexualUssageName"], UssageLicense.Disallow);
            meta.CommercialUssage = Parse((string)m["commercialUssageName"], UssageLicense.Disallow);
            meta.OtherPermissionUrl = (string)m["otherPermissionUrl"] ?? "";
            meta.LicenseType = Parse((string)m["licenseName"], LicenseType.Redistribution_Prohibited);
            meta.OtherLicenseUrl = (string)m["otherLicenseUrl"] ?? "";
            if (m["texture"] != null && m["texture"].Type == JTokenType.Integer)
                meta.Thumbnail = GetTexture((int)m["texture"]);
            root.AddComponent<VRMMeta>().Meta = meta;
        }

        private static T Parse<T>(string value, T fallback) where T : struct
        {
            return Enum.TryParse<T>(value, true, out var result) ? result : fallback;
        }

        private void LoadBlendShapes(GameObject root, JObject vrm)
        {
            var avatar = ScriptableObject.CreateInstance<BlendShapeAvatar>();
            avatar.name = "BlendShape";
            if (vrm.SelectToken("blendShapeMaster.blendShapeGroups") is JArray groups)
            {
                foreach (var g in groups)
                {
                    var clip = ScriptableObject.CreateInstance<BlendShapeClip>();
                    clip.BlendShapeName = (string)g["name"] ?? "";
                    clip.name = clip.BlendShapeName;
                    clip.Preset = Parse(((string)g["presetName"] ?? "").Replace("_", ""), BlendShapePreset.Unknown);
                    if (string.Equals((string)g["presetName"], "blink_l", StringComparison.OrdinalIgnoreCase))
                        clip.Preset = BlendShapePreset.Blink_L;
                    else if (string.Equals((string)g["presetName"], "blink_r", StringComparison.OrdinalIgnoreCase))
                        clip.Preset = BlendShapePreset.Blink_R;
                    clip.IsBinary = (bool?)g["isBinary"] ?? false;
                    var values = new List<BlendShapeBinding>();
                    if (g["binds"] is JArray binds)
                    {
                        foreach (var b in binds)
                        {
                            var path = RendererPath(root.transform, (int?)b["mesh"] ?? -1);
                            if (path != null)
                                values.Add(new BlendShapeBinding { RelativePath = path, Index = (int?)b["index"] ?? 0, Weight = (float?)b["weight"] ?? 100f });
                        }
                    }
                    clip.Values = values.ToArray();
                    avatar.Clips.Add(clip);
                }
            }
            root.AddComponent<VRMBlendShapeProxy>().BlendShapeAvatar = avatar;
        }

        // Path from the root to the first renderer showing the glTF mesh.
        private string RendererPath(Transform root, int gltfMesh)
        {
            var mesh = MeshAt(gltfMesh);
            if (mesh == null)
                return null;
            foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (smr.sharedMesh != mesh)
                    continue;
                var path = "";
                for (var t = smr.transform; t != root; t = t.parent)
                    path = path.Length == 0 ? t.name : t.name + "/" + path;
                return path;
            }
            return null;
        }

        private void LoadSecondary(GameObject root, JObject vrm)
        {
            var secondary = vrm["secondaryAnimation"] as JObject;
            if (secondary == null)
                return;
            var groups = new List<VRMSpringBoneColliderGroup>();
            if (secondary["colliderGroups"] is JArray colliderGroups)
            {
                foreach (var g in colliderGroups)
                {
                    var node = Node(g["node"]);
                    if (node == null)
                    {
                        groups.Add(null);
                        continue;
                    }
                    var group = node.gameObject.AddComponent<VRMSpringBoneColliderGroup>();
                    var colliders = new List<VRMSpringBoneColliderGroup.SphereCollider>();
                    if (g["colliders"] is JArray cs)
                    {
                        foreach (var c in cs)
                        {
                            colliders.Add(new VRMSpringBoneColliderGroup.SphereCollider
                            {
                                Offset = new Vector3(-((float?)c.SelectToken("offset.x") ?? 0f), (float?)c.SelectToken("offset.y") ?? 0f, (float?)c.SelectToken("offset.z") ?? 0f),
                                Radius = (float?)c["radius"] ?? 0f
                            });
                        }
                    }
                    group.Colliders = colliders.ToArray();
                    groups.Add(group);
                }
            }
            if (!(secondary["boneGroups"] is JArray boneGroups) || boneGroups.Count == 0)
                return;
            var holder = new GameObject("secondary");
            holder.transform.SetParent(root.transform, false);
            foreach (var g in boneGroups)
            {
                var spring = holder.AddComponent<VRMSpringBone>();
                spring.m_comment = (string)g["comment"] ?? "";
                spring.m_stiffnessForce = (float?)g["stiffiness"] ?? spring.m_stiffnessForce;
                spring.m_gravityPower = (float?)g["gravityPower"] ?? 0f;
                if (g["gravityDir"] is JObject dir)
                    spring.m_gravityDir = new Vector3(-((float?)dir["x"] ?? 0f), (float?)dir["y"] ?? -1f, (float?)dir["z"] ?? 0f);
                spring.m_dragForce = (float?)g["dragForce"] ?? spring.m_dragForce;
                spring.m_center = Node(g["center"]);
                spring.m_hitRadius = (float?)g["hitRadius"] ?? spring.m_hitRadius;
                spring.RootBones = new List<Transform>();
                if (g["bones"] is JArray bones)
                {
                    foreach (var b in bones)
                    {
                        var node = Node(b);
                        if (node != null)
                            spring.RootBones.Add(node);
                    }
                }
                var used = new List<VRMSpringBoneColliderGroup>();
                if (g["colliderGroups"] is JArray refs)
                {
                    foreach (var r in refs)
                    {
                        var i = (int)r;
                        if (i >= 0 && i < groups.Count && groups[i] != null)
                            used.Add(groups[i]);
                    }
                }
                spring.ColliderGroups = used.ToArray();
            }
        }
    }

    public class NotVrm0Exception : Exception
    {
        public NotVrm0Exception() : base("the glb has no extensions.VRM")
        {
        }
    }

    public static class VrmUtility
    {
        // Reads and builds a .vrm; without bytes the file at the path is read. The file is parsed off the main thread.
        public static async Task<RuntimeGltfInstance> LoadBytesAsync(string path, byte[] bytes)
        {
            var data = await Task.Run(() => GltfData.Parse(path, bytes ?? File.ReadAllBytes(path)));
            using (var context = new VRMImporterContext(data))
                return await context.LoadAsync();
        }

        public static Task<RuntimeGltfInstance> LoadAsync(string path)
        {
            return LoadBytesAsync(path, null);
        }
    }
}
