// Stand-in for Unity's engine: Animator, its controllers, Avatar, AnimationClip and HumanBodyBones; nothing is animated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftShoulder = 11,
        RightShoulder = 12,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
        LeftToes = 19,
        RightToes = 20,
        LeftEye = 21,
        RightEye = 22,
        Jaw = 23,
        LeftThumbProximal = 24,
        LeftThumbIntermediate = 25,
        LeftThumbDistal = 26,
        LeftIndexProximal = 27,
        LeftIndexIntermediate = 28,
        LeftIndexDistal = 29,
        LeftMiddleProximal = 30,
        LeftMiddleIntermediate = 31,
        LeftMiddleDistal = 32,
        LeftRingProximal = 33,
        LeftRingIntermediate = 34,
        LeftRingDistal = 35,
        LeftLittleProximal = 36,
        LeftLittleIntermediate = 37,
        LeftLittleDistal = 38,
        RightThumbProximal = 39,
        RightThumbIntermediate = 40,
        RightThumbDistal = 41,
        RightIndexProximal = 42,
        RightIndexIntermediate = 43,
        RightIndexDistal = 44,
        RightMiddleProximal = 45,
        RightMiddleIntermediate = 46,
        RightMiddleDistal = 47,
        RightRingProximal = 48,
        RightRingIntermediate = 49,
        RightRingDistal = 50,
        RightLittleProximal = 51,
        RightLittleIntermediate = 52,
        RightLittleDistal = 53,
        UpperChest = 54,
        LastBone = 55
    }

    // A humanoid avatar maps each bone to a transform path under the Animator, so clones resolve to their own bones.
    public class Avatar : Object
    {
        internal readonly Dictionary<HumanBodyBones, string> humanBones = new Dictionary<HumanBodyBones, string>();

        internal Avatar()
        {
        }
    }

    public class AnimationClip : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
        protected RuntimeAnimatorController()
        {
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }

    /// <summary>
    /// Values are only stored: no state machine runs and no pose is written to the bones.
    /// </summary>
    public class Animator : Behaviour
    {
        [SerializeField] private Avatar m_Avatar;
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private bool m_ApplyRootMotion;
        private string m_State = "";

        public Avatar avatar
        {
            get { return m_Avatar; }
            set { m_Avatar = value; }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public bool applyRootMotion
        {
            get { return m_ApplyRootMotion; }
            set { m_ApplyRootMotion = value; }
        }

        // The state that the last Play asked for.
        internal string state
        {
            get { return m_State; }
        }

        /// <summary>
        /// Only records the name; Unity would move the controller to that state, and nothing plays
        /// here.
        /// </summary>
        public void Play(string stateName)
        {
            m_State = stateName;
        }

        // Without an avatar asset, as on a prefab file, the descendants named after the bones are the avatar.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            // Unity returns null for an Animator with no humanoid avatar; this stub searches all
            // descendants, inactive ones included, for the first transform named after the bone,
            // such as "LeftHand".
            if (m_Avatar == null)
                return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == humanBoneId.ToString());
            if (!m_Avatar.humanBones.TryGetValue(humanBoneId, out var path))
                return null;
            return path.Length == 0 ? transform : transform.Find(path);
        }

        // For the model loaders: records the bone in this Animator's avatar, making one if it has none.
        internal void SetBoneTransform(HumanBodyBones humanBoneId, Transform bone)
        {
            if (m_Avatar == null)
                m_Avatar = new Avatar { name = name + "Avatar" };
            if (bone == null)
            {
                m_Avatar.humanBones.Remove(humanBoneId);
                return;
            }
            var path = "";
            for (var t = bone; t != transform; t = t.parent)
            {
                if (t == null)
                    throw new System.ArgumentException(bone.name + " is not under " + name);
                path = path.Length == 0 ? t.name : t.name + "/" + path;
            }
            m_Avatar.humanBones[humanBoneId] = path;
        }
    }
}
