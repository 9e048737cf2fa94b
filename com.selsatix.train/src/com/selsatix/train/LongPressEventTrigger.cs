/*
 * Tells a tap from a long press on one UI object. OnPointerDown starts a timer that Update
 * advances with unscaled time, so a timeScale of 0 does not stop it. At one second, onLongPress
 * fires once and a flag is set; the next OnPointerClick reads that flag to skip onPointClick, then
 * clears it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace com.selsatix.train
{
    /// <summary>
    /// A tap raises onPointClick; holding the pointer down for LongPressTime seconds raises onLongPress
    /// once, and the click that ends such a press is swallowed.
    /// </summary>
    public class LongPressEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        private const float LongPressTime = 1f;

        public UnityEvent onPointClick { get; } = new UnityEvent();
        public UnityEvent onLongPress { get; } = new UnityEvent();

        private bool _isPointDown;
        private bool _longPressTriggered;
        private float _pressTime;

        private void Update()
        {
            if (!_isPointDown || _longPressTriggered)
            {
                return;
            }
            _pressTime += Time.unscaledDeltaTime;
            if (_pressTime >= LongPressTime)
            {
                // The flag is set before Invoke so the event fires only once per press.
                _longPressTriggered = true;
                onLongPress.Invoke();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _isPointDown = true;
            _longPressTriggered = false;
            _pressTime = 0;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // This only stops the timer; the flag stays set because the click arrives after
            // pointer up.
            _isPointDown = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_longPressTriggered)
            {
                onPointClick.Invoke();
            }
            _longPressTriggered = false;
        }
    }
}
