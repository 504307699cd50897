/*
 * Lets only one touch item and one pointer id drive input at a time. The first press while nothing
 * is held claims the group. Drag and pointer-up are forwarded only when both the item and the
 * pointer id match that claim. Pointer-up and cancel release the claim, and losing focus, pausing
 * or disabling the group cancels it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GALROTO.UI
{
    /// <summary>
    /// 输入棒的组管理, 用于防止同时被多个输入棒控制
    /// </summary>
	public class TouchGroup : MonoBehaviour
	{
        /// <summary>
        /// 空ID
        /// </summary>
        public const int POINTER_ID_NONE = int.MinValue;
        
        /// <summary>
        /// 最后按下的输入棒
        /// </summary>
        private TouchItem _currentObject;

        /// <summary>
        /// 最后按下的输入棒ID
        /// </summary>
        private int _currentPointerId = POINTER_ID_NONE;

        /// <summary>
        /// 开始拖拽事件, 不做处理
        /// </summary>
        /// <param name="eventData">触发的回调事件</param>
		public void OnBeginDrag(PointerEventData eventData) {
        }

        /// <summary>
        /// 触发拖拽事件, 如果该输入棒是现在正在使用的, 将立即执行该事件
        /// </summary>
        /// <param name="obj">输入事件监听</param>
        /// <param name="eventData">触发的回调事件</param>
		internal void OnDrag(TouchPad obj, PointerEventData eventData) {
            // Drags from a second finger, or on another item, are dropped while one item is held.
            if(_currentPointerId == eventData.pointerId && _currentObject == obj) {
				obj.CallDrag(eventData.position);
            }
		}

        
        /// <summary>
        /// 触发按下事件, 如果当前没有按下的输入棒, 将会立即执行该事件
        /// </summary>
        /// <param name="obj">输入事件监听</param>
        /// <param name="eventData">触发的回调事件</param>
		internal void OnPointerDown(TouchItem obj, PointerEventData eventData) {
            // A press while anything is held is ignored, even from another pointer or item, until
            // the holder is released.
            if(_currentPointerId == POINTER_ID_NONE && _currentObject == null) {
                _currentPointerId = eventData.pointerId;
                _currentObject = obj;
				// The claim is recorded before the item is called, so it holds even if the item
				// rejects the press.
				obj.CallPointerDown(eventData.position);
            }
		}
        
        /// <summary>
        /// 触发放开事件, 如果该输入棒是现在正在使用的, 将立即执行该事件
        /// </summary>
        /// <param name="obj">输入事件监听</param>
        /// <param name="eventData">触发的回调事件</param>
		public void OnPointerUp(TouchItem obj, PointerEventData eventData) {
			if (_currentPointerId == eventData.pointerId && _currentObject == obj) {
				// The item is called first, then the claim is cleared, so a new press can claim
				// the group once this returns.
				obj.CallPointerUp(eventData.position);
				_currentPointerId = POINTER_ID_NONE;
				_currentObject = null;
            }
		}
        
        /// <summary>
        /// 触发取消事件, 如果该输入棒是现在正在使用的, 将立即执行该事件
        /// </summary>
        /// <param name="obj">输入事件监听</param>
		public void OnCancel(TouchItem obj) {
            // Cancel checks the item only, not the pointer id, because it has no event data.
            if(_currentPointerId != POINTER_ID_NONE && _currentObject == obj) {
				obj.CallCancel();
                _currentPointerId = POINTER_ID_NONE;
                _currentObject = null;
            }
		}

        /// <summary>
        /// Losing focus, pausing or disabling releases the held item, since its pointer-up may
        /// never arrive.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                ResetAll();
            }
        }

        void OnDisable()
        {
            ResetAll();
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                ResetAll();
            }
        }

        public void ResetAll()
        {
            // When nothing is held, _currentObject is null and the pointer id is POINTER_ID_NONE,
            // so the check in OnCancel fails and nothing is called.
            OnCancel(_currentObject);
        }
    }
}
