// Stand-in for UnityVMDReader: UnityVMDPlayer, which applies a VMD's bone key frames to the humanoid bones of an
// Animator. MMD bone rotations are composed down the MMD chain and set as world rotations over the bones' rest pose;
// the centre bone moves the hips. Leg IK is not solved.
using System.Collections.Generic;
using UnityEngine;

namespace UnityVMDReader
{
    public class UnityVMDPlayer : VMDPlayerBase
    {
        // MMD bone, its MMD parent, and the humanoid bone it drives (LastBone for none).
        private static readonly (string name, string parent, HumanBodyBones bone)[] Chain =
        {
            ("全ての親", null, HumanBodyBones.LastBone),
            ("センター", "全ての親", HumanBodyBones.LastBone),
            ("グルーブ", "センター", HumanBodyBones.LastBone),
            ("下半身", "グルーブ", HumanBodyBones.Hips),
            ("上半身", "グルーブ", HumanBodyBones.Spine),
            ("上半身2", "上半身", HumanBodyBones.Chest),
            ("首", "上半身2", HumanBodyBones.Neck),
            ("頭", "首", HumanBodyBones.Head),
            ("両目", "頭", HumanBodyBones.LastBone),
            ("左目", "両目", HumanBodyBones.LeftEye),
            ("右目", "両目", HumanBodyBones.RightEye),
            ("左肩", "上半身2", HumanBodyBones.LeftShoulder),
            ("左腕", "左肩", HumanBodyBones.LeftUpperArm),
            ("左ひじ", "左腕", HumanBodyBones.LeftLowerArm),
            ("左手首", "左ひじ", HumanBodyBones.LeftHand),
            ("左親指０", "左手首", HumanBodyBones.LeftThumbProximal),
            ("左親指１", "左親指０", HumanBodyBones.LeftThumbIntermediate),
            ("左親指２", "左親指１", HumanBodyBones.LeftThumbDistal),
            ("左人差指１", "左手首", HumanBodyBones.LeftIndexProximal),
            ("左人差指２", "左人差指１", HumanBodyBones.LeftIndexIntermediate),
            ("左人差指３", "左人差指２", HumanBodyBones.LeftIndexDistal),
            ("左中指１", "左手首", HumanBodyBones.LeftMiddleProximal),
            ("左中指２", "左中指１", HumanBodyBones.LeftMiddleIntermediate),
            ("左中指３", "左中指２", HumanBodyBones.LeftMiddleDistal),
            ("左薬指１", "左手首", HumanBodyBones.LeftRingProximal),
            ("左薬指２", "左薬指１", HumanBodyBones.LeftRingIntermediate),
            ("左薬指３", "左薬指２", HumanBodyBones.LeftRingDistal),
            ("左小指１", "左手首", HumanBodyBones.LeftLittleProximal),
            ("左小指２", "左小指１", HumanBodyBones.LeftLittleIntermediate),
            ("左小指３", "左小指２", HumanBodyBones.LeftLittleDistal),
            ("右肩", "上半身2", HumanBodyBones.RightShoulder),
            ("右腕", "右肩", HumanBodyBones.RightUpperArm),
            ("右ひじ", "右腕", HumanBodyBones.RightLowerArm),
            ("右手首", "右ひじ", HumanBodyBones.RightHand),
            ("右親指０", "右手首", HumanBodyBones.RightThumbProximal),
            ("右親指１", "右親指０", HumanBodyBones.RightThumbIntermediate),
            ("右親指２", "右親指１", HumanBodyBones.RightThumbDistal),
            ("右人差指１", "右手首", HumanBodyBones.RightIndexProximal),
            ("右人差指２", "右人差指１", HumanBodyBones.RightIndexIntermediate),
            ("右人差指３", "右人差指２", HumanBodyBones.RightIndexDistal),
            ("右中指１", "右手首", HumanBodyBones.RightMiddleProximal),
            ("右中指２", "右中指１", HumanBodyBones.RightMiddleIntermediate),
            ("右中指３", "右中指２", HumanBodyBones.RightMiddleDistal),
            ("右薬指１", "右手首", HumanBodyBones.RightRingProximal),
            ("右薬指２", "右薬指１", HumanBodyBones.RightRingIntermediate),
            ("右薬指３", "右薬指２", HumanBodyBones.RightRingDistal),
            ("右小指１", "右手首", HumanBodyBones.RightLittleProximal),
            ("右小指２", "右小指１", HumanBodyBones.RightLittleIntermediate),
            ("右小指３", "右小指２", HumanBodyBones.RightLittleDistal),
            ("左足", "下半身", HumanBodyBones.LeftUpperLeg),
            ("左ひざ", "左足", HumanBodyBones.LeftLowerLeg),
            ("左足首", "左ひざ", HumanBodyBones.LeftFoot),
            ("左つま先", "左足首", HumanBodyBones.LeftToes),
            ("右足", "下半身", HumanBodyBones.RightUpperLeg),
            ("右ひざ", "右足", HumanBodyBones.RightLowerLeg),
            ("右足首", "右ひざ", HumanBodyBones.RightFoot),
            ("右つま先", "右足首", HumanBodyBones.RightToes),
        };

        // MMD arms rest about 35 degrees below the humanoid T-pose.
        private static readonly Quaternion LeftArmRest = Quaternion.Euler(0f, 0f, 35f);
        private static readonly Quaternion RightArmRest = Quaternion.Euler(0f, 0f, -35f);

        // The humanoid whose bones are driven; the Animator on this object when not set.
        public Animator animator;

        private Animator restOf;
        private readonly Dictionary<HumanBodyBones, Quaternion> restRotations = new Dictionary<HumanBodyBones, Quaternion>();
        private Vector3 restHipsPosition;

        // Without bytes the file at the path is read.
        public void PlayMotionData(string path, byte[] bytes)
        {
            Load(path, bytes);
        }

        // The rest pose is the pose the bones hold when the first motion is given to this Animator.
        protected override void OnLoad()
        {
            if (animator == null)
                animator = GetComponent<Animator>();
            if (animator == null || restOf == animator)
                return;
            restOf = animator;
            restRotations.Clear();
            var root = animator.transform;
            foreach (var entry in Chain)
            {
                if (entry.bone == HumanBodyBones.LastBone)
                    continue;
                var bone = animator.GetBoneTransform(entry.bone);
                if (bone != null)
                    restRotations[entry.bone] = Quaternion.Inverse(root.rotation) * bone.rotation;
            }
            var hips = animator.GetBoneTransform(HumanBodyBones.Hips);
            if (hips != null)
                restHipsPosition = hips.localPosition;
        }

        protected override void Apply(float atFrame)
        {
            if (animator == null)
                return;
            var root = animator.transform;
            var world = new Dictionary<string, Quaternion>();
            var offset = Vector3.zero;
            foreach (var entry in Chain)
            {
                var parent = entry.parent != null && world.TryGetValue(entry.parent, out var p) ? p : Quaternion.identity;
                var local = Quaternion.identity;
                if (vmdReader.SampleBone(entry.name, atFrame, out var position, out var rotation))
                {
                    local = ToUnity(rotation);
                    if (entry.parent == null || entry.parent == "全ての親" || entry.parent == "センター")
                        offset += ToUnity(position);
                }
                var delta = parent * local;
                world[entry.name] = delta;
                if (entry.bone == HumanBodyBones.LastBone || !restRotations.TryGetValue(entry.bone, out var rest))
                    continue;
                var bone = animator.GetBoneTransform(entry.bone);
                if (bone == null)
                    continue;
                var armRest = Quaternion.identity;
                if (entry.name.StartsWith("左") && IsArm(entry.bone))
                    armRest = LeftArmRest;
                else if (entry.name.StartsWith("右") && IsArm(entry.bone))
                    armRest = RightArmRest;
                bone.rotation = root.rotation * delta * armRest * rest;
            }
            var hips = animator.GetBoneTransform(HumanBodyBones.Hips);
            if (hips != null)
            {
                var space = hips.parent != null ? Quaternion.Inverse(hips.parent.rotation) * root.rotation : root.rotation;
                hips.localPosition = restHipsPosition + space * offset;
            }
        }

        private static bool IsArm(HumanBodyBones bone)
        {
            return bone >= HumanBodyBones.LeftUpperArm && bone <= HumanBodyBones.RightHand
                   || bone >= HumanBodyBones.LeftThumbProximal && bone <= HumanBodyBones.RightLittleDistal;
        }
    }
}
