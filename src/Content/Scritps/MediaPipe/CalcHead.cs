/*
 * Builds a head reference frame from four landmark points. createEulerPlane forms a triangle from
 * points 21 and 251 plus the midpoint of 397 and 172, and a box from all four. calcHead turns the
 * triangle into unit forward, right and up axes plus a size and center.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Content.Scritps.MediaPipe
{
    public class CalcHead
    {
        /// <summary>
        /// Returns (triangle, box); the box's first two entries equal the triangle's first two.
        /// </summary>
        public static (Vector4[], Vector4[]) createEulerPlane(
            IEnumerable<Vector4> lm
        )

        {
            var topLeft = lm.ElementAt(21);
            var topRight = lm.ElementAt(251);

            var bottomRight = lm.ElementAt(397);


            var bottomLeft = lm.ElementAt(172);
            var bottomCenter = Vector4.Lerp(
                bottomRight,
                bottomLeft,
                0.5f
            );

            return (
                new Vector4[]
                {
                    topLeft,
                    topRight,
                    bottomCenter
                },

                new Vector4[]
                {
                    topLeft, topRight, bottomRight, bottomLeft
                }
            );
        }


        /// <summary>
        /// right runs from point 21 to 251. The plane normal becomes forward. width is the 21–251
        /// distance, and height runs from their midpoint to bottomCenter.
        /// </summary>
        public static CalcHeadData calcHead(IEnumerable<Vector4> lm)
        {
            var (plane, box) = createEulerPlane(lm);


            //获取旋转角度
            var down = (Vector3)(plane[2] - plane[0]);
            var right = (Vector3)(plane[1] - plane[0]);
            // The Vector3 casts drop w. forward = down × right is perpendicular to right, so up =
            // forward × right completes three perpendicular unit axes.
            var normal = Vector3.Cross(down, right);
            var _forward = normal.normalized;
            var _right = right.normalized;
            var _up = Vector3.Cross(_forward, _right);
            var topCenter = Vector3.Lerp(
                plane[0],
                plane[1],
                0.5f
            );
            var width = Vector3.Distance(box[0], box[1]);
            var height = Vector3.Distance(topCenter, plane[2]);
            // center lies halfway between the top midpoint and bottomCenter.
            var center = Vector3.Lerp(
                topCenter,
                plane[2],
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
