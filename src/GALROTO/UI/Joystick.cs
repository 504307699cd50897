/*
 * Turns one pointer's press and drag into a 2D vector that it writes to InputManager under a
 * configurable input name. CallPointerDown uses the mode to decide whether a press counts: Fixed
 * needs it inside visibleRoot, Dynamic needs it inside zone and moves the visuals there, and
 * FullScreen takes it anywhere. CallDrag limits the offset to radius and assigns Offset, whose
 * setter scales the value, clamps its length and pushes it. Pointer up, cancel and an active scene
 * change all clear the input and hide Dynamic visuals. LateUpdate recentres the thumb once
 * released and, per keepMode, zeroes the value while the input is pressing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GALROTO;

namespace GALROTO.UI
{
    /// <summary>
    /// 虚拟摇杆.
    /// 输入为Move和MoveAxis, Move的范围为[0~1], Axis的范围为[0~_scaleRate]
    /// </summary>
	public sealed class Joystick : TouchPad
	{
        /// <summary>
        /// 触屏区域
        /// </summary>
        [SerializeField]
        private RectTransform zone;
        /// <summary>
        /// 摇杆最大半径, 以像素为单位
        /// </summary>
        [SerializeField]
        [Tooltip("摇杆最大半径, 以像素为单位")]
		private float _radius = 80;
        /// <summary>
        /// CallDrag uses this as the limit on offset length, in thumbParent local units or, in
        /// FullScreen, in screen pixels; the setter accepts any value.
        /// </summary>
        public float radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
            }
        }
        /// <summary>
        /// 转换成输入系统的缩放比例
        /// </summary>
        [SerializeField]
        [Tooltip("转换成输入系统的缩放比例")]
		private float _scaleRate = 1;
        /// <summary>
        /// The Offset setter multiplies the raw offset by this before clamping, so the value in
        /// InputManager is in scaled units, not pixels.
        /// </summary>
        public float scaleRate
        {
            get
            {
                return _scaleRate;
            }
            set
            {
                _scaleRate = value;
            }
        }
        /// <summary>
        /// 设置输出的最小值
        /// </summary>
        [SerializeField]
        [Tooltip("输出的最小值")]
        private float _minOutput = -1;
        /// <summary>
        /// 设置输出的最大值
        /// </summary>
        [SerializeField]
        [Tooltip("输出的最大值")]
        private float _maxOutput = -1;
        /// <summary>
        /// 可显示物体的根节点
        /// </summary>
        [SerializeField]
        [Tooltip("可显示物体的根节点")]
        private GameObject visibleRoot;
        /// <summary>
        /// 移动的摇杆显示对象
        /// </summary>
		[SerializeField]
        [Tooltip("移动的摇杆显示对象")]
        private RectTransform thumb;
        /// <summary>
        /// 摇杆模式
        /// </summary>
        [SerializeField]
        [Tooltip("摇杆模式")]
        private JoystickMode mode;
        public enum JoystickMode
        {
            Fixed,//固定
            Dynamic,//触摸时可变
            FullScreen,//全屏
        }
        /// <summary>
        /// 摇杆方式
        /// </summary>
        public enum KeepMode
        {
            Keep,//保持数值直到摇杆归位后
            ResetOnStopped,//摇杆停止移动后立刻归零
            ResetEveryFrame//每帧归零，但摇杆有晃动时保留
        }
        /// <summary>
        /// LateUpdate reads this each frame to decide whether to zero the pushed value.
        /// </summary>
        public KeepMode keepMode = KeepMode.Keep;

        /// <summary>
        /// 事件触发的间隔事件
        /// </summary>
        [SerializeField]
        [Tooltip("事件触发的间隔事件")]
        private float eventInterval = 0.1f;

        /// <summary>
        /// 输入名称
        /// </summary>
        [SerializeField]
        [Tooltip("输入名称")]
		private string _inputName = "Move";

        /// <summary>
        /// Filled lazily by GetCamera from the nearest parent Canvas.
        /// </summary>
        Canvas canvas;
        /// <summary>
        /// Set only when CallPointerDown accepts a press, and cleared by pointer up, cancel or a
        /// scene change.
        /// </summary>
        bool isTouched = false;
        /// <summary>
        /// Set on press and moved forward in Update once per eventInterval; nothing else in this
        /// class reads it.
        /// </summary>
        float lastEventTime;
        /// <summary>
        /// Unscaled offset; assigning this field instead of the Offset property skips the
        /// InputManager update.
        /// </summary>
        private Vector2 offset = Vector2.zero;

        public void SetMode(JoystickMode mode)
        {
            this.mode = mode;
        }

        public void SetInputName(string name)
        {
            _inputName = name;
        }

        protected override string inputName {
            get {
                return _inputName;
            }
        }

        /// <summary>
        /// Local space in which Fixed and Dynamic drags are measured, so the thumb's rest point is
        /// the parent's origin.
        /// </summary>
        private RectTransform thumbParent
        {
            get
            {
                if (thumb == null)
                {
                    return null;
                }
                else
                {
                    return (RectTransform)thumb.parent;
                }
            }
        }

        /// <summary>
        /// Example: Offset (48,64), scaleRate 0.0125 gives input (0.6,0.8) with length 1; with
        /// _maxOutput 0.5 it becomes (0.3,0.4).
        /// </summary>
        public Vector2 Offset
        {
            get
            {
                return offset;
            }
            private set
            {
                offset = value;

                var input = value * _scaleRate;
                // A zero vector is passed through unchanged, so a minimum output never turns the
                // rest position into a push.
                if(input != Vector2.zero)
                {
                    var direction = input.normalized;
                    var size = input.magnitude;
                    bool isChange = false;

                    // A limit of zero or below switches that clamp off; both default to -1, so by
                    // default there is no clamping.
                    if(_minOutput > 0 && size < _minOutput)
                    {
                        isChange = true;
                        size = _minOutput;
                    }
                    if (_maxOutput > 0 && size > _maxOutput)
                    {
                        isChange = true;
                        size = _maxOutput;
                    }

                    if (isChange)
                    {
                        input = direction * size;
                    }
                }

                // Runs on every assignment, including zero, so a press or a reset also writes to
                // InputManager.
                InputManager.Instance.SetVector2(inputName, input, true);
            }
        }
        /// <summary>
        /// 缓存变量开始输入状态
        /// </summary>
        private Vector2 lastOffset;

        /// <summary>
        /// Paired with the removal in OnDestroy so a destroyed joystick is no longer called on
        /// scene changes.
        /// </summary>
        void Awake() {
            SceneManager.activeSceneChanged += OnChangeScene;
		}

        void OnDestroy() {
			SceneManager.activeSceneChanged -= OnChangeScene;
        }

        void Update()
        {
            if (!isTouched)
            {
                return;
            }

            // Moves the timestamp forward in steps of at least eventInterval while touched.
            if (Time.time >= lastEventTime + eventInterval)
            {
                lastEventTime = Time.time;
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        void LateUpdate() {
            // Snaps the thumb back to its parent's origin once the pointer is released.
            if (!isTouched && thumb != null)
            {
                thumb.localPosition = Vector2.zero;
            }

            // ResetEveryFrame zeroes the value every frame. ResetOnStopped zeroes it only when
            // Offset has not changed since the last LateUpdate, meaning no drag moved it.
            if (keepMode != KeepMode.Keep)
            {
                if (InputManager.Instance.IsPressing(inputName))
                {
                    if (keepMode == KeepMode.ResetEveryFrame || lastOffset == Offset)
                    {
                        // Adding the current Offset moves the FullScreen reference point to where
                        // the finger is now, so the next drag is measured from there rather than
                        // from the first press.
                        _startPosition += Offset;
                        Offset = Vector3.zero;
                    }
                    lastOffset = Offset;
                }
            }
        }

        /// <summary>
        /// 点击
        /// </summary>
		internal override void CallPointerDown(Vector2 startPosition) {
            // Fixed mode without a visibleRoot, and FullScreen mode, accept a press anywhere.
            if (mode == JoystickMode.Fixed && visibleRoot != null)
            {
                var rt = (RectTransform)visibleRoot.transform;
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, startPosition, GetCamera(), out var localPos))
                {
                    // An early return skips the base call and leaves isTouched false. TouchGroup
                    // has already recorded this object as its current item, so it stays held until
                    // that pointer comes up or is cancelled.
                    return;
                }

                if (!rt.rect.Contains(localPos))
                {
                    return;
                }
            }
            else if (mode == JoystickMode.Dynamic)
            {
                if (!RectTransformUtility.RectangleContainsScreenPoint(zone, startPosition, GetCamera()))
                {
                    return;
                }

                var point = Vector2.zero;
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(zone, startPosition, GetCamera(), out point)) {
                    return;
                }

                if (visibleRoot != null)
                {
                    // Places the visual root at the press point, given in zone's local
                    // coordinates.
                    visibleRoot.transform.localPosition = point;
                }
            }

            if (visibleRoot != null)
            {
                visibleRoot.SetActive(true);
            }
            isTouched = true;
            lastEventTime = Time.time;
            // Pushes a zero vector at press time, so the input exists before any drag.
            Offset = Vector2.zero;
            base.CallPointerDown(startPosition);
        }

        /// <summary>
        /// 拖拽
        /// </summary>
		internal override void CallDrag(Vector2 currentPosition) {
            if(mode != JoystickMode.FullScreen)
            {
                var localPoint = Vector2.zero;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(thumbParent, currentPosition, GetCamera(), out localPoint))
                {
                    var mag = localPoint.magnitude;
                    if (mag > _radius)
                    {
                        // Example: radius 80 and localPoint (60,80) of length 100 give Offset
                        // (48,64), which is on the circle in the same direction.
                        Offset = localPoint / mag * _radius;
                        if(thumb != null)
                        {
                            thumb.localPosition = Offset;
                        }
                    }
                    else
                    {
                        if (thumb != null)
                        {
                            thumb.localPosition = localPoint;
                        }
                        Offset = localPoint;
                    }
                }
            }
            else
            {
                // FullScreen measures in raw screen pixels from the press point and moves no
                // thumb.
                var currentOffset = currentPosition - _startPosition;
                if (currentOffset.magnitude > _radius)
                {
                    currentOffset = currentOffset.normalized * _radius;
                }
                Offset = currentOffset;
            }

			base.CallDrag(currentPosition);
		}

        /// <summary>
        /// 抬起
        /// </summary>
		internal override void CallPointerUp(Vector2 position) {
            isTouched = false;

            // Assigns the field rather than the property, so no SetVector2 call comes before the
            // Remove.
            offset = Vector2.zero;
            InputManager.Instance.Remove(inputName, true);
            // Fixed and FullScreen keep their visuals shown after release.
            if (mode == JoystickMode.Dynamic && visibleRoot != null)
            {
                visibleRoot.SetActive(false);
            }

			base.CallPointerUp(position);
		}

        /// <summary>
        /// 取消
        /// </summary>
		internal override void CallCancel()
		{
            // Clears the input and hides Dynamic visuals, then hands on to the base class.
            isTouched = false;
            InputManager.Instance.Remove(inputName, true);
            if (mode == JoystickMode.Dynamic && visibleRoot != null)
            {
                visibleRoot.SetActive(false);
            }

			base.CallCancel();
		}

        /// <summary>
        /// 场景转换监听
        /// </summary>
        /// <param name="fron">转换前场景</param>
        /// <param name="to">转换后场景</param>
		void OnChangeScene(Scene fron, Scene to) {
            // A scene change while touched releases the joystick locally without calling the base
            // CallPointerUp.
            if (!isTouched) {
                return;
            }
			offset = Vector2.zero;
            InputManager.Instance.Remove(inputName, true);
            isTouched = false;
            if (mode == JoystickMode.Dynamic && visibleRoot != null)
            {
                visibleRoot.SetActive(false);
            }
        }

        /// <summary>
        /// 获取当前的camera
        /// </summary>
        /// <returns></returns>
        Camera GetCamera() {
            if (canvas == null) {
                canvas = GetComponentInParent<Canvas>();
            }
            // Screen-space overlay canvases need a null camera for RectTransformUtility
            // screen-point conversions; other render modes use the canvas's world camera.
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay) {
                return null;
            } else {
                return canvas.worldCamera;
            }
        }
    }
}
