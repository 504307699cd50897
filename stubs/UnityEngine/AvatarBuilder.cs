// Stand-in for Unity's engine: AvatarBuilder, HumanDescription and HumanBone; a humanoid avatar made from bone names.
using System;

namespace UnityEngine
{
    public struct HumanBone
    {
        public string boneName;
        public string humanName;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
    }

    public static class AvatarBuilder
    {
        // Each HumanBone names a transform under go (boneName) and a humanoid bone ("Hips", "Left Thumb Proximal", ...).
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription)
        {
            var avatar = new Avatar { name = go.name + "Avatar" };
            foreach (var hb in humanDescription.human ?? new HumanBone[0])
            {
                if (hb.humanName == null || !Enum.TryParse<HumanBodyBones>(hb.humanName.Replace(" ", ""), true, out var bone) || bone == HumanBodyBones.LastBone)
                    continue;
                var t = Find(go.transform, hb.boneName);
                if (t == null)
                    continue;
                var path = "";
                for (; t != go.transform; t = t.parent)
                    path = path.Length == 0 ? t.name : t.name + "/" + path;
                avatar.humanBones[bone] = path;
            }
            return avatar;
        }

        private static Transform Find(Transform t, string name)
        {
            if (t.name == name)
                return t;
            foreach (Transform child in t)
            {
                var found = Find(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
