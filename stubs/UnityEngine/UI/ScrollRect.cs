// Stand-in for the Unity engine (UnityEngine.UI): ScrollRect. A drag moves the content with the pointer
// (rubber-banded past the edges when elastic); after the drag the content springs back inside the view;
// onValueChanged reports the normalized position whenever the content moved.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [field: SerializeField] public RectTransform content { get; set; }
        [field: SerializeField] public RectTransform viewport { get; set; }
        [field: SerializeField] public bool horizontal { get; set; } = true;
        [field: SerializeField] public bool vertical { get; set; } = true;
        [field: SerializeField] public MovementType movementType { get; set; } = MovementType.Elastic;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        private Vector2 _pointerStart, _contentStart, _prevPosition;
        private bool _dragging;

        private RectTransform ViewRect => viewport != null ? viewport : (RectTransform)transform;

        /// <summary>
        /// Unity's normalizedPosition can also be set to scroll the content. Here it is read-only.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get
            {
                if (content == null) return Vector2.zero;
                Bounds(out var view, out var min, out var max);
                return new Vector2(Normalized(view.xMin, view.width, min.x, max.x - min.x), Normalized(view.yMin, view.height, min.y, max.y - min.y));
            }
        }

        private static float Normalized(float viewMin, float viewSize, float contentMin, float contentSize) =>
            contentSize <= viewSize ? (viewMin > contentMin ? 1 : 0) : (viewMin - contentMin) / (contentSize - viewSize);

        // The content's rect in the view's space, grown around its pivot to at least the view's size.
        private void Bounds(out Rect view, out Vector2 min, out Vector2 max)
        {
            view = ViewRect.rect;
            min = ViewRect.InverseTransformPoint(content.TransformPoint(content.rect.min));
            max = ViewRect.InverseTransformPoint(content.TransformPoint(content.rect.max));
            var grow = new Vector2(Mathf.Max(0, view.width - (max.x - min.x)), Mathf.Max(0, view.height - (max.y - min.y)));
            min -= new Vector2(grow.x * content.pivot.x, grow.y * content.pivot.y);
            max += new Vector2(grow.x * (1 - content.pivot.x), grow.y * (1 - content.pivot.y));
        }

        // How far the content (moved by delta) must move back to sit inside the view.
        private Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (movementType == MovementType.Unrestricted) return offset;
            Bounds(out var view, out var min, out var max);
            min += delta;
            max += delta;
            if (horizontal)
            {
                if (min.x > view.xMin) offset.x = view.xMin - min.x;
                else if (max.x < view.xMax) offset.x = view.xMax - max.x;
            }
            if (vertical)
            {
                if (max.y < view.yMax) offset.y = view.yMax - max.y;
                else if (min.y > view.yMin) offset.y = view.yMin - min.y;
            }
            return offset;
        }

        private static float RubberDelta(float overStretching, float viewSize) =>
            (1 - 1 / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretching);

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            // The camera is always null here, which treats the view as a screen-space overlay,
            // whereas Unity passes the press event's camera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, null, out _pointerStart);
            _contentStart = content.anchoredPosition;
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, null, out var local);
            var position = _contentStart + (local - _pointerStart);
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            var offset = CalculateOffset(position - content.anchoredPosition);
            position += offset;
            if (movementType == MovementType.Elastic)
            {
                var view = ViewRect.rect;
                if (offset.x != 0) position.x -= RubberDelta(offset.x, view.width);
                if (offset.y != 0) position.y -= RubberDelta(offset.y, view.height);
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) _dragging = false;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (position == content.anchoredPosition) return;
            content.anchoredPosition = position;
            _prevPosition = position;
            // Unity raises onValueChanged only in LateUpdate. This stub raises it at once on every
            // drag step and spring-back step, and setting _prevPosition above keeps LateUpdate
            // from raising it a second time.
            onValueChanged.Invoke(normalizedPosition);
        }

        // Springs back (about a tenth of a second) after a drag; reports moves made by others.
        protected virtual void LateUpdate()
        {
            if (content == null) return;
            if (!_dragging)
            {
                var offset = CalculateOffset(Vector2.zero);
                if (offset != Vector2.zero)
                {
                    // Unlike Unity, no inertia carries the content on after release. It only
                    // springs back, moving a share of the offset each frame and the whole offset
                    // once less than a unit remains.
                    var step = offset.magnitude < 1 ? 1 : Mathf.Min(1, Time.unscaledDeltaTime / 0.1f);
                    SetContentAnchoredPosition(content.anchoredPosition + offset * step);
                }
            }
            if (content.anchoredPosition != _prevPosition)
            {
                _prevPosition = content.anchoredPosition;
                onValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
