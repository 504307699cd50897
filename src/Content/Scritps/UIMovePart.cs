/*
 * Lets the user drag a panel by this element and resize it with a separate scale handle. Awake
 * caches the parent, which is the content that moves and scales, and the grandparent, which is the
 * page that gets closed and brought to the front. Start wires the close button and hooks into the
 * scale handle's events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MILAREL.UI;


namespace Content.Scritps
{

    /// <summary>
    /// 拖动并可改变大小组件
    /// </summary>
    public class UIMovePart : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        RectTransform _pageTrans, _parentRect;
        RectTransform _rectTransform;
        public GameObject button;
        public GameObject scale;
        public Texture2D cursorTexture;
        /// <summary>
        /// The press point in the parent's local space, multiplied by its scale; OnDrag measures
        /// movement from here.
        /// </summary>
        private Vector2 pointDown;
        Vector2 cursorPos = new Vector2(64, 64);
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _parentRect = _rectTransform.parent.GetComponent<RectTransform>();
            _pageTrans = _parentRect.parent.GetComponent<RectTransform>();

        }

        private void OnPointerEnterExit(Transform arg1, PointerEventData eventData, bool arg2)
        {
            if (arg2)
            {
                Cursor.SetCursor(cursorTexture, cursorPos, CursorMode.Auto);
            }
            else
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }

        void Start()
        {
            UGUIEventListener.Get(button).onClick = OnClose;
            var handler = scale.AddMissingComponent<MoveHandler>();
            handler.OnMoveCall = OnMoveScale;
            handler.OnPointerEnterExit = OnPointerEnterExit;
        }

        private void OnMoveScale(Transform arg1, PointerEventData eventData)
        {
            Vector2 delta = eventData.delta;
            // Pointer movement as a fraction of the parent's size; x is negated, so dragging left
            // or up grows the scale. Example: a 400x300 rect with delta (-20, 6) gives (0.05,
            // 0.02).
            Vector2 v = new Vector2(-delta.x / _parentRect.rect.width, delta.y / _parentRect.rect.height);
            // The component with the larger magnitude is copied to the other so scaling stays
            // uniform; (0.05, 0.02) becomes (0.05, 0.05).
            if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
            {
                v.y = v.x;
            }
            else
            {
                v.x = v.y;
            }
            Debug.LogWarning("Scale:" + v);
            // The step is added, not multiplied, and no bound is applied, so repeated drags can
            // take the scale to zero or below.
            _parentRect.transform.localScale += new Vector3(v.x, v.y);
        }

        private void OnClose(GameObject obj)
        {
            UIPageCtrl.Instance.HidePage(_pageTrans.name);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect, eventData.position, eventData.pressEventCamera, out pos);
            pointDown = pos;
            pointDown.x *= _parentRect.localScale.x;
            pointDown.y *= _parentRect.localScale.y;
            // Making the page the last sibling draws it above its siblings.
            _pageTrans.SetSiblingIndex(_pageTrans.transform.parent.childCount - 1);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
          
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect, eventData.position, eventData.pressEventCamera, out pos);
            // Multiplying by localScale converts the parent's local units into the units
            // anchoredPosition uses.
            pos.x *= _parentRect.localScale.x;
            pos.y *= _parentRect.localScale.y;
            // Because pos is measured in the parent's already moved space, this is the movement
            // since the previous drag event, which keeps the grabbed point under the pointer.
            Vector2 deltaPos = pos - pointDown;
            Vector2 tmpAchored = _parentRect.anchoredPosition + deltaPos;
            _parentRect.anchoredPosition = tmpAchored;
            Debug.Log(" Anchored Position: " + tmpAchored + " deltaPos:" + deltaPos);
        }

        public Vector2 GetContentAnchorPos()
        {
           return _parentRect.anchoredPosition;
        }

        public void SetContentAnchorPos(Vector2 anchoredPosition)
        {
            _parentRect.anchoredPosition = anchoredPosition;
            // Unlike OnDrag, a position set from code is also passed to CorrectAnchorPos along
            // with the page controller's rect.
            UIPageCtrl.Instance.CorrectAnchorPos(_parentRect, UIPageCtrl.Instance.GetComponent<RectTransform>().rect, _parentRect.anchoredPosition);
        }

        public RectTransform GetContent()
        {
            return _parentRect;
        }
    }
}
