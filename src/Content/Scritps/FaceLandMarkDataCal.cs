/*
 * Turns face landmark measurements into blend-shape weights. Each DistanceCal reads a height and a
 * width through delegates, turns their ratio into a normalized openness, records it in a min/max
 * tracker and maps it through the limited scale's calc limits to a value from 0 to 1. The outer
 * Update refreshes the left eye and then the right; the mouth and head data are held but not
 * updated here.
 */
using System;
using Content.Scritps.MediaPipe;
using UnityEngine;

namespace Content.Scritps
{
   

    
    [Serializable]
    public class FaceLandMarkDataCal
    {
        [Serializable]
        public class DistanceCal
        {

            [SerializeField]
            public float ratio;
            [Range(0,1)]
            [SerializeField]
            public float blendShapeValue;
            [SerializeField]
            public LimitedScale limitedScale;
            [SerializeField]
            public MinMax ratioMinMax;
            Func<float> height;
            Func<float> width;
            
            public DistanceCal(float limitMin, float limitMax,float minScale,float maxScale,Func<float> h,Func<float> w)
            {
                ratioMinMax = new MinMax();
                limitedScale = new LimitedScale(limitMin,limitMax,minScale,maxScale);
                height = h;
                width = w;
            }

            public void Update()
            {
                var h = height();
                var w = width();
                // When the height is zero or negative, the previous ratio and blend value are
                // kept.
                if (h>0)
                {
                    
                    var heightToWidth = h / w;
                    // 0.285 is taken as the height-to-width ratio of a fully open eye. Example:
                    // h=0.057 and w=0.2 give a ratio of 1, clamped to the range 0 to 2. With
                    // limits 0.2 and 0.8, InverseLerp maps 1 to 1 and 0.5 to 0.5.
                    var fullOpen = 0.285f;

                    this.ratio = Mathf.Clamp(heightToWidth / fullOpen,0,2);
                    this.ratioMinMax.AddValue(ratio);
                    var idealRatio = Mathf.InverseLerp(limitedScale.calcLimitMin, limitedScale.calcLimitMax, ratio);
                    blendShapeValue =idealRatio;   
                }


            }

            public void UpdateStrengthValue(float minScale, float maxScale)
            {
                // Passes the new strengths to the limited scale; the delegates and the tracker are
                // left unchanged.
                limitedScale.UpdateScale(minScale,maxScale);
            }
        }

        public DistanceCal leye;
        public DistanceCal reye;
        public CalcMouthData calcMouthData;
        public CalcHeadData calcHeadData;
        public void Update()
        {
            leye.Update();
            reye.Update();
        }
    }
}
