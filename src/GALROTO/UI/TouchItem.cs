/*
 * Routes pointer presses on a UI element either to the nearest TouchGroup on this object or above
 * it, passing the item itself along, or, when there is no group, straight to the item's own Call
 * methods with the screen position. Subclasses give the input a name and override the Call
 * methods; TouchPad also routes drags the same way and keeps the press position. CallCancel drops
 * the named input from InputManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GALROTO.UI
{
    /// <summary>
    /// 触摸输入的基类, 按下和抬起交给父节点的TouchGroup, 没有组时直接执行
    /// </summary>
    public abstract class TouchItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// 输入名称
        /// </summary>
        protected abstract string inputName { get; }

        protected TouchGroup group
        {
            // GetComponentInParent also checks this object itself, and the search runs again on
            // every read, so each event handler does the lookup twice.
            get { return GetComponentInParent<TouchGroup>(); }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (group != null)
            {
                group.OnPointerDown(this, eventData);
            }
            else
            {
                CallPointerDown(eventData.position);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (group != null)
            {
                group.OnPointerUp(this, eventData);
            }
            else
            {
                CallPointerUp(eventData.position);
            }
        }

        internal virtual void CallPointerDown(Vector2 startPosition)
        {
        }

        internal virtual void CallPointerUp(Vector2 position)
        {
        }

        internal virtual void CallCancel()
        {
            InputManager.Instance.Remove(inputName);
        }
    }

    /// <summary>
    /// 可拖拽的触摸输入, 记录按下的位置
    /// </summary>
    public abstract class TouchPad : TouchItem, IDragHandler
    {
        protected Vector2 _startPosition;

        public void OnDrag(PointerEventData eventData)
        {
            if (group != null)
            {
                group.OnDrag(this, eventData);
            }
            else
            {
                CallDrag(eventData.position);
            }
        }

        /// <summary>
        /// A subclass that overrides this again must call base, or _startPosition stays unset.
        /// </summary>
        internal override void CallPointerDown(Vector2 startPosition)
        {
            _startPosition = startPosition;
        }

        internal virtual void CallDrag(Vector2 currentPosition)
        {
        }
    }
}
