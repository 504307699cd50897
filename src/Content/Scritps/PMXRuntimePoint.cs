/*
 * Per-bone component holding one PMX rigid body's physics values, plus its parent, children and
 * depth in the joint-built point tree.
 */
namespace Content.Scritps {
    using System.Collections.Generic;
    using LibMMD.Model;
    using UnityEngine;

    public class PMXRuntimePoint : MonoBehaviour {
        // 刚体数据 (PMX内置)
        public MMDRigidBody rigidBody;
        // 点数据
        public List<PMXRuntimePoint> childPoints;
        public int depth;

        public int colliderGroup;
        public string colliderMask;
        public PMXRuntimePoint Parent { get; set; }
        public Vector3 size_Dimemsions;
        public float drag_TranslateDamp;
        public float angularDrag_RotateDamp;
        public float PhysicMaterial_bounciness_Restitution;
        public float PhysicMaterial_Friction;
        public float Mass;
        /// <summary>
        /// Ignores null or destroyed points and creates the list on the first real child, so
        /// childPoints stays null for leaves; an earlier parent's list still keeps the point.
        /// </summary>
        public void AddChild(PMXRuntimePoint point) {
            if (point != null) {
                if(childPoints == null){
                    childPoints = new List<PMXRuntimePoint>();
                }
                childPoints.Add(point);
                point.Parent = this;
            }
        }
        public void SetDepth(int i) {
            depth = i;
        }
    }
}
