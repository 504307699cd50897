/*
 * Estimates eye openness, pupil offset and brow raise from a sequence of face landmarks. Points
 * are picked by fixed index tables and compared with Vector2.Distance, so only x and y count. Eye
 * and brow values both come from eyeLidRatio, the mean of three vertical gaps divided by the
 * corner-to-corner width. The public entry points check the landmark count first and return
 * neutral values when too few points are given. Every lookup uses ElementAt, which indexes lists
 * and arrays directly but walks other sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#nullable enable

namespace Content.Scritps.MediaPipe
{
    public class CalcEyes
    {
        /// <summary>
        /// Order follows the eyeLidRatio parameters: outer corner, inner corner, three upper-lid
        /// points, then three lower-lid points. pupilPos reads the first two.
        /// </summary>
        public static readonly int[] eye_left_points =
        {
            130, 133, 160, 159, 158, 144, 145, 153
        };

        public static readonly int[] eye_right_points =
        {
            263, 362, 387, 386, 385, 373, 374, 380
        };

        /// <summary>
        /// Brow tables use the same eight-slot order, so getBrowRaise can reuse eyeLidRatio.
        /// </summary>
        public static readonly int[] brow_left_points =
        {
            35, 244, 63, 105, 66, 229, 230, 231
        };

        public static readonly int[] brow_right_points =
        {
            265, 464, 293, 334, 296, 449, 450, 451
        };

        /// <summary>
        /// Only the first entry of each pupil table is read.
        /// </summary>
        public static readonly int[] pupil_left_points =
        {
            468, 469, 470, 471, 472
        };

        public static readonly int[] pupil_right_points =
        {
            473, 474, 475, 476, 477
        };

        /// <summary>
        /// Returns (normalized openness, clamped ratio). Example: a lid ratio of 0.114 divided by
        /// 0.285 gives 0.4, and with low 0.35 and high 0.5, InverseLerp gives 0.33. Clamped ratios
        /// of 0.5 or more give 1.
        /// </summary>
        static Vector2 getEyeOpen(
            IEnumerable<Vector4> lm,
            int[] eyes,
            float low,
            float high
        )
        {
            var eyeOpen = eyeLidRatio(
                lm.ElementAt(eyes[0]),
                lm.ElementAt(eyes[1]),
                lm.ElementAt(eyes[2]),
                lm.ElementAt(eyes[3]),
                lm.ElementAt(eyes[4]),
                lm.ElementAt(eyes[5]),
                lm.ElementAt(eyes[6]),
                lm.ElementAt(eyes[7])
            );

            var irisWidthRatio = 0.285f;

            var clampRatio = Mathf.Clamp(eyeOpen / irisWidthRatio, 0, 2);

            return new Vector2(Mathf.InverseLerp(low, high, clampRatio), clampRatio);
        }

        static float eyeLidRatio(
            Vector4 eyeOuterCorner,
            Vector4 eyeInnerCorner,
            Vector4 eyeOuterUpperLid,
            Vector4 eyeMidUpperLid,
            Vector4 eyeInnerUpperLid,
            Vector4 eyeOuterLowerLid,
            Vector4 eyeMidLowerLid,
            Vector4 eyeInnerLowerLid
        )
        {
            var eyeWidth = Vector2.Distance(
                eyeOuterCorner,
                eyeInnerCorner
            );

            var outerEyelidDistance = Vector2.Distance(
                eyeOuterUpperLid,
                eyeOuterLowerLid
            );

            var centerEyelidDistance = Vector2.Distance(
                eyeMidUpperLid,
                eyeMidLowerLid
            );

            var innerEyelidDistance = Vector2.Distance(
                eyeInnerUpperLid,
                eyeInnerLowerLid
            );

            var eyelidHeight = (outerEyelidDistance + centerEyelidDistance + innerEyelidDistance) / 3;

            var eyeOpenRatio = eyelidHeight / eyeWidth;

            return eyeOpenRatio;
        }


        /// <summary>
        /// Measures the pupil offset from the eye midpoint, with the midpoint shifted by minus 7.5%
        /// of the eye width in y. x is divided by half the width and y by a quarter, then both are
        /// multiplied by 4. Example: width 0.04 and a pupil 0.005 smaller in x than the midpoint
        /// give 0.005 / 0.02 × 4 = 1.
        /// </summary>
        static Vector2 pupilPos(
            IEnumerable<Vector4> lm,
            int[] eyes,
            int[] pupils
        )
        {
            var eyeOuterCorner = lm.ElementAt(eyes[0]);
            var eyeInnerCorner = lm.ElementAt(eyes[1]);

            var eyeWidth = Vector2.Distance(
                eyeOuterCorner,
                eyeInnerCorner
            );

            var midPoint = Vector2.Lerp(
                eyeOuterCorner,
                eyeInnerCorner,
                0.5f
            );


            var pupilPoint = lm.ElementAt(pupils[0]);

            var pointX = midPoint.x - pupilPoint.x;
            var pointY = midPoint.y - eyeWidth * 0.075f - pupilPoint.y;

            var normalizeX = pointX / ((eyeWidth) / 2);
            var normalizeY = pointY / ((eyeWidth) / 4);

            normalizeX *= 4;
            normalizeY *= 4;

            return new Vector2(normalizeX, normalizeY);
        }

        /// <summary>
        /// Clamps both inputs to 0..1 and returns (left, right). When headY passes ±maxRot, one
        /// eye's value is copied to both. Otherwise a wink is kept only if the gap is at least 0.8
        /// (or 1.2, which clamped inputs never reach) and the eyes are neither both under 0.3 nor
        /// both over 0.6. Example: r=0 and l=0.9 stay (0.9, 0).
        /// </summary>
        public static Vector2 stabilizeBlink(float r, float l, float headY, bool headYEnableWink = true,
            float maxRot = 0.5f)
        {
            r = Mathf.Clamp01(r);
            l = Mathf.Clamp01(l);

            // Find the relative difference
            var diff = Mathf.Abs(l - r);
            var base1 = headYEnableWink ? 0.8 : 1.2;
            var notWink = l < 0.3 && r < 0.3;
            var bothBlink = l > 0.6 && r > 0.6;

            // 头部旋转角度过大就不算半个眨眼
            if (headY > maxRot)
            {
                return new Vector2(r, r);
            }

            // 头部旋转角度过大就不算半个眨眼
            else if (headY < -maxRot)
            {
                return new Vector2(l, l);
            }
            else
            {
                // When not a wink, l takes the smoothed value and r shares it. Example: r=0.2,
                // l=0.5 → both Lerp(0.2,0.5,0.05)=0.215.
                l = diff >= base1 && !notWink && !bothBlink ? l
                    // Smooth the values when not a wink to stabilize them
                    : r > l ? Mathf.Lerp(r, l, .95f) : Mathf.Lerp(r, l, .05f);

                r = diff >= base1 && !notWink && !bothBlink ? r
                    : l;
            }


            return new Vector2(l, r);
        }

        /// <summary>
        /// Returns (left, right) openness; with fewer than 468 landmarks both are 1.
        /// </summary>
        public static Vector2 calcEyes(
            IEnumerable<Vector4> lm,
            float low,
            float high)
        {
            if (lm.Count() < 468)
            {
                return new(1, 1);
            }

            var eye_r =
                getEyeOpen(lm, eye_right_points, low, high);

            var eye_l =
                getEyeOpen(lm, eye_left_points, low, high);
            return new(eye_l.x, eye_r.x);
        }

        /// <summary>
        /// Needs 478 landmarks because the pupil tables reach index 477, and returns zero
        /// otherwise. The result is the mean of both eyes' offsets.
        /// </summary>
        public static Vector2 calcPupils(IEnumerable<Vector4> lm)
        {
            if (lm.Count() < 478)
            {
                return new(0f, 0f);
            }

// calc pupils
            var pupil_r = pupilPos(lm, eye_right_points, pupil_right_points);
            var pupil_l = pupilPos(lm, eye_left_points, pupil_left_points);

//avg

            return new Vector2(
                (pupil_r.x + pupil_l.x) * 0.5f,
                (pupil_r.y + pupil_l.y) * 0.5f
            );
        }

        /// <summary>
        /// Computes the brow ratio divided by 1.15, minus 1, clamps it to 0.07..0.125 and maps that
        /// range to 0..1. Example: 1.27 gives 0.104, then (0.104 − 0.07) / 0.055 ≈ 0.62. Ratios up
        /// to about 1.23 give 0, and from about 1.29 give 1. calcBrow checks the landmark count for
        /// this.
        /// </summary>
        public static float getBrowRaise(
            IEnumerable<Vector4> lm,
            int[] brows)
        {
            var diff = eyeLidRatio(
                lm.ElementAt(brows[0]),
                lm.ElementAt(brows[1]),
                lm.ElementAt(brows[2]),
                lm.ElementAt(brows[3]),
                lm.ElementAt(brows[4]),
                lm.ElementAt(brows[5]),
                lm.ElementAt(brows[6]),
                lm.ElementAt(brows[7])
            );


            var eyeWide = 1.15f;

            var browUpRatio = 0.125f;

            var browMinRatio = 0.07f;

            var currentRatio = diff / eyeWide - 1;

            // 计算最终的眉毛上扬程度，值范围在0到1之间
            return (Mathf.Clamp(currentRatio, browMinRatio, browUpRatio) - browMinRatio) / (browUpRatio - browMinRatio);
        }

        /// <summary>
        /// Mean of both brows; returns 0 with fewer than 468 landmarks.
        /// </summary>
        public static float calcBrow(IEnumerable<Vector4> lm)
        {
            if (lm.Count() < 468)
            {
                return 0f;
            }

            var left = getBrowRaise(lm, brow_left_points);
            var right = getBrowRaise(lm, brow_right_points);

            return (left + right) / 2;
        }
    }
}
