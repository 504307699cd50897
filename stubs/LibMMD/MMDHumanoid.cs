// Stand-in for LibMMD: the MMD (Japanese) names of the humanoid bones, for the model builder and the PMX exporters.
using UnityEngine;

namespace LibMMD
{
    internal static class MMDHumanoid
    {
        public static readonly (HumanBodyBones bone, string name)[] Names =
        {
            (HumanBodyBones.Hips, "センター"),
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
            (HumanBodyBones.LeftIndexProximal, "左人差指１"),
            (HumanBodyBones.LeftIndexIntermediate, "左人差指２"),
            (HumanBodyBones.LeftIndexDistal, "左人差指３"),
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
            (HumanBodyBones.RightIndexProximal, "右人差指１"),
            (HumanBodyBones.RightIndexIntermediate, "右人差指２"),
            (HumanBodyBones.RightIndexDistal, "右人差指３"),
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

        public static string NameOf(HumanBodyBones bone)
        {
            foreach (var entry in Names)
            {
                if (entry.bone == bone)
                    return entry.name;
            }
            return null;
        }
    }
}
