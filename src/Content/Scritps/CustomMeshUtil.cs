using System.Collections.Generic;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Moves a skinned mesh from one avatar onto another: the mesh keeps its bind poses and is
    /// skinned to the target's bones that match the source's ones.
    /// </summary>
    public static class CustomMeshUtil
    {
        public class CustomAvatar
        {
            public Animator animatar;
            public Transform rootBone;
        }

        public class CustomSkinMesh
        {
            public SkinnedMeshRenderer skinMeshRender;
        }

        /// <summary>
        /// Makes a renderer of the same mesh, materials and blend-shape weights under the target
        /// avatar's root. Each source bone maps to the target's humanoid bone of the same kind,
        /// else to the target's bone of the same name, else to a copy of the bone made under the
        /// mapped parent (hair or skirt bones the target lacks). Both avatars are expected in the
        /// same pose, as PreProcessCombineMesh leaves them.
        /// </summary>
        public static CustomSkinMesh BindSMRToTargetAvatar(SkinnedMeshRenderer smr, CustomAvatar src, CustomAvatar dst)
        {
            Transform srcRoot = src.animatar.transform;
            Transform dstRoot = dst.animatar.transform;

            var srcHuman = new Dictionary<Transform, HumanBodyBones>();
            for (var bone = HumanBodyBones.Hips; bone < HumanBodyBones.LastBone; bone++)
            {
                var t = src.animatar.GetBoneTransform(bone);
                if (t != null && !srcHuman.ContainsKey(t))
                {
                    srcHuman.Add(t, bone);
                }
            }

            var dstByName = new Dictionary<string, Transform>();
            foreach (var t in dstRoot.GetComponentsInChildren<Transform>(true))
            {
                if (!dstByName.ContainsKey(t.name))
                {
                    dstByName.Add(t.name, t);
                }
            }

            var mapped = new Dictionary<Transform, Transform>();
            Transform Map(Transform srcBone)
            {
                if (srcBone == null)
                {
                    return null;
                }
                if (srcBone == srcRoot || !srcBone.IsChildOf(srcRoot))
                {
                    return dstRoot;
                }
                if (mapped.TryGetValue(srcBone, out var done))
                {
                    return done;
                }

                Transform result = null;
                if (srcHuman.TryGetValue(srcBone, out var human))
                {
                    result = dst.animatar.GetBoneTransform(human);
                }
                if (result == null)
                {
                    dstByName.TryGetValue(srcBone.name, out result);
                }
                if (result == null)
                {
                    result = new GameObject(srcBone.name).transform;
                    result.SetParent(Map(srcBone.parent), false);
                    result.localPosition = srcBone.localPosition;
                    result.localRotation = srcBone.localRotation;
                    result.localScale = srcBone.localScale;
                    dstByName[srcBone.name] = result;
                }

                mapped[srcBone] = result;
                return result;
            }

            var srcBones = smr.bones;
            var dstBones = new Transform[srcBones.Length];
            for (int i = 0; i < srcBones.Length; i++)
            {
                dstBones[i] = Map(srcBones[i]);
            }

            var go = new GameObject(smr.name);
            go.layer = dstRoot.gameObject.layer;
            go.transform.SetParent(dstRoot, false);
            go.transform.localPosition = srcRoot.InverseTransformPoint(smr.transform.position);
            go.transform.localRotation = Quaternion.Inverse(srcRoot.rotation) * smr.transform.rotation;

            var newSmr = go.AddComponent<SkinnedMeshRenderer>();
            newSmr.sharedMesh = smr.sharedMesh;
            newSmr.sharedMaterials = smr.sharedMaterials;
            newSmr.bones = dstBones;
            newSmr.rootBone = dst.rootBone != null ? dst.rootBone : Map(src.rootBone != null ? src.rootBone : smr.rootBone);
            newSmr.updateWhenOffscreen = true;
            if (smr.sharedMesh != null)
            {
                for (int i = 0; i < smr.sharedMesh.blendShapeCount; i++)
                {
                    newSmr.SetBlendShapeWeight(i, smr.GetBlendShapeWeight(i));
                }
            }

            return new CustomSkinMesh { skinMeshRender = newSmr };
        }
    }
}
