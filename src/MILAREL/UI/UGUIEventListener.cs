using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MILAREL.UI
{
    /// <summary>
    /// Pointer events of a UI object as plain delegates: onClick on a click, onPress with true on
    /// down and false on up.
    /// </summary>
    public class UGUIEventListener : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        public Action<GameObject> onClick;
        public Action<GameObject, bool> onPress;

        public static UGUIEventListener Get(GameObject go)
        {
            var listener = go.GetComponent<UGUIEventListener>();
            return listener != null ? listener : go.AddComponent<UGUIEventListener>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick?.Invoke(gameObject);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            onPress?.Invoke(gameObject, true);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onPress?.Invoke(gameObject, false);
        }
    }
}
