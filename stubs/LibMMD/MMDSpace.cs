// Stand-in for LibMMD: the turn between MMD's space (model facing -Z, MMD units, radians) and Unity's (facing +Z,
// metres, degrees), shared by the reader, the model builder and the PMX exporters.
using UnityEngine;

namespace LibMMD
{
    internal static class MMDSpace
    {
        public const float Scale = 0.08f;

        public static Vector3 ToUnityPosition(Vector3 v)
        {
            return new Vector3(-v.x, v.y, -v.z) * Scale;
        }

        public static Vector3 ToMMDPosition(Vector3 v)
        {
            return new Vector3(-v.x, v.y, -v.z) / Scale;
        }

        public static Vector3 Turn(Vector3 v)
        {
            return new Vector3(-v.x, v.y, -v.z);
        }

        public static Quaternion Turn(Quaternion q)
        {
            return new Quaternion(-q.x, q.y, -q.z, q.w);
        }

        public static Vector3 ToUnityEuler(Vector3 radians)
        {
            return new Vector3(-radians.x, radians.y, -radians.z) * Mathf.Rad2Deg;
        }

        public static Vector3 ToMMDEuler(Vector3 degrees)
        {
            return new Vector3(-degrees.x, degrees.y, -degrees.z) * Mathf.Deg2Rad;
        }

        public static Vector2 FlipUv(Vector2 uv)
        {
            return new Vector2(uv.x, 1f - uv.y);
        }
    }
}
