using UnityEngine;

#nullable enable
namespace Content.Scritps.MediaPipe
{
    public class Vector3Extension
    {
        /// <summary>
        /// C# % keeps the dividend's sign, so both checks are needed to wrap into [-π, π]. Dividing
        /// by π gives [-1, 1]. Example: 3π/2 → -π/2 → -0.5.
        /// </summary>
        public static float normalizeAngle(float radians)
        {
            var rad = radians % Constants.TWO_PI;
            if (rad > +Constants.PI) rad -= Constants.TWO_PI;
            if (rad < -Constants.PI) rad += Constants.TWO_PI;
            return rad / Constants.PI;
        }

        /// <summary>
        /// Builds a basis from triangle a,b,c: z = plane normal, y = ab, x = their cross.
        /// </summary>
        public static Vector3 rollPitchYaw(Vector3 a, Vector3 b, Vector3 c)
        {
            var ab = b - a;

            var ac = c - a;


            /**
             * 计算向量叉乘
             *
             * @param v1 向量1
             * @param v2 向量2
             * @return 两个向量的叉乘
             */

            //平面法向量
            //垂直于该平面的法向量。用于确定平面的方向和计算平面与其他向量的角度。


            var v1 = ab;
            var v2 = ac;
            var n1 = Vector3.Cross(v1, v2);


            var n1_norm = n1.normalized;
            var ab_norm = v1.normalized;
            var _rotation = Vector3.Cross(n1_norm, ab_norm);


            // Basis: z = n1_norm, y = ab_norm, x = rotation


            // Euler angles from rotation matrix R = [rotation, ab_norm, n1_norm]

            var roll = Mathf.Atan2(-n1_norm.y, n1_norm.z); // rotation X
            var pitch = Mathf.Asin(n1_norm.x); // rotation Y
            var yaw = Mathf.Atan2(-_rotation.x, ab_norm.x); // rotation Z

            // Y( pitch ) X ( roll )  Z ( yaw )

            return new Vector3(normalizeAngle(roll) + 1, normalizeAngle(pitch), normalizeAngle(yaw));
        }
    }
}
