/*
 * Runs each landmark solver on the same input and gathers head frame, mouth shape, eye openness,
 * pupil offset and brow raise. Eye openness uses fixed thresholds: clamped ratios of 0.35 or less
 * give 0, and 0.50 or more give 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Content.Scritps.MediaPipe
{
    public class FaceSolver
    {
        public static FaceSolverData Solver(
            IEnumerable<Vector4> lm,
            bool smoothBlink = false,
            float low = 0,
            float high = 1)
        {
            var head = CalcHead.calcHead(lm);
            var mouth = CalcMouth.calcMouth(lm);
            var earLevels = new[] { 0.35f, 0.50f };

            var ear = CalcEyes.calcEyes(lm, earLevels[0], earLevels[1]);
            var pupil = CalcEyes.calcPupils(lm);
            var brow = CalcEyes.calcBrow(lm);
            return new()
            {
                head = head,
                eye = ear,
                brow = brow,
                pupil = pupil,
                mouth = mouth
            };
        }
    }
}
