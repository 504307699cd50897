/*
 * Forwards drag and pointer enter/exit events on its GameObject to delegates that other code
 * assigns, passing along its own transform. If a delegate is unassigned, that event does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Content.Scritps
{
    public class MoveHandler : MonoBehaviour, IDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Action<Transform, PointerEventData> OnMoveCall;
        /// <summary>
        /// Enter and exit share this delegate; the bool is true on enter and false on exit.
        /// </summary>
        public Action<Transform, PointerEventData, bool> OnPointerEnterExit;
        public void OnDrag(PointerEventData eventData)
        {
            OnMoveCall?.Invoke(transform, eventData);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEnterExit?.Invoke(transform, eventData, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnPointerEnterExit?.Invoke(transform, eventData, false);
        }
    }
}
