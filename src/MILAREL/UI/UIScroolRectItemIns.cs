using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MILAREL.UI
{
    /// <summary>
    /// A click on an item inside a scroll view. Drags are handed on to the ScrollRect above, and a
    /// press that became a drag is not a click.
    /// </summary>
    public class UIScroolRectItemIns : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public Action<GameObject> onClick;

        private bool _dragging;

        public static UIScroolRectItemIns Get(GameObject go)
        {
            var item = go.GetComponent<UIScroolRectItemIns>();
            return item != null ? item : go.AddComponent<UIScroolRectItemIns>();
        }

        private ScrollRect ScrollRect
        {
            get { return transform.parent == null ? null : transform.parent.GetComponentInParent<ScrollRect>(); }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_dragging)
            {
                onClick?.Invoke(gameObject);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragging = true;
            ScrollRect?.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            ScrollRect?.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _dragging = false;
            ScrollRect?.OnEndDrag(eventData);
        }
    }
}
