using System;
using UnityEngine;

namespace Content.Scritps.MediaPipe
{
    /// <summary>
    /// The smallest and largest value seen so far.
    /// </summary>
    [Serializable]
    public class MinMax
    {
        public float min = float.MaxValue;
        public float max = float.MinValue;

        public void AddValue(float value)
        {
            min = Mathf.Min(min, value);
            max = Mathf.Max(max, value);
        }
    }

    /// <summary>
    /// The head's box and axes from the face landmarks; euler is the rotation those axes make.
    /// </summary>
    [Serializable]
    public class CalcHeadData
    {
        public float width;
        public float height;
        public Vector3 center;
        public Vector3 forward;
        public Vector3 right;
        public Vector3 up;

        public Vector3 euler
        {
            get { return Quaternion.LookRotation(forward, up).eulerAngles; }
        }
    }

    /// <summary>
    /// The mouth's opening (x wide, y tall) and the weights of the vowel shapes a, i, u, e and o.
    /// </summary>
    [Serializable]
    public class CalcMouthData
    {
        public float x;
        public float y;
        public float a;
        public float i;
        public float u;
        public float e;
        public float o;
    }

    public class FaceSolverData
    {
        public CalcHeadData head;
        public Vector2 eye;
        public float brow;
        public Vector2 pupil;
        public CalcMouthData mouth;
    }
}
