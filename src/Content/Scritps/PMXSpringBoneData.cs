/*
 * Asset, creatable from the Create menu, that holds default spring-bone stiffness, gravity, drag
 * and hit radius.
 */
namespace Content.Scritps {
    using UnityEngine;

    [CreateAssetMenu(fileName = "PMXSpringBone", menuName = "PMXSpringBone", order = 0)]
    public class PMXSpringBoneData : ScriptableObject {
        public float m_stiffnessForce = 0.1f;
        public float m_gravityPower = 0.3f;
        public float m_dragForce = 0.3f;
        public float m_hitRadius= 0.01f;
    }
}
