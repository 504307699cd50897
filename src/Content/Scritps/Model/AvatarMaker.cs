/*
 * Builds a humanoid Avatar from a set of bone transforms. Prepare stores the bones and renderers,
 * and MakeAvatar must run after it. MakeAvatar picks a root, then asks FindBone for each entry of
 * the name table and keeps every match as a HumanBone pair. It throws before building if no hips
 * bone was matched; otherwise the avatar is built on the root and set on the Animator there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Content.Scritps.Model
{
    /// <summary>
    /// Makes a humanoid Avatar for a bone tree: each humanoid bone is found by its MMD (Japanese)
    /// name or its Unity name (also with a prefix such as "mixamorig:"), and the avatar is set on
    /// the Animator of the bones' root.
    /// </summary>
    public class AvatarMaker : MonoBehaviour
    {
        /// <summary>
        /// Each pair links a humanoid bone to its MMD name. The order sets the order of the
        /// HumanBone entries, and bones with no match are left out.
        /// </summary>
        private static readonly (HumanBodyBones bone, string mmdName)[] boneNames =
        {
            (HumanBodyBones.Hips, "下半身"),
            (HumanBodyBones.Spine, "上半身"),
            (HumanBodyBones.Chest, "上半身2"),
            (HumanBodyBones.Neck, "首"),
            (HumanBodyBones.Head, "頭"),
            (HumanBodyBones.LeftEye, "左目"),
            (HumanBodyBones.RightEye, "右目"),
            (HumanBodyBones.LeftShoulder, "左肩"),
            (HumanBodyBones.LeftUpperArm, "左腕"),
            (HumanBodyBones.LeftLowerArm, "左ひじ"),
            (HumanBodyBones.LeftHand, "左手首"),
            (HumanBodyBones.RightShoulder, "右肩"),
            (HumanBodyBones.RightUpperArm, "右腕"),
            (HumanBodyBones.RightLowerArm, "右ひじ"),
            (HumanBodyBones.RightHand, "右手首"),
            (HumanBodyBones.LeftUpperLeg, "左足"),
            (HumanBodyBones.LeftLowerLeg, "左ひざ"),
            (HumanBodyBones.LeftFoot, "左足首"),
            (HumanBodyBones.LeftToes, "左つま先"),
            (HumanBodyBones.RightUpperLeg, "右足"),
            (HumanBodyBones.RightLowerLeg, "右ひざ"),
            (HumanBodyBones.RightFoot, "右足首"),
            (HumanBodyBones.RightToes, "右つま先"),
            (HumanBodyBones.LeftThumbProximal, "左親指０"),
            (HumanBodyBones.LeftThumbIntermediate, "左親指１"),
            (HumanBodyBones.LeftThumbDistal, "左親指２"),
            (HumanBodyBones.LeftIndexProximal, "左人指１"),
            (HumanBodyBones.LeftIndexIntermediate, "左人指２"),
            (HumanBodyBones.LeftIndexDistal, "左人指３"),
            (HumanBodyBones.LeftMiddleProximal, "左中指１"),
            (HumanBodyBones.LeftMiddleIntermediate, "左中指２"),
            (HumanBodyBones.LeftMiddleDistal, "左中指３"),
            (HumanBodyBones.LeftRingProximal, "左薬指１"),
            (HumanBodyBones.LeftRingIntermediate, "左薬指２"),
            (HumanBodyBones.LeftRingDistal, "左薬指３"),
            (HumanBodyBones.LeftLittleProximal, "左小指１"),
            (HumanBodyBones.LeftLittleIntermediate, "左小指２"),
            (HumanBodyBones.LeftLittleDistal, "左小指３"),
            (HumanBodyBones.RightThumbProximal, "右親指０"),
            (HumanBodyBones.RightThumbIntermediate, "右親指１"),
            (HumanBodyBones.RightThumbDistal, "右親指２"),
            (HumanBodyBones.RightIndexProximal, "右人指１"),
            (HumanBodyBones.RightIndexIntermediate, "右人指２"),
            (HumanBodyBones.RightIndexDistal, "右人指３"),
            (HumanBodyBones.RightMiddleProximal, "右中指１"),
            (HumanBodyBones.RightMiddleIntermediate, "右中指２"),
            (HumanBodyBones.RightMiddleDistal, "右中指３"),
            (HumanBodyBones.RightRingProximal, "右薬指１"),
            (HumanBodyBones.RightRingIntermediate, "右薬指２"),
            (HumanBodyBones.RightRingDistal, "右薬指３"),
            (HumanBodyBones.RightLittleProximal, "右小指１"),
            (HumanBodyBones.RightLittleIntermediate, "右小指２"),
            (HumanBodyBones.RightLittleDistal, "右小指３"),
        };

        /// <summary>
        /// The set FindBone searches, in array order. MakeAvatar may replace it with the first
        /// renderer's bones, and that replacement stays for later calls.
        /// </summary>
        private Transform[] bones;
        /// <summary>
        /// Used only as a fallback source of bones when no bones were given.
        /// </summary>
        private SkinnedMeshRenderer[] skinnedMeshRenderers;

        /// <summary>
        /// Keeps references to both arrays as given.
        /// </summary>
        public void Prepare(Transform[] _bones, SkinnedMeshRenderer[] _skinnedMeshRenderers)
        {
            bones = _bones;
            skinnedMeshRenderers = _skinnedMeshRenderers;
        }

        /// <summary>
        /// Without bones the first renderer's bones are used. The root is the bones' Animator, or the top of the first bone; it gets an Animator if
        /// it has none. Throws when Prepare was not called or no hips bone is found.
        /// </summary>
        public async Task MakeAvatar()
        {
            // Overwrites the field, so a second MakeAvatar reuses the renderer's bones.
            if ((bones == null || bones.Length == 0) && skinnedMeshRenderers != null && skinnedMeshRenderers.Length > 0)
            {
                bones = skinnedMeshRenderers[0].bones;
            }

            if (bones == null || bones.Length == 0)
            {
                throw new InvalidOperationException("AvatarMaker.Prepare was not called with bones");
            }

            // GetComponentInParent also looks on bones[0] itself before its parents.
            var animator = bones[0].GetComponentInParent<Animator>();
            var root = animator != null ? animator.transform : bones[0].root;
            if (animator == null)
            {
                animator = root.gameObject.AddComponent<Animator>();
            }

            // boneName is the transform's name, and humanName is the enum name, for example
            // "LeftUpperArm".
            var human = new List<HumanBone>();
            foreach (var (bone, mmdName) in boneNames)
            {
                var found = FindBone(bone, mmdName);
                if (found != null)
                {
                    human.Add(new HumanBone { boneName = found.name, humanName = bone.ToString() });
                }
            }

            // Only Hips is checked here. Any other bone that BuildHumanAvatar needs is left for it
            // to reject.
            if (!human.Exists(h => h.humanName == nameof(HumanBodyBones.Hips)))
            {
                throw new InvalidOperationException("no hips bone among " + bones.Length + " bones");
            }

            // The description carries only the human mapping; no skeleton entries are set.
            animator.avatar = AvatarBuilder.BuildHumanAvatar(root.gameObject, new HumanDescription { human = human.ToArray() });
        }

        /// <summary>
        /// Runs two passes over all the bones. An MMD-name match anywhere beats a Unity-name match,
        /// even one earlier in the array. Within a pass, the first transform in array order wins.
        /// </summary>
        private Transform FindBone(HumanBodyBones bone, string mmdName)
        {
            string unityName = bone.ToString();
            foreach (var t in bones)
            {
                // Some models name the index finger 人差指 instead of 人指.
                if (t != null && (t.name == mmdName || t.name == mmdName.Replace("人指", "人差指")))
                {
                    return t;
                }
            }

            // The second pass runs only when no bone has the MMD name or its variant.
            foreach (var t in bones)
            {
                if (t == null)
                {
                    continue;
                }
                string n = t.name;
                // The test ignores case. For LeftUpperArm it matches "leftupperarm" and
                // "mixamorig:LeftUpperArm", but not "Left_UpperArm" or "LeftUpperArm_end".
                if (string.Equals(n, unityName, StringComparison.OrdinalIgnoreCase)
                    || n.EndsWith(":" + unityName, StringComparison.OrdinalIgnoreCase))
                {
                    return t;
                }
            }
            // A null result leaves this humanoid bone out of the mapping.
            return null;
        }
    }
}
