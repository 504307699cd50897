/*
 * Turns face landmarks into mouth openness values and vowel weights. Lip gap and mouth width are
 * divided by distances between eye points, so the result doesn't depend on face size, and then
 * mapped through fixed InverseLerp ranges. Reads indices up to 291.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Content.Scritps.MediaPipe
{
    public class CalcMouth
    {
        public static CalcMouthData calcMouth(IEnumerable<Vector4> lm)
        {
            var eye_l_right = lm.ElementAt(133);


            var eye_r_right = lm.ElementAt(362);

            var eye_l_left = lm.ElementAt(130);

            var eye_r_left = lm.ElementAt(263);

            // The lip gap is scaled by the 133–362 distance and the mouth width by the 130–263
            // distance.
            var verticalDistanceA = Vector3.Distance(eye_l_right, eye_r_right);


            var horizontalDistanceA = Vector3.Distance(eye_l_left, eye_r_left);

            var upperLip = lm.ElementAt(13);
            var lowerLip = lm.ElementAt(14);
            var mouthLeft = lm.ElementAt(61);
            var mouthRight = lm.ElementAt(291);
            var verticalDistanceB = Vector3.Distance(upperLip, lowerLip);
            var horizontalDistanceB = Vector3.Distance(mouthLeft, mouthRight);
            var ratioVertical = verticalDistanceB / verticalDistanceA;
            var ratioHorizontal = horizontalDistanceB / horizontalDistanceA;
            var ratioVertical1 = Mathf.InverseLerp(0.15f, 0.7f, ratioVertical);
            var ratioHorizontal1 = Mathf.InverseLerp(0.45f, 0.9f, ratioHorizontal);
            // Example: a width ratio of 0.675 gives InverseLerp 0.5, then (0.5 − 0.3) × 2 = 0.4.
            // The full range is −0.6 to 1.4.
            ratioHorizontal1 = (ratioHorizontal1 - 0.3f) * 2f;

            var ratio =
                verticalDistanceB / verticalDistanceA;
            ratio = Mathf.InverseLerp(0.17f, 0.5f, ratio);
            // i grows with mouth width once the opening passes 0.2. Example: width value 0.4 and
            // ratio 0.45 give 0.4 × 2 × 0.5 = 0.4.
            var ratioI = Mathf.Clamp(
                Mathf.InverseLerp(
                    0f,
                    1f,
                    ratioHorizontal1
                ) * 2 * Mathf.InverseLerp(0.2f, 0.7f, ratio),
                0,
                1
            );

            // a, u and o are scaled by (1 - ratioI), so a wide mouth suppresses them. Example:
            // ratio 0.5 with ratioI 0 → a = 0.2 + 0.3 = 0.5.
            var ratioA = ratio * 0.4f + ratio * (1f - ratioI) * 0.6f;
            var ratioU = ratio * Mathf.InverseLerp(0f, 0.3f, 1f - ratioI) * 0.1f;
            var ratioO = (1f - ratioI) * Mathf.InverseLerp(0.3f, 1f, ratio) * 0.4f;

            return new()
            {
                x = ratioHorizontal1,
                y = ratioVertical1,
                a = ratioA,
                i = ratioI,
                u = ratioU,
                e = Mathf.InverseLerp(0.2f, 1f, ratioU) * (1f - ratioI) * 0.3f,
                o = ratioO
            };
        }
    }
}
