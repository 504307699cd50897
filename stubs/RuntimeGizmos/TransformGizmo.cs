// Stand-in for RuntimeGizmos: the transform gizmo on the camera; it shows and moves nothing.
using UnityEngine;

namespace RuntimeGizmos
{
    public class TransformGizmo : MonoBehaviour
    {
    }
}
