/*
 * Turns a tracked head direction into a rotation of a humanoid avatar's head bone. The bone's
 * world rotation at construction is kept as the rest pose, and each DriverRotation call applies
 * the tracked rotation on top of it.
 */
using UnityEngine;

namespace Content.Scritps
{
    public class UnityHeadTrackingAPI
    {
        public Animator animator;
        private Transform head;
        private Quaternion skeletonLocalRotation;
        private Quaternion initHeadQuaternion;

        public UnityHeadTrackingAPI(Animator animator)
        {
            this.animator = animator;
            // For a non-humanoid animator GetBoneTransform returns null, and the next line then
            // throws.
            head = animator.GetBoneTransform(HumanBodyBones.Head);
            initHeadQuaternion = head.rotation;
        }


        public void DriverRotation(Vector3 forward, Vector3 up)
        {
            var qua = Quaternion.LookRotation(forward, up);
            var eulerAngles = qua.eulerAngles;
            // Pitch is mirrored, so a look rotation of 20 degrees on x is applied as -20 degrees.
            eulerAngles.x *= -1; //unity头部旋转，有些方向是相反的
            var quaEuler = Quaternion.Euler(eulerAngles);
            // The tracked rotation is multiplied on the left, so it is applied in world space on
            // top of the rest pose.
            head.rotation = quaEuler * initHeadQuaternion;
        }

        public void DriverEuler(Vector3 euler)
        {
        }
    }
}
