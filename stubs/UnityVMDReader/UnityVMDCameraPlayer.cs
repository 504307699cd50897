// Stand-in for UnityVMDReader: UnityVMDCameraPlayer, which applies a VMD's camera key frames (look-at point, distance,
// rotation, view angle) to its object and its Camera.
using UnityEngine;

namespace UnityVMDReader
{
    public class UnityVMDCameraPlayer : VMDPlayerBase
    {
        // Without bytes the file at the path is read.
        public void PlayCameraData(string path, byte[] bytes)
        {
            Load(path, bytes);
        }

        protected override void Apply(float atFrame)
        {
            if (!vmdReader.SampleCamera(atFrame, out var key))
                return;
            var target = ToUnity(key.Position);
            var mmdRotation = Quaternion.Euler(-key.Rotation.x * Mathf.Rad2Deg, -key.Rotation.y * Mathf.Rad2Deg, -key.Rotation.z * Mathf.Rad2Deg);
            var rotation = ToUnity(mmdRotation);
            // At rest the MMD camera stands at the distance (negative) along Z and looks at the point.
            transform.localPosition = target + rotation * new Vector3(0f, 0f, -key.Distance * Scale);
            transform.localRotation = rotation * Quaternion.Euler(0f, 180f, 0f);
            var cam = GetComponent<Camera>();
            if (cam != null)
                cam.fieldOfView = key.Angle;
        }
    }
}
