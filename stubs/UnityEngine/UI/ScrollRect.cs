// Stand-in for Unity's engine: ScrollRect; dragging and normalized positions move the content within the view, without inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private bool m_Horizontal = true;

        [SerializeField]
        private bool m_Vertical = true;

        [SerializeField]
        private MovementType m_MovementType = MovementType.Elastic;

        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        /// <summary>
        /// Nothing here builds or decays velocity, so it only holds what is set or zeroed. Unity's
        /// ScrollRect derives it from drags and keeps moving the content with it each frame.
        /// </summary>
        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_PointerStartLocalCursor;
        private Vector2 m_ContentStartPosition;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        /// <summary>
        /// This is always the ScrollRect's own rect; Unity's uses the viewport field when one is
        /// set and falls back to this rect otherwise.
        /// </summary>
        private RectTransform viewRect
        {
            get { return (RectTransform)transform; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled && m_Content != null;
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out var localCursor))
                return;
            var position = m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor);
            position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_Dragging = false;
        }

        private void SetContentAnchoredPosition(Vector2 position)
        {
            var old = m_Content.anchoredPosition;
            if (!m_Horizontal)
                position.x = old.x;
            if (!m_Vertical)
                position.y = old.y;
            if (position == old)
                return;
            m_Content.anchoredPosition = position;
            // Here the event fires at once on every move; Unity's ScrollRect raises onValueChanged
            // from LateUpdate, once in each frame where the position or bounds changed.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        private Bounds ViewBounds()
        {
            var r = viewRect.rect;
            return new Bounds(r.center, r.size);
        }

        // The content's corners in the view's space; a content smaller than the view counts as filling it, as in Unity.
        private Bounds ContentBounds()
        {
            if (m_Content == null)
                return new Bounds();
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var toLocal = viewRect.worldToLocalMatrix;
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (var c in corners)
            {
                var v = toLocal.MultiplyPoint3x4(c);
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            var bounds = new Bounds(min, Vector3.zero);
            bounds.Encapsulate(max);
            var view = ViewBounds();
            var size = bounds.size;
            var center = bounds.center;
            var pivot = m_Content.pivot;
            for (var axis = 0; axis < 2; axis++)
            {
                var excess = view.size[axis] - size[axis];
                if (excess > 0f)
                {
                    center[axis] -= excess * (pivot[axis] - 0.5f);
                    size[axis] = view.size[axis];
                }
            }
            return new Bounds(center, size);
        }

        private float GetNormalizedPosition(int axis)
        {
            var content = ContentBounds();
            var view = ViewBounds();
            if (content.size[axis] <= view.size[axis] || Mathf.Approximately(content.size[axis], view.size[axis]))
                return view.min[axis] > content.min[axis] ? 1f : 0f;
            return (view.min[axis] - content.min[axis]) / (content.size[axis] - view.size[axis]);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
                return;
            var content = ContentBounds();
            var view = ViewBounds();
            var hiddenLength = content.size[axis] - view.size[axis];
            var contentBoundsMinPosition = view.min[axis] - value * hiddenLength;
            var position = m_Content.anchoredPosition;
            var newPosition = position[axis] + contentBoundsMinPosition - content.min[axis];
            if (Mathf.Abs(position[axis] - newPosition) <= 0.01f)
                return;
            position[axis] = newPosition;
            m_Content.anchoredPosition = position;
            m_Velocity[axis] = 0f;
            // Here too the event fires inside the setter, while Unity's setter leaves it to
            // LateUpdate.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        // Clamped and elastic movement both keep the content over the view, since nothing springs back here.
        private Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted)
                return offset;
            var content = ContentBounds();
            var view = ViewBounds();
            Vector2 min = content.min;
            Vector2 max = content.max;
            if (m_Horizontal)
            {
                min.x += delta.x;
                max.x += delta.x;
                var maxOffset = view.max.x - max.x;
                var minOffset = view.min.x - min.x;
                if (minOffset < -0.001f)
                    offset.x = minOffset;
                else if (maxOffset > 0.001f)
                    offset.x = maxOffset;
            }
            if (m_Vertical)
            {
                min.y += delta.y;
                max.y += delta.y;
                var maxOffset = view.max.y - max.y;
                var minOffset = view.min.y - min.y;
                if (maxOffset > 0.001f)
                    offset.y = maxOffset;
                else if (minOffset < -0.001f)
                    offset.y = minOffset;
            }
            return offset;
        }
    }
}
