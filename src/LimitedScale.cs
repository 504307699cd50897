/*
 * Turns two scale settings into a pair of limits around a fixed base range: a scale of 0.5 leaves
 * its limit unchanged, and each 0.5 away shifts it by one full range.
 */
using UnityEngine;

[System.Serializable]
public class LimitedScale
{
    public float _limitmax;
    public float _limitmin;
    public float _limitminScale;
    public float _limitmaxScale;

    public float calcLimitMin;
    public float calcLimitMax;

    public LimitedScale(float limitMin, float limitMax, float minScale, float maxScale)
    {
        this._limitmin = limitMin;
        this._limitmax = limitMax;
        UpdateScale(minScale, maxScale);
    }

    public void UpdateScale(float minScale, float maxScale)
    {
        _limitminScale = minScale;
        _limitmaxScale = maxScale;

        var range = _limitmax - _limitmin;

        // With limits 1 and 2 (range 1), minScale 0.25 gives 0.5 and maxScale 0.75 gives 2.5. If
        // min ends above max, max is raised to match.
        calcLimitMin = _limitmin + (_limitminScale - 0.5f) * range * 2;
        calcLimitMax = _limitmax + (_limitmaxScale - 0.5f) * range * 2;

        if (calcLimitMin > calcLimitMax)
            calcLimitMax = calcLimitMin;
    }
}
