using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Draws the avatar's humanoid skeleton as gizmo lines, from each bone to its parent bone.
    /// </summary>
    public class VRBoneRenderer : MonoBehaviour
    {
        private void OnDrawGizmos()
        {
            var animator = GetComponentInChildren<Animator>();
            if (animator == null)
            {
                return;
            }
            Gizmos.color = Color.cyan;
            for (var bone = HumanBodyBones.Hips; bone < HumanBodyBones.LastBone; bone++)
            {
                var t = animator.GetBoneTransform(bone);
                if (t != null && t.parent != null)
                {
                    Gizmos.DrawLine(t.position, t.parent.position);
                }
            }
        }
    }
}
