using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Mouse control of the main camera in free mode: the right button orbits around the pivot,
    /// the middle button pans, the wheel zooms toward the pivot. DebugSetting scales each.
    /// </summary>
    public class CameraInterController : MonoBehaviour
    {
        public bool freeMode = true;

        private Vector3 _pivot = Vector3.up;
        private Vector3 _lastMouse;

        /// <summary>
        /// Orbiting turns around this point from now on; the camera itself stays where it is.
        /// </summary>
        public void ResetRotationPos(Vector3 pivot)
        {
            _pivot = pivot;
        }

        private void Update()
        {
            var mouse = Input.mousePosition;
            var delta = mouse - _lastMouse;
            _lastMouse = mouse;
            if (!freeMode)
            {
                return;
            }
            if (Input.GetMouseButton(1))
            {
                var rotate = DebugSetting.cameraRotationFactor;
                transform.RotateAround(_pivot, Vector3.up, delta.x * rotate);
                transform.RotateAround(_pivot, transform.right, -delta.y * rotate);
            }
            if (Input.GetMouseButton(2))
            {
                var move = (transform.right * -delta.x + transform.up * -delta.y) * DebugSetting.cameraMoveFactor;
                transform.position += move;
                _pivot += move;
            }
            var scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0)
            {
                var toPivot = _pivot - transform.position;
                var step = Mathf.Min(scroll * DebugSetting.cameraZoomInFactor, toPivot.magnitude - 0.1f);
                transform.position += toPivot.normalized * step;
            }
        }
    }
}
