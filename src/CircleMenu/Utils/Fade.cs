/*
 * Coroutines that move a CanvasGroup's alpha linearly from its current value to a target over a
 * duration, one step per frame. In and Out run the same steps; only the target the caller passes
 * differs.
 */
using System.Collections;
using UnityEngine;

namespace CircleMenu.Utils
{
    public static class Fade
    {
        public static IEnumerator In(CanvasGroup group, float alpha, float duration)
        {
            float time = 0f;

            float originalAlpha = group.alpha;

            // A duration of zero or less skips the loop and sets the target at once.
            while (time < duration)
            {
                time += Time.deltaTime;
                group.alpha = Mathf.Lerp(originalAlpha, alpha, time / duration);
                yield return new WaitForEndOfFrame();
            }

            group.alpha = alpha;
        }

        public static IEnumerator Out(CanvasGroup group, float alpha, float duration)
        {
            float time = 0f;
            float originalAlpha = group.alpha;
            while (time < duration)
            {
                time += Time.deltaTime;
                group.alpha = Mathf.Lerp(originalAlpha, alpha, time / duration);
                yield return new WaitForEndOfFrame();
            }

            group.alpha = alpha;
        }
    }
}
