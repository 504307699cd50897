#nullable enable

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Content.Scritps.MediaPipe
{
    public class CalcHead
    {
        /// <summary>
        /// Has no count check, so ElementAt throws on fewer than 398 landmarks. The plane is 21,
        /// 251 and the midpoint of 397/172. The box keeps the four raw points.
        /// </summary>
        public static (Vector4[], Vector4[]) createEulerPlane(
            IEnumerable<Vector4> lm
        )

        {
            var head = lm.ElementAt(21);
            var ear = lm.ElementAt(251);

            var face = lm.ElementAt(397);


            var earCenter = lm.ElementAt(172);
            var faceCenter = Vector4.Lerp(
                face,
                earCenter,
                0.5f
            );

            return (
                new Vector4[]
                {
                    head,
                    ear,
                    faceCenter
                },

                new Vector4[]
                {
                    head, ear, face, earCenter
                }
            );
        }


        /// <summary>
        /// right runs from point 21 to 251. The plane normal becomes forward. width is the 21–251
        /// distance, and height runs from their midpoint to faceCenter.
        /// </summary>
        public static CalcHeadData calcHead(IEnumerable<Vector4> lm)
        {
            var (plane, box) = createEulerPlane(lm);


            //获取旋转角度
            var forward = (Vector3)(plane[2] - plane[0]);
            var right = (Vector3)(plane[1] - plane[0]);
            var up = Vector3.Cross(forward, right);
            var _forward = up.normalized;
            var _right = right.normalized;
            // _forward is built from right, so it is perpendicular to _right, and this cross
            // product gives a unit up axis that completes an orthonormal basis.
            var _up = Vector3.Cross(_forward, _right);
            var center3 = Vector3.Lerp(
                (Vector3)plane[0],
                (Vector3)plane[1],
                0.5f
            );
            var width = Vector3.Distance((Vector3)box[0], (Vector3)box[1]);
            var height = Vector3.Distance(center3, (Vector3)plane[2]);
            var center = Vector3.Lerp(
                center3,
                (Vector3)plane[2],
                0.5f
            );

            return new()
            {
                width = width,
                height = height,
                center = center,
                forward = _forward,
                right = _right,
                up = _up
            };
        }
    }
}
