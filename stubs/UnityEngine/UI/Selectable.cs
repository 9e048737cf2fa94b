// Stand-in for the Unity engine (UnityEngine.UI): the selectable controls (Button, Toggle, ToggleGroup,
// InputField, Slider, Scrollbar) with their values and events. Clicks arrive as pointer events
// (ExecuteEvents); typing is setting InputField.text.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Keyboard/controller navigation between selectables (there is no such input here; the mode is held).
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [field: SerializeField] public bool interactable { get; set; } = true;
        [field: SerializeField] public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };

        // Interactable unless a canvas group on this object or above it forbids it.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Unlike Unity, this walk ignores CanvasGroup.ignoreParentGroups: every enabled
            // non-interactable group up to the root blocks interaction, whereas Unity stops at the
            // first group that ignores its parents.
            for (var t = transform; t != null; t = t.parent)
            {
                var g = UIFind.Get<CanvasGroup>(t.gameObject);
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleGroup _group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        public ToggleGroup group
        {
            get => _group;
            set
            {
                if (_group != null) _group.Unregister(this);
                _group = value;
                if (_group == null || !IsActive()) return;
                _group.Register(this);
                if (_isOn) _group.NotifyToggleOn(this);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        // In an active group that may not be all off, the last toggle that is on stays on.
        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value) return;
            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && IsActive() && (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff)))
            {
                _isOn = true;
                _group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback) onValueChanged.Invoke(_isOn);
        }

        private void OnEnable()
        {
            if (_group != null) _group.Register(this);
        }

        private void OnDisable()
        {
            if (_group != null) _group.Unregister(this);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> _toggles = new List<Toggle>();

        [field: SerializeField] public bool allowSwitchOff { get; set; }

        internal void Register(Toggle toggle)
        {
            if (!_toggles.Contains(toggle)) _toggles.Add(toggle);
        }

        internal void Unregister(Toggle toggle) => _toggles.Remove(toggle);

        /// <summary>
        /// Unlike Unity, which throws an ArgumentException when the toggle is not registered in
        /// this group, this stub switches the others off without checking.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in _toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => _toggles.Exists(t => t.isOn);
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string _text = "";

        [field: SerializeField] public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        /// <summary>
        /// This stub never raises onEndEdit itself, while Unity raises it when editing of the field
        /// ends.
        /// </summary>
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        // A new value (cut to characterLimit when one is set) raises onValueChanged.
        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (_text == value) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float _value;

        /// <summary>
        /// Unity re-clamps value when minValue or maxValue changes. Here they are plain properties,
        /// so value stays as it was until it is set again.
        /// </summary>
        [field: SerializeField] public float minValue { get; set; }
        [field: SerializeField] public float maxValue { get; set; } = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public virtual float value
        {
            get => _value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float _value;

        /// <summary>
        /// Unlike Unity, which clamps size to 0..1, this stub stores any size as given.
        /// </summary>
        [field: SerializeField] public float size { get; set; } = 0.2f;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get => _value;
            set
            {
                var v = Mathf.Clamp01(value);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
