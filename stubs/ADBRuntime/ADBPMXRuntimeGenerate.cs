// Stand-in for ADBRuntime: ADBPMXRuntimeGenerate and ADBRuntimeController (ADBRuntime.Mono). Generating records the
// bones that the PMX model's physics rigid bodies move; no ADB simulation runs.
using System.Collections.Generic;
using LibMMD.Model;
using LibMMD.Unity3D;
using UnityEngine;

namespace ADBRuntime.Mono
{
    public class ADBRuntimeController : MonoBehaviour
    {
        public List<Transform> physicsBones = new List<Transform>();
    }

    public static class ADBPMXRuntimeGenerate
    {
        public static ADBRuntimeController Generate(Transform[] bones, MMDModel model)
        {
            var controller = model.GetComponent<ADBRuntimeController>();
            if (controller == null)
                controller = model.gameObject.AddComponent<ADBRuntimeController>();
            controller.physicsBones.Clear();
            foreach (var body in model.RawMMDModel.Rigidbodies)
            {
                if (body.Type != MMDRigidBody.RigidBodyType.Kinematics && body.AssociatedBoneIndex >= 0 && body.AssociatedBoneIndex < bones.Length
                    && !controller.physicsBones.Contains(bones[body.AssociatedBoneIndex]))
                    controller.physicsBones.Add(bones[body.AssociatedBoneIndex]);
            }
            return controller;
        }
    }
}
