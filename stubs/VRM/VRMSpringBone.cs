// Stand-in for UniVRM: VRMSpringBone and VRMSpringBoneColliderGroup, holding the spring settings, root bones and
// collider spheres (with this project's collision group and mask); no spring is simulated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public class VRMSpringBone : MonoBehaviour
    {
        public string m_comment;
        public float m_stiffnessForce = 1.0f;
        public float m_gravityPower;
        public Vector3 m_gravityDir = new Vector3(0f, -1f, 0f);
        public float m_dragForce = 0.4f;
        public Transform m_center;
        public List<Transform> RootBones = new List<Transform>();
        public float m_hitRadius = 0.02f;
        public VRMSpringBoneColliderGroup[] ColliderGroups;
    }

    public class VRMSpringBoneColliderGroup : MonoBehaviour
    {
        [Serializable]
        public class SphereCollider
        {
            public Vector3 Offset;
            public float Radius;
            // Distance along the bone's Y axis, for the spheres that line up a capsule.
            public float OffsetLength;
        }

        public SphereCollider[] Colliders = new SphereCollider[0];
        public int colliderGroup;
        public string colliderMask;
    }
}
