using LibMMD.Model;
using LibMMD.Unity3D;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Gives a PMX model Unity physics: one object per MMD rigid body, under its bone, with a
    /// Rigidbody and the collider of the body's shape. Bone-following bodies are kinematic.
    /// </summary>
    public static class UnityPhysicUtil
    {
        public static void AttachPhysicComponents(Transform[] bones, MMDModel model)
        {
            var root = model.transform;
            foreach (var body in model.RawMMDModel.Rigidbodies)
            {
                var parent = body.AssociatedBoneIndex >= 0 && body.AssociatedBoneIndex < bones.Length
                    ? bones[body.AssociatedBoneIndex]
                    : root;
                var go = new GameObject(body.Name);
                go.transform.SetParent(parent, false);
                go.transform.position = root.TransformPoint(body.Position);
                go.transform.rotation = root.rotation * Quaternion.Euler(body.Rotation);

                switch (body.Shape)
                {
                    case MMDRigidBody.RigidBodyShape.Sphere:
                        go.AddComponent<SphereCollider>().radius = body.Dimemsions.x;
                        break;
                    case MMDRigidBody.RigidBodyShape.Box:
                        go.AddComponent<BoxCollider>().size = body.Dimemsions * 2f;
                        break;
                    default:
                        // MMD gives the capsule's cylinder height; Unity's height includes both caps.
                        var capsule = go.AddComponent<CapsuleCollider>();
                        capsule.radius = body.Dimemsions.x;
                        capsule.height = body.Dimemsions.y + body.Dimemsions.x * 2f;
                        capsule.direction = 1;
                        break;
                }

                var rigidbody = go.AddComponent<Rigidbody>();
                rigidbody.mass = body.Mass;
                rigidbody.angularDrag = body.RotateDamp;
                rigidbody.isKinematic = body.Type == MMDRigidBody.RigidBodyType.Kinematics;
            }
        }
    }
}
