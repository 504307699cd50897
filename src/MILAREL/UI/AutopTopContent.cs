/*
 * Moves a RectTransform down by however much its height has changed since it was last seen, in
 * edit and play mode. Each frame, Update compares sizeDelta.y with lastHeight and acts only on a
 * change above 1 unit.
 */
using System;
using UnityEngine;

namespace MILAREL.UI{
    [ExecuteAlways]
    public class AutopTopContent : MonoBehaviour
        {
            public RectTransform rectTransform;

            /// <summary>
            /// This is serialized and starts at 0, so the first change larger than 1 unit shifts
            /// the content by its whole height.
            /// </summary>
            public float lastHeight;

            private void Update()
            {
                // A change of 1 unit or less leaves lastHeight untouched, so small steps add up
                // until they pass the threshold.
                if (Math.Abs(rectTransform.sizeDelta.y - lastHeight) > 1.0f)
                {
                    Vector2 anchPos = rectTransform.anchoredPosition;
                    // The absolute difference is used, so a shrink also moves the content down.
                    // For example, lastHeight 100 and sizeDelta.y 250 lower anchoredPosition.y by
                    // 150.
                    rectTransform.anchoredPosition = new Vector2(anchPos.x, anchPos.y - Math.Abs(rectTransform.sizeDelta.y - lastHeight));
                    lastHeight = rectTransform.sizeDelta.y;
                }
            }

            private void SetZero()
            {
                Vector2 anchPos = rectTransform.anchoredPosition;
                Vector2 anchMin = rectTransform.anchorMin;
                Vector2 anchMax = rectTransform.anchorMax;

                float height = rectTransform.rect.height;
                float offsetMinY = 10.0f;
                float offsetMaxY = 10.0f;

                // With height 200, anchorMin.y 0 and anchorMax.y 1, posY = y - (10 - 200) + (10 -
                // 0) = y + 200.
                float posY = anchPos.y - (offsetMinY - anchMax.y * height) + (offsetMaxY - anchMin.y * height);
                Vector2 pos = new Vector2(anchPos.x, posY);

                rectTransform.anchoredPosition = pos;
            }
        }
}
