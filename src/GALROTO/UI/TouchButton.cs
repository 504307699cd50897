/*
 * Reports a held button to InputManager: a press sets the input name to 1 and raises onPress, and
 * a release removes the input and raises onClick. onClick fires on every release passed in,
 * wherever the pointer ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALROTO.UI
{
    /// <summary>
    /// 按钮检测, 有按下和抬起两个事件
    /// </summary>
    [RequireComponent(typeof(Graphic))]
	public class TouchButton : TouchItem
	{
        /// <summary>
        /// 输入名称
        /// </summary>
        [SerializeField]
        [Tooltip("输入名称")]
		private string _inputName = "Button";

        /// <summary>
        /// 抬起时事件
        /// </summary>
        public event System.Action onClick;

        /// <summary>
        /// 按下时事件
        /// </summary>
        public event System.Action onPress;

        /// <summary>
        /// 输入名称
        /// </summary>
		protected override string inputName {
			get {
                return _inputName;
			}
		}

        internal override void CallPointerDown(Vector2 startPosition) {
			// Writes 1 before the handlers run, so they can already see the input as pressed.
			InputManager.Instance.SetFloat(inputName, 1, true);

            if (onPress != null)
            {
                onPress();
            }
		}
        
		internal override void CallPointerUp(Vector2 position) {
            // Removes the input rather than writing 0, so nothing under this name is left after
            // release.
            InputManager.Instance.Remove(inputName, true);
            if (onClick != null)
            {
                onClick();
            }
        }
    }
}
